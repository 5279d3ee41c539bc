/*
 * Mirrors the IsKeyboardFocusWithin of one element onto another object. Setting the attached
 * BindFocusTo on a FrameworkElement creates one KeyboardFocusBinder, stored in the element's
 * attached FocusBinder property. That binder binds the target's attached IsKeyboardFocusWithin one
 * way to the element. Setting BindFocusTo back to null, or the element unloading, removes that
 * binding and the Unloaded handler.
 */
namespace BRANELOR.Cyrarex.Util
{
    using System.Windows;
    using System.Windows.Data;

    public class KeyboardFocusBinder
    {
        private FrameworkElement sender;
        private DependencyObject target;

        /// <summary>
        /// Runs from the BindFocusTo change callback after the new value is stored, so
        /// GetBindFocusTo already returns the target here.
        /// </summary>
        public KeyboardFocusBinder(FrameworkElement element)
        {
            this.sender = element;
            this.sender.Unloaded += this.sender_Unloaded;

            this.target = GetBindFocusTo(this.sender);
            if (this.target != null)
            {
                // The binding source is the element itself and the path is its built-in
                // IsKeyboardFocusWithin, so the attached property on the target follows focus as
                // it enters or leaves the element or any of its descendants.
                Binding b = new Binding("IsKeyboardFocusWithin");
                b.Source = this.sender;
                b.Mode = BindingMode.OneWay;

                BindingOperations.SetBinding(this.target, KeyboardFocusBinder.IsKeyboardFocusWithinProperty, b);
            }
        }

        public static DependencyProperty BindFocusToProperty = DependencyProperty.RegisterAttached(
            "BindFocusTo",
            typeof(DependencyObject),
            typeof(KeyboardFocusBinder),
            new PropertyMetadata(BindFocus));

        public static readonly DependencyProperty IsKeyboardFocusWithinProperty = DependencyProperty.RegisterAttached(
            "IsKeyboardFocusWithin",
            typeof(bool),
            typeof(KeyboardFocusBinder),
            new PropertyMetadata(false));

        public static DependencyProperty FocusBinderProperty = DependencyProperty.RegisterAttached(
            "FocusBinder",
            typeof(KeyboardFocusBinder),
            typeof(KeyboardFocusBinder));

        public static DependencyObject GetBindFocusTo(DependencyObject sender)
        {
            return (DependencyObject)sender.GetValue(BindFocusToProperty);
        }

        public static void SetBindFocusTo(DependencyObject sender, DependencyObject value)
        {
            sender.SetValue(BindFocusToProperty, value);
        }

        /// <summary>
        /// Ignores objects that are not FrameworkElements. A non-null value creates a binder only
        /// if the element holds none locally, so later non-null values keep the first binder and
        /// its first target. A null value tears the binder down.
        /// </summary>
        private static void BindFocus(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement elem = d as FrameworkElement;
            if (elem != null)
            {
                if (e.NewValue != null)
                {
                    if (elem.ReadLocalValue(KeyboardFocusBinder.FocusBinderProperty) == DependencyProperty.UnsetValue)
                    {
                        var fb = new KeyboardFocusBinder(elem);
                        elem.SetValue(KeyboardFocusBinder.FocusBinderProperty, fb);
                    }
                }
                else
                {
                    if (elem.ReadLocalValue(KeyboardFocusBinder.FocusBinderProperty) != DependencyProperty.UnsetValue)
                    {
                        var fb = (KeyboardFocusBinder)elem.ReadLocalValue(KeyboardFocusBinder.FocusBinderProperty);
                        fb.CleanUpBinding();
                        elem.SetValue(KeyboardFocusBinder.FocusBinderProperty, DependencyProperty.UnsetValue);
                    }
                }
            }
        }

        public static bool GetIsKeyboardFocusWithin(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsKeyboardFocusWithinProperty);
        }

        public static void SetIsKeyboardFocusWithin(DependencyObject obj, bool value)
        {
            obj.SetValue(IsKeyboardFocusWithinProperty, value);
        }

        private void sender_Unloaded(object sender, RoutedEventArgs e)
        {
            this.CleanUpBinding();
        }

        /// <summary>
        /// A second call does nothing because the first call sets sender to null, so Unloaded
        /// followed by BindFocusTo = null clears the binding only once.
        /// </summary>
        private void CleanUpBinding()
        {
            if (this.sender != null)
            {
                this.sender.Unloaded -= this.sender_Unloaded;
                // The target bound at construction; BindFocusTo may already hold its new value.
                var target = this.target;
                if (target != null)
                {
                    BindingOperations.ClearBinding(target, KeyboardFocusBinder.IsKeyboardFocusWithinProperty);
                }

                this.sender = null;
            }
        }
    }
}
