using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace BRANELOR.Cyrarex.Util.CommandSystem
{
	/// <summary>
	/// Menu command whose name and icon follow IsChecked, which is bound one-way to an external
	/// property. Executing only calls the callback, which is expected to change that property.
	/// </summary>
	public class ToggleCommandModel : CommandModel
	{
		#region Dependency Properties
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToggleCommandModel), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnIsCheckedChanged)) );
		#endregion Dependency Properties

		/// <summary>
		/// A one-way binding means IsChecked is never written back to the source. The external
		/// callback owns the state.
		/// </summary>
		private ToggleCommandModel(InputGestureCollection inputGestures, DependencyObject boundObj, DependencyProperty boundProp, Action callBack)
			: base(inputGestures){
			ToggleCallBack = callBack;
			Binding b = new Binding();
			b.Path = new PropertyPath(boundProp);
			b.Source = boundObj;
			b.Mode = BindingMode.OneWay;
			IsCheckedBinding = b;
		}

		/// <summary>
		/// This contructor is used to setup a toggle command with a RoutedUICommand object that has a command text to be used as the name of the command and an
		/// input gesture to be used as the accelerator/shortcut to show in the menu.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="inputGestures"></param>
		/// <param name="boundObj"></param>
		/// <param name="boundProp"></param>
		/// <param name="callBack"></param>
		private ToggleCommandModel(RoutedUICommand command, InputGestureCollection inputGestures, DependencyObject boundObj, DependencyProperty boundProp, Action callBack)
			: base(command, inputGestures){
			ToggleCallBack = callBack;
			Binding b = new Binding();
			b.Path = new PropertyPath(boundProp);
			b.Source = boundObj;
			b.Mode = BindingMode.OneWay;
			IsCheckedBinding = b;
		}


		/// <summary>
		/// This constructor is used to set up the values for a toggle command using only an icon, a command object (for propagating a routed command),
		/// a source object and binding property for the binding.
		/// </summary>
		/// <param name="icon">The image source for the icon.</param>
		/// <param name="command">The routed command to be used to create a command binding for the UI.</param>
		/// <param name="isCheckedBindingSource">The source of the is checked property.</param>
		/// <param name="isCheckedBindingProperty">The bound property of the source for the is checked property.</param>
		public ToggleCommandModel(string icon, RoutedUICommand command, DependencyObject isCheckedBindingSource,DependencyProperty isCheckedBindingProperty, Action toggleCallBack)
			: this(command, null, isCheckedBindingSource, isCheckedBindingProperty, toggleCallBack) {
			iconOn = iconOff = icon;
			// The command's Text is preferred, with its Name used when Text is blank.
			nameOn = nameOff = string.IsNullOrWhiteSpace(command.Text) ? command.Name : command.Text;
            SetName_Icon();
		}

		/// <summary>
		/// This constructor is used to set up the values for a toggle command using basic values.
		/// </summary>
		/// <param name="icon">The image source for the icon.</param>
		/// <param name="command">The routed command to be used to create a command binding for the UI.</param>
		/// <param name="isCheckedBindingSource">The source of the is checked property.</param>
		/// <param name="isCheckedBindingProperty">The bound property of the source for the is checked property.</param>
		public ToggleCommandModel(string name, char accelerator, string icon, RoutedUICommand command, DependencyObject isCheckedBindingSource, DependencyProperty isCheckedBindingProperty, Action toggleCallBack)
			: this(command, null, isCheckedBindingSource, isCheckedBindingProperty, toggleCallBack)
		{
			iconOn = iconOff = icon;
			// The order of preference is the explicit name, then the command's Text, then the
			// command's Name.
			nameOn = nameOff = string.IsNullOrWhiteSpace(name) ? (string.IsNullOrWhiteSpace(command.Text) ? command.Name : command.Text) : name;
			AcceleratorKey = accelerator;
			SetName_Icon();
		}

		/// <summary>
		/// This constructor is used to set up the values for a toggle command using an input gesture.
		/// </summary>
		/// <param name="icon">The image source for the icon.</param>
		/// <param name="inputGestures">The input gestures for triggering the execute method.</param>
		/// <param name="isCheckedBindingSource">The source of the is checked property.</param>
		/// <param name="isCheckedBindingProperty">The bound property of the source for the is checked property.</param>
		public ToggleCommandModel(string icon, InputGestureCollection inputGestures, DependencyObject isCheckedBindingSource, DependencyProperty isCheckedBindingProperty, Action toggleCallBack)
			: this(inputGestures, isCheckedBindingSource, isCheckedBindingProperty, toggleCallBack) {
			iconOn = iconOff = icon;
			SetName_Icon();
		}

		/// <summary>
		/// This constructor is used to set up the values for a toggle command with an input gesture.
		/// </summary>
		/// <param name="name">The command's name. This name will only be set if it is shared; Not controlled by the command manager.</param>
		/// <param name="icon">The image source for the icon.</param>
		/// <param name="inputGestures">The input gestures for triggering the execute method.</param>
		/// <param name="isCheckedBindingSource">The source of the is checked property.</param>
		/// <param name="isCheckedBindingProperty">The bound property of the source for the is checked property.</param>
		/// <param name="toggleCallBack">The action to invoke when the command is executed.</param>
		public ToggleCommandModel(string name, string icon, InputGestureCollection inputGestures, DependencyObject isCheckedBindingSource, DependencyProperty isCheckedBindingProperty, Action toggleCallBack)
			: this(inputGestures, isCheckedBindingSource, isCheckedBindingProperty, toggleCallBack) {
			iconOn = iconOff = icon;
			nameOn = nameOff = name;
			SetName_Icon();
		}

		public ToggleCommandModel(string nameOn, string nameOff, string icon, InputGestureCollection inputGestures, DependencyObject isCheckedBindingSource, DependencyProperty isCheckedBindingProperty, Action toggleCallBack)
			: this(inputGestures, isCheckedBindingSource, isCheckedBindingProperty, toggleCallBack) {
			iconOn = iconOff = icon;
			this.nameOn = nameOn;
			this.nameOff = nameOff;
			SetName_Icon();
		}

		public ToggleCommandModel(string name, char accelerator, string icon, InputGestureCollection inputGestures, DependencyObject isCheckedBindingSource, DependencyProperty isCheckedBindingProperty, Action toggleCallBack)
			: this(inputGestures, isCheckedBindingSource, isCheckedBindingProperty, toggleCallBack) {
			iconOn = iconOff = icon;
			nameOn = nameOff = name;
			AcceleratorKey = accelerator;
			SetName_Icon();
		}


		/// <summary>
		/// The binding source for underlying source for receiving keypresses and clicks.
		/// </summary>
		public BindingBase IsCheckedBinding {
			// A null value removes the binding, which also disables the command through
			// OnCanExecute.
			set {
				if (value != null) {
					BindingOperations.SetBinding(this, IsCheckedProperty, value);
				}
				else {
					BindingOperations.ClearBinding(this, IsCheckedProperty);
				}
			}
		}

		private System.Action ToggleCallBackF = null;

		private System.Action GetToggleCallBack() {
			return ToggleCallBackF;
		}

		public System.Action ToggleCallBack {
			set {
				ToggleCallBackF = value;
			}
		}

		public string NameOn {
			get { return nameOn; } 
			set { nameOn = value; SetName_Icon(); }
		}

		public string NameOff {
			get { return nameOff; }
			set { nameOff = value; SetName_Icon(); }
		}

		public string IconOn {
			get { return iconOn; } 
			set { iconOn = value; SetName_Icon(); }
		}

		public string IconOff {
			get { return iconOff; }
			set { iconOff = value; SetName_Icon(); }
		}

		public bool IsChecked {
			get { return (bool)GetValue(IsCheckedProperty); } 
			set { SetValue(IsCheckedProperty, value); }
		}

		/// <summary>
		/// Each change of check state swaps the displayed name and icon between the On and Off
		/// variants.
		/// </summary>
		private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			ToggleCommandModel tcm = d as ToggleCommandModel;
			if (tcm != null) {
				tcm.SetName_Icon();
			}
		}

		protected override void OnCanExecute(Object sender, CanExecuteRoutedEventArgs e) {
			// Execution needs both a callback and an IsChecked binding.
			e.CanExecute = GetToggleCallBack() != null && BindingOperations.GetBindingBase(this, IsCheckedProperty) != null;
		}

		protected sealed override void OnExecuted(Object sender, ExecutedRoutedEventArgs args) {
			try {
				// Exceptions from the callback are swallowed, so a failing toggle does not break
				// command routing.
				GetToggleCallBack()();  				// We don't really have any need to track the check state as it is managed externally by the bindings/code.
			}
			catch (Exception) { }
		}

		/// <summary>
		/// A null name falls back to a placeholder, so the menu never shows an empty entry.
		/// </summary>
		private void SetName_Icon() {
			if (IsChecked) {
				Name = nameOn ?? "[Name not set in code]";
				IconSource = iconOn;
			}
			else {
				Name = nameOff ?? "[Name not set in code]";
				IconSource = iconOff;
			}
		}



		private string nameOn, nameOff, iconOn, iconOff;
	}
}
