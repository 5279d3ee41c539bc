/*
 * A command that does nothing when executed and holds a string Value, two-way bound to a value on
 * a data source. The source is either a named property of an INotifyPropertyChanged object or a
 * dependency property of a DependencyObject. The command can execute while Value is non-null, and
 * it is marked as hidden from menus.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace BRANELOR.Cyrarex.Util.CommandSystem
{
	public class CustomValueCommandModel : CommandModel
	{
		/// <summary>
		/// Each constructor sets only one of these two fields and leaves the other null. The
		/// SetDataSource overload called later should match the constructor that was used.
		/// </summary>
		private string mValuePropName;
		private DependencyProperty mDataProperty;

		#region Public ctors
		/// <summary>
		/// The property name is checked before SetDataSource runs, so a binding is never built with
		/// an empty path.
		/// </summary>
		public CustomValueCommandModel(INotifyPropertyChanged dataSource, string valuePropName) {
			if (string.IsNullOrEmpty(valuePropName)) {
				throw new ArgumentException("valuePropName must not be null or empty");
			}

			mValuePropName = valuePropName;
			SetDataSource(dataSource);

			IsVisibleInMenu = false; // Sub menu model; a constraint exists that says these commands should never be visible in the menus.
		}

		public CustomValueCommandModel(DependencyObject dataSource, DependencyProperty dataProperty) {
			if (dataProperty == null) {
				throw new ArgumentException("dataProperty must not be null");
			}

			mDataProperty = dataProperty;
			SetDataSource(dataSource);

			IsVisibleInMenu = false; // Sub menu model; a constraint exists that says these commands should never be visible in the menus.
		}

		/// <summary>
		/// The chained constructor runs first, so the binding exists before Name is assigned.
		/// </summary>
		public CustomValueCommandModel(string commandName, INotifyPropertyChanged dataSource, string valuePropName) :
			this(dataSource, valuePropName) {

			this.Name = commandName;
		}

		public CustomValueCommandModel(string commandName, DependencyObject dataSource, DependencyProperty dataProperty) :
			this(dataSource, dataProperty) {

			this.Name = commandName;
		}
		#endregion Public ctors

		#region DependencyProperties
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(CustomValueCommandModel));
		#endregion DependencyProperties

		#region Properties
		public string Value {
			get { return (string)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}
		#endregion Properties

		public void SetDataSource(INotifyPropertyChanged dataSource) {
			// Clearing first makes a repeated call rebind to the new source instead of stacking
			// bindings. With a null source, Value loses its bound value and reads as null, so the
			// command cannot execute.
			BindingOperations.ClearAllBindings(this);

			if (dataSource != null) {
				Binding b = new Binding(mValuePropName);
				b.Source = dataSource;
				b.Mode = BindingMode.TwoWay;

				// TwoWay, so a write to Value is also pushed back to the source property.
				BindingOperations.SetBinding(this, ValueProperty, b);
			}
		}

		public void SetDataSource(DependencyObject dataSource) {
			BindingOperations.ClearAllBindings(this);

			if (dataSource != null) {
				// The path is built from the DependencyProperty object itself, not from a property
				// name string.
				Binding b = new Binding();
				b.Path = new PropertyPath(mDataProperty);

				b.Source = dataSource;
				b.Mode = BindingMode.TwoWay;

				BindingOperations.SetBinding(this, ValueProperty, b);
			}
		}

		protected override void OnCanExecute(Object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = Value != null && ValueProperty != DependencyProperty.UnsetValue;
		}

		protected override void OnExecuted(Object sender, ExecutedRoutedEventArgs e) {
			// Nothing to do. This is just a container command.
		}
	}
}
