/*
 * Attaches a templated overlay to any FrameworkElement through attached properties that can be set
 * in XAML. When IsAdornerVisible, AdornerContent or AdornerTemplate changes, HandleAdornerUpdate
 * adds or removes a FrameworkElementAdorner in the element's AdornerLayer. The adorner wraps a
 * ContentPresenter. The presenter's content, template and alignment, the adorner's data context
 * and its placement and offsets are bound one-way to the element's attached properties. Later
 * changes to those properties therefore flow through the bindings without rebuilding the adorner.
 * The live adorner is kept in the private AdornerProperty on the element, which limits each
 * element to one adorner and lets RemoveAdorner find it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BRANELOR.Cyrarex.Util
{
    public static class AdornerBehaviour
    {
        #region #Public Property

        /// <summary>
        /// Defaults to true, so setting only AdornerContent or AdornerTemplate is enough to show
        /// the adorner. The change callback of that property calls HandleAdornerUpdate.
        /// </summary>
        public static readonly DependencyProperty IsAdornerVisibleProperty =
            DependencyProperty.RegisterAttached(
            l.dn(-975075125),
            typeof(Boolean),
            typeof(AdornerBehaviour),
            new FrameworkPropertyMetadata(true,
                new PropertyChangedCallback(OnIsAdornerVisiblePropertyChanged)));

        public static readonly DependencyProperty AdornerContentProperty =
            DependencyProperty.RegisterAttached(
            l.dn(-975075166),
            typeof(Object),
            typeof(AdornerBehaviour),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnAdornerPropertyChanged)));

        public static readonly DependencyProperty AdornerTemplateProperty =
            DependencyProperty.RegisterAttached(
            l.dn(-975075145),
            typeof(DataTemplate),
            typeof(AdornerBehaviour),
            new FrameworkPropertyMetadata(
                new PropertyChangedCallback(OnAdornerTemplatePropertyChanged))
            );

        /// <summary>
        /// No change callback is registered here or for the offsets and alignments. Once the
        /// adorner exists, their values reach it through the bindings made in
        /// SetupAdornerContentBinding.
        /// </summary>
        public static readonly DependencyProperty HorizontalPlacementProperty =
            DependencyProperty.RegisterAttached(
            l.dn(-975075187),
            typeof(AdornerPlacement),
            typeof(AdornerBehaviour),
            new FrameworkPropertyMetadata(AdornerPlacement.Inside));

        public static readonly DependencyProperty VerticalPlacementProperty =
            DependencyProperty.RegisterAttached(
            l.dn(-975075225),
            typeof(AdornerPlacement),
            typeof(AdornerBehaviour),
            new FrameworkPropertyMetadata(AdornerPlacement.Inside));

        /// <summary>
        /// The default is written as 0.0 because WPF rejects a metadata default whose type differs
        /// from the registered type double. An int 0 would fail registration.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.RegisterAttached(
            l.dn(-975075201),
            typeof(double),
            typeof(AdornerBehaviour),
            new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached(
            l.dn(-975075242),
            typeof(double),
            typeof(AdornerBehaviour),
            new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Applied to the inner ContentPresenter rather than to the adorner. Stretch lets the
        /// content fill the area the adorner gives it.
        /// </summary>
        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.RegisterAttached(
            l.dn(-975075285),
            typeof(HorizontalAlignment),
            typeof(AdornerBehaviour),
            new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));

        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.RegisterAttached(
            l.dn(-975075323),
            typeof(VerticalAlignment),
            typeof(AdornerBehaviour),
            new FrameworkPropertyMetadata(VerticalAlignment.Stretch));

        #endregion

        /// <summary>
        /// Private per-element slot holding the created adorner. Null means none is attached, and
        /// AddAdorner relies on this to avoid adding a second one.
        /// </summary>
        private static readonly DependencyProperty AdornerProperty =
            DependencyProperty.RegisterAttached(
            l.dn(-975075075),
            typeof(FrameworkElementAdorner),
            typeof(AdornerBehaviour));

        #region #Public static method
        #region IsAdornerVisibleProperty
        public static Boolean GetIsAdornerVisible(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(IsAdornerVisibleProperty);
        }
        public static void SetIsAdornerVisible(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsAdornerVisibleProperty, value);
        }
        /// <summary>
        /// Fires only when the value actually changes. Setting false removes the adorner and
        /// setting true adds it.
        /// </summary>
        private static void OnIsAdornerVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HandleAdornerUpdate(d as FrameworkElement);
        }
        #endregion
        #region AdornerContentProperty
        public static Object GetAdornerContent(DependencyObject obj)
        {
            return obj.GetValue(AdornerContentProperty);
        }
        public static void SetAdornerContent(DependencyObject obj, Object value)
        {
            obj.SetValue(AdornerContentProperty, value);
        }
        private static void OnAdornerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HandleAdornerUpdate(d as FrameworkElement);
        }
        #endregion
        #region AdornerTemplateProperty
        public static DataTemplate GetAdornerTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(AdornerTemplateProperty);
        }
        public static void SetAdornerTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(AdornerTemplateProperty, value);
        }
        private static void OnAdornerTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HandleAdornerUpdate(d as FrameworkElement);
        }
        #endregion
        #region HorizontalPlacementProperty
        public static AdornerPlacement GetHorizontalPlacement(DependencyObject obj)
        {
            return (AdornerPlacement)obj.GetValue(HorizontalPlacementProperty);
        }
        public static void SetHorizontalPlacement(DependencyObject obj, AdornerPlacement value)
        {
            obj.SetValue(HorizontalPlacementProperty, value);
        }
        #endregion
        #region VerticalPlacementProperty
        public static AdornerPlacement GetVerticalPlacement(DependencyObject obj)
        {
            return (AdornerPlacement)obj.GetValue(VerticalPlacementProperty);
        }
        public static void SetVerticalPlacement(DependencyObject obj, AdornerPlacement value)
        {
            obj.SetValue(VerticalPlacementProperty, value);
        }
        #endregion
        #region HorizontalOffsetProperty
        public static double GetHorizontalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(HorizontalOffsetProperty);
        }
        public static void SetHorizontalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(HorizontalOffsetProperty, value);
        }
        #endregion
        #region VerticalOffsetProperty
        public static double GetVerticalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(VerticalOffsetProperty);
        }
        public static void SetVerticalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(VerticalOffsetProperty, value);
        }
        #endregion
        #region HorizontalAlignmentProperty
        public static HorizontalAlignment GetHorizontalAlignment(DependencyObject obj)
        {
            return (HorizontalAlignment)obj.GetValue(HorizontalAlignmentProperty);
        }
        public static void SetHorizontalAlignment(DependencyObject obj, HorizontalAlignment value)
        {
            obj.SetValue(HorizontalAlignmentProperty, value);
        }
        #endregion
        #region VerticalAlignmentProperty
        public static VerticalAlignment GetVerticalAlignment(DependencyObject obj)
        {
            return (VerticalAlignment)obj.GetValue(VerticalAlignmentProperty);
        }
        public static void SetVerticalAlignment(DependencyObject obj, VerticalAlignment value)
        {
            obj.SetValue(VerticalAlignmentProperty, value);
        }
        #endregion
        #endregion

        //--------------#Event handler#------------------------//
        private static void ReUpdateAdorner(object d, RoutedEventArgs e)
        {
            // The sender is the element the Loaded handler was attached to in HandleAdornerUpdate,
            // so the cast holds.
            HandleAdornerUpdate((FrameworkElement)d);
        }


        private static void HandleAdornerUpdate(FrameworkElement d)
        {
            if (d != null)
            {
                // Removing first keeps at most one subscription. Removing a handler that was never
                // added does nothing, and the static method yields equal delegates each time.
                d.Loaded -= new RoutedEventHandler(ReUpdateAdorner);

                if (GetIsAdornerVisible(d) == true)
                {
                    AddAdorner(d);
                    // AdornerLayer.GetAdornerLayer returns null until the element sits in a visual
                    // tree with an adorner layer, so AddAdorner may have done nothing. The Loaded
                    // handler retries each time the element is loaded.
                    d.Loaded += new RoutedEventHandler(ReUpdateAdorner);
                }
                else
                {
                    RemoveAdorner(d);
                }
            }
        }

        private static void AddAdorner(FrameworkElement d)
        {
            // Returns without change when an adorner is already stored, so repeated updates or
            // Loaded events do not stack adorners.
            if (d != null && d.GetValue(AdornerProperty) == null)
            {
                FrameworkElement content = new ContentPresenter();
                // Excluded from hit testing, so the overlay does not take mouse input.
                content.IsHitTestVisible = false;
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(d);
                if (layer != null)
                {
                    FrameworkElementAdorner adorner = new FrameworkElementAdorner(content, d);
                    layer.Add(adorner);

                    SetupAdornerContentBinding(d, adorner);

                    // The adorner is recorded only when a layer was found. Otherwise the slot
                    // stays null and the next Loaded event tries again.
                    d.SetValue(AdornerProperty, adorner);
                }
            }
        }

        private static void RemoveAdorner(FrameworkElement d)
        {
            FrameworkElementAdorner adorner = d.GetValue(AdornerProperty) as FrameworkElementAdorner;
            if (d != null && adorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(d);

                // If no layer is found, nothing is removed and the stored adorner stays in the
                // slot.
                if (layer != null)
                {
                    layer.Remove(adorner);
                    // DisconnectChild is called and the bindings set on the adorner are cleared.
                    // The slot is then reset to null, so a later AddAdorner builds a new adorner
                    // instead of reusing this one.
                    adorner.DisconnectChild();
                    BindingOperations.ClearAllBindings(adorner);
                    d.SetValue(AdornerProperty, null);
                }
            }
        }

        /// <summary>
        /// Every binding is OneWay with the adorned element as Source and one of its properties as
        /// path, so values flow only from the element to the adorner.
        /// </summary>
        private static void SetupAdornerContentBinding(FrameworkElement d, FrameworkElementAdorner adorner)
        {
            if (d == null)
            {
                // Both arguments are required. A null argument throws ArgumentNullException.
                throw new ArgumentNullException(l.dn(-975075299));
            }

            if (adorner == null)
            {
                throw new ArgumentNullException(l.dn(-975074318));
            }

            Binding binding;

            #region #Adorner Content Binding
            //A -> B
            binding = new Binding() { Path = new PropertyPath(AdornerContentProperty), Mode = BindingMode.OneWay, Source = d };
            //B -> adorner
            adorner.Content.SetBinding(ContentPresenter.ContentProperty, binding);

            binding = new Binding() { Path = new PropertyPath(AdornerTemplateProperty), Mode = BindingMode.OneWay, Source = d };
            //B -> adorner
            adorner.Content.SetBinding(ContentPresenter.ContentTemplateProperty, binding);

            binding = new Binding() { Path = new PropertyPath(HorizontalAlignmentProperty), Mode = BindingMode.OneWay, Source = d };
            //B -> adorner
            adorner.Content.SetBinding(ContentPresenter.HorizontalAlignmentProperty, binding);

            binding = new Binding() { Path = new PropertyPath(VerticalAlignmentProperty), Mode = BindingMode.OneWay, Source = d };
            //B -> adorner
            adorner.Content.SetBinding(ContentPresenter.VerticalAlignmentProperty, binding);

            // DataContext is bound on the adorner itself rather than on its inner content.
            binding = new Binding() { Path = new PropertyPath(FrameworkElement.DataContextProperty), Mode = BindingMode.OneWay, Source = d };
            //B -> adorner
            adorner.SetBinding(ContentPresenter.DataContextProperty, binding);
            #endregion

            #region #Adorner Position Setup
            // These four bindings target dependency properties of FrameworkElementAdorner, not of
            // its content. When unset, the values passed through are Inside and 0.0.
            binding = new Binding() { Path = new PropertyPath(HorizontalPlacementProperty), Mode = BindingMode.OneWay, Source = d };
            //B -> adorner
            adorner.SetBinding(FrameworkElementAdorner.HorizontalPlacementProperty, binding);

            binding = new Binding() { Path = new PropertyPath(VerticalPlacementProperty), Mode = BindingMode.OneWay, Source = d };
            //B -> adorner
            adorner.SetBinding(FrameworkElementAdorner.VerticalPlacementProperty, binding);

            binding = new Binding() { Path = new PropertyPath(HorizontalOffsetProperty), Mode = BindingMode.OneWay, Source = d };
            //B -> adorner
            adorner.SetBinding(FrameworkElementAdorner.HorizontalOffsetProperty, binding);

            binding = new Binding() { Path = new PropertyPath(VerticalOffsetProperty), Mode = BindingMode.OneWay, Source = d };
            //B -> adorner
            adorner.SetBinding(FrameworkElementAdorner.VerticalOffsetProperty, binding);
            #endregion
        }
    }
}
