/*
 * Attached bool property whose change callback copies each new value onto the IsChecked of a
 * ToggleButton or of a checkable MenuItem. The flow runs one way only: clicks on the control do
 * not write back into the attached property.
 */
namespace BRANELOR.Cyrarex.Util
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class IsCheckedFixer
    {
        // IsChecked Binding fix
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(IsCheckedFixer), new FrameworkPropertyMetadata(IsChecked_Changed));

        public static bool GetIsChecked(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsCheckedProperty);
        }

        public static void SetIsChecked(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// Other element types, and a MenuItem that is not checkable, are ignored. The callback
        /// fires only on a change, so setting the default false on a fresh element never reaches
        /// the control.
        /// </summary>
        private static void IsChecked_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ToggleButton)
            {
                (d as ToggleButton).IsChecked = (bool)e.NewValue;
                return;
            }

            if (d is MenuItem && (d as MenuItem).IsCheckable)
            {
                (d as MenuItem).IsChecked = (bool)e.NewValue;
                return;
            }
        }
    }
}
