using System;
using System.Windows.Controls;
using System.Windows;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Filters a TextBox's typed text, Backspace and Delete against a regular expression, rejecting
    /// any edit whose resulting whole text would not match.
    /// </summary>
    public class TextBoxRegexer : IWeakEventListener
    {
        /// <summary>
        /// <example>
        /// 
        /// <!-- use this in extended property on your window -->
        /// <!-- it requires the namespace "xmlns:x=UtilLib" where UtilLib is the common namespace for these tools-->
        /// <!-- it should be a fully qualified namespace such as xmlns:x="clr-namespace:Util;assembly=Util" -->
        /// 
        /// <Window ... >
        ///     <Window.Resources>
        ///         <Style x:Key="RegexTextBoxStyle" TargetType="TextBox">
        ///             <!-- for validating input as it is being made -->
        ///             <Setter Property="x:TextBoxRegexer.RegExp" Value="^[1-9][0-9]*$"/>
        ///             
        ///             <!-- for validating input via databinding; requires the definition of custom rules, see below -->
        ///             <Setter Property="Validation.ErrorTemplate" Value="{x:Static Validation.ErrorTemplateInternal}"/>
        ///             <Setter Property="Validation.ErrorTemplate">
        ///                 <Setter.Value>
        ///                     <ControlTemplate>
        ///                         <ListBox ItemsSource="{Binding}" 
        ///                                  HorizontalAlignment="{Binding ElementName=x, Path=HorizontalAlignment}" 
        ///                                  VerticalAlignment="{Binding ElementName=x, Path=VerticalAlignment}">
        ///                             <ListBox.ItemContainerStyle>
        ///                                 <Style TargetType="ListBoxItem">
        ///                                     <Setter Property="Content" Value="{Binding ElementName=MainForm, Path=ErrorContent}"/>
        ///                                 </Style>
        ///                             </ListBox.ItemContainerStyle>
        ///                         </ListBox>
        ///                     </ControlTemplate>
        ///                 </Setter.Value>
        ///             </Setter>
        ///         </Style>
        ///     </Window.Resources>
        ///     
        ///     <Grid>
        ///         <RowDefinition>
        ///             <RowDefinition Height="auto"/>
        ///             <ColumnDefinition Width="auto"/>
        ///         </RowDefinition>
        ///         <Label Content="Number with No Leading Zeroes:"/>
        ///         <TextBox x:Name="TextBoxToRegex" Style="{StaticResource RegexTextBoxStyle}" Text="{Binding NumberWithNoLeadingZeroes, Mode=TwoWay, UpdateSourceTrigger=Explicit, ValidatesOnExceptions=True, ValidatesOnDataErrors=True, ValidatesOnNotifyDataErrors=True}" />
        ///     </Grid>
        /// </Window>
        /// 
        /// </example>
        /// </summary>
        public static DependencyProperty RegExpProperty = DependencyProperty.RegisterAttached(
            "RegExp",
            typeof(string),
            typeof(TextBoxRegexer),
            new PropertyMetadata(string.Empty, RegExpPropertyChanged)
		);

		/// <summary>
		/// Holds the TextBoxRegexer attached to a TextBox, so a changed RegExp reuses the same
		/// listener instead of subscribing twice.
		/// </summary>
		public static DependencyProperty FormatterProperty = DependencyProperty.RegisterAttached(
            "Formatter",
            typeof(TextBoxRegexer),
            typeof(TextBoxRegexer)
		);

		public static string GetRegExp(DependencyObject sender)
		{ 
			return (string)sender.GetValue(RegExpProperty); 
		}
		public static void SetRegExp(DependencyObject sender, string regExp)
		{
			sender.SetValue(RegExpProperty, regExp);
		}

		/// <summary>
		/// A null expression detaches and disposes the listener; any other value creates the
		/// listener once and swaps in the new Regex.
		/// </summary>
		private static void RegExpPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{ 
			TextBox textBox = d as TextBox;
			if (textBox != null)
			{   
				// remove regex if expression is null
				if (e.NewValue == null)
				{
					if (textBox.ReadLocalValue(TextBoxRegexer.FormatterProperty) != DependencyProperty.UnsetValue)
					{
						TextBoxRegexer txbRegexer = (TextBoxRegexer)textBox.ReadLocalValue(TextBoxRegexer.FormatterProperty);
						txbRegexer.Dispose();
						textBox.SetValue(TextBoxRegexer.FormatterProperty, DependencyProperty.UnsetValue);
					} 
				}
				else
				{
					TextBoxRegexer txbRegexer = textBox.ReadLocalValue(TextBoxRegexer.FormatterProperty) as TextBoxRegexer;
					if (txbRegexer == null)
					{
						txbRegexer = new TextBoxRegexer(textBox);  
						textBox.SetValue(TextBoxRegexer.FormatterProperty, txbRegexer);
					}

					// An invalid pattern is swallowed and the previous Regex stays in effect; on
					// the first assignment m_regex stays null and input is not filtered.
					try { 
						txbRegexer.m_regex = new Regex(e.NewValue as string, RegexOptions.Compiled); 
					}
					catch (Exception) { }
				} 
			} 
		}

		private TextBox m_txbTextBox;
		private Regex m_regex; 

		public TextBoxRegexer(TextBox textBox)
		{
			m_txbTextBox = textBox;
			// Weak event managers keep the TextBox from holding this listener alive through a
			// strong handler reference.
			WeakEventManagerBase<EventManagers.PreviewTextInputManager, TextBox>.AddListener(m_txbTextBox, this); 
			WeakEventManagerBase<EventManagers.PreviewKeyDownManager, TextBox>.AddListener(m_txbTextBox, this);
		}
		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{ 
			if (managerType == typeof(EventManagers.PreviewTextInputManager))
			{
				ReceiveTextCompositionEvent(sender, e as TextCompositionEventArgs);
				return true;
			}
			if (managerType == typeof(EventManagers.PreviewKeyDownManager))
			{
				ReceiveKeyEvent(sender, e as KeyEventArgs);
				return true;
			}
			return false;
		}
		private void ReceiveTextCompositionEvent(object sender, TextCompositionEventArgs e)
		{ 
			// Builds the text as it would read after the input: the prefix up to the selection, the
			// typed text, then the rest; with a selection, the selected span is replaced. For
			// "12|34" with "5" typed, the candidate is "12534".
			string text = m_txbTextBox.Text.Substring(0, m_txbTextBox.SelectionStart)
				+ e.Text;

			if (m_txbTextBox.SelectionLength > 0)
			{
				text += m_txbTextBox.Text.Substring(m_txbTextBox.SelectionStart + m_txbTextBox.SelectionLength);
			}
			else
			{
				text += m_txbTextBox.Text.Substring(m_txbTextBox.CaretIndex);
			}

			// Setting Handled stops the input from reaching the TextBox, so nonmatching text is
			// never inserted.
			e.Handled = m_regex != null && !m_regex.IsMatch(text);
		} 
		/// <summary>
		/// Deletions do not raise PreviewTextInput, so Backspace and Delete are checked here
		/// against the text they would leave.
		/// </summary>
		private void ReceiveKeyEvent(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Back || e.Key == Key.Delete)
			{
				string text = m_txbTextBox.Text;
				if (m_txbTextBox.SelectionLength > 0)
				{
					text = text.Remove(m_txbTextBox.SelectionStart, m_txbTextBox.SelectionLength);
				}
				else if (e.Key == Key.Delete && m_txbTextBox.CaretIndex < text.Length)
				{
					text = text.Remove(m_txbTextBox.CaretIndex, 1);
				}
				else if (e.Key == Key.Back && m_txbTextBox.CaretIndex > 0)
				{
					text = text.Remove(m_txbTextBox.CaretIndex - 1, 1);
				}
				else
				{
					// Nothing would be removed, so the key is let through unchecked.
					return;
				}

				e.Handled = m_regex != null && !m_regex.IsMatch(text);
			}
		}

		private void Dispose()
		{
			if (m_txbTextBox != null)
			{
				WeakEventManagerBase<EventManagers.PreviewTextInputManager, TextBox>.RemoveListener(m_txbTextBox, this);
				WeakEventManagerBase<EventManagers.PreviewKeyDownManager, TextBox>.RemoveListener(m_txbTextBox, this);
				m_txbTextBox = null;
			}
		}

		/// <summary>
		/// One weak event manager per routed event; ReceiveWeakEvent tells the two apart by manager
		/// type.
		/// </summary>
		internal sealed class EventManagers
		{
			public sealed class PreviewTextInputManager : WeakEventManagerBase<PreviewTextInputManager, TextBox>
			{
				protected override void StartListening(TextBox source)
				{
					source.PreviewTextInput += new TextCompositionEventHandler(DeliverEvent);
				}
				protected override void StopListening(TextBox source)
				{
					source.PreviewTextInput -= new TextCompositionEventHandler(DeliverEvent);
				}
			}

			public sealed class PreviewKeyDownManager : WeakEventManagerBase<PreviewKeyDownManager, TextBox>
			{
				protected override void StartListening(TextBox source)
				{
					source.PreviewKeyDown += new KeyEventHandler(DeliverEvent);
				}
				protected override void StopListening(TextBox source)
				{
					source.PreviewKeyDown -= new KeyEventHandler(DeliverEvent);
				}
			}
		}
	} 
}
