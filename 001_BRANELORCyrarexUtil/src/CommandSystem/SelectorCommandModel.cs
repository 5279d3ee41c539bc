/*
 * A container command that offers a list of string options and tracks the selected one, both bound
 * from a data source object. Options is bound one way. SelectedOption is bound two way and pushed
 * to the source on each change. HasMoreThanOneOption is not bound; it is recomputed whenever
 * Options is replaced or its collection raises CollectionChanged. The command can execute while at
 * least one option exists, and it is marked as hidden from menus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace BRANELOR.Cyrarex.Util.CommandSystem
{
	public class SelectorCommandModel : CommandModel
	{
		#region Dependency Properties
		/// <summary>
		/// A derived flag, written only by OnOptionsChanged and OptionsCollectionChanged.
		/// </summary>
		public static readonly DependencyProperty HasMoreThanOneOptionProperty = DependencyProperty.Register("HasMoreThanOneOption", typeof(bool), typeof(SelectorCommandModel));
		public static readonly DependencyProperty OptionsProperty = DependencyProperty.Register("Options", typeof(IEnumerable<string>), typeof(SelectorCommandModel), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnOptionsChanged)));
		public static readonly DependencyProperty SelectedOptionProperty = DependencyProperty.Register("SelectedOption", typeof(string), typeof(SelectorCommandModel));
		#endregion Dependency Properties

		#region Ctors
		/// <summary>
		/// Both property names are checked before they are stored, because SetDataSource builds its
		/// bindings from them. The name may be null.
		/// </summary>
		public SelectorCommandModel(string name, INotifyPropertyChanged dataSource, string optionsPropName, string selectedOptionPropName) {
			if (string.IsNullOrEmpty(optionsPropName) || string.IsNullOrEmpty(selectedOptionPropName)) {
				throw new ArgumentException("optionsPropName and selectedOptionPropName cannot be null or empty");
			}

			this.Name = name;
			mOptionsPropName = optionsPropName;
			mSelectedOptionPropName = selectedOptionPropName;
			SetDataSource(dataSource);

			IsVisibleInMenu = false; // Sub menu model; a constraint exists that says these commands should never be visible in the menus.
		}
		#endregion Ctors

        public bool HasMoreThanOneOption {
			get { return (bool)GetValue(HasMoreThanOneOptionProperty); }
			set { SetValue(HasMoreThanOneOptionProperty, value); }
		}

		public IEnumerable<string> Options {
			get { return (IEnumerable<string>)GetValue(OptionsProperty); }
			set { SetValue(OptionsProperty, value); }
		}

		/// <summary>
		/// Moves the change handler from the old collection to the new one, so a list that has been
		/// replaced no longer updates the flag. Example: ["A","B"] gives true, ["A"] gives false,
		/// and null gives false.
		/// </summary>
		private static void OnOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			SelectorCommandModel scm = d as SelectorCommandModel;
			if (scm != null) {
				INotifyCollectionChanged oldCollection = e.OldValue as INotifyCollectionChanged;
				if (oldCollection != null) {
					oldCollection.CollectionChanged -= scm.OptionsCollectionChanged;
				}
				INotifyCollectionChanged newCollection = e.NewValue as INotifyCollectionChanged;
				if (newCollection != null) {
					newCollection.CollectionChanged += scm.OptionsCollectionChanged;
				}
				// Count() enumerates the whole sequence when it is not a collection.
				scm.HasMoreThanOneOption = scm.Options != null && (scm.Options.Count() > 1);
			}
		}

        public string SelectedOption {
			get { return (string)GetValue(SelectedOptionProperty); }
			set { SetValue(SelectedOptionProperty, value); }
		}

		private void OptionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			HasMoreThanOneOption = Options != null && (Options.Count() > 1);
		}

		public void SetDataSource(INotifyPropertyChanged dataSource) {
			// Clears both bindings so that calling this again rebinds to the new source.
			BindingOperations.ClearAllBindings(this);

			if (dataSource != null) {
				Binding b = new Binding(mOptionsPropName);
				b.Source = dataSource;
				BindingOperations.SetBinding(this, OptionsProperty, b);
				// UpdateTarget pulls the source's current value in right away.
				BindingOperations.GetBindingExpression(this, OptionsProperty).UpdateTarget();

				b = new Binding(mSelectedOptionPropName);
				b.Source = dataSource;
				b.Mode = BindingMode.TwoWay;
				// Each change to SelectedOption is written to the source immediately.
				b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
				BindingOperations.SetBinding(this, SelectedOptionProperty, b);
				BindingOperations.GetBindingExpression(this, SelectedOptionProperty).UpdateTarget();
			}
		}

        protected override void OnCanExecute(Object sender, CanExecuteRoutedEventArgs e) {
			// At least one option is required. Having more than one is tracked separately in
			// HasMoreThanOneOption.
			e.CanExecute = Options != null && Options.Count() > 0;
		}

		protected override void OnExecuted(Object sender, ExecutedRoutedEventArgs e) {
			// Nothing to do. This is just a container command.
		}
		/// <summary>
		/// Set only in the constructor, before SetDataSource reads them.
		/// </summary>
		private string mOptionsPropName;
		private string mSelectedOptionPropName;
	}
}
