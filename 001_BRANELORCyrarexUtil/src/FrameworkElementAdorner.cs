using System.Collections;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Adorner that hosts one FrameworkElement. The child's HorizontalAlignment/VerticalAlignment
    /// pick the side it docks to, the placement properties put it inside, across or outside that
    /// border, and the offsets then move it.
    /// </summary>
    public class FrameworkElementAdorner : Adorner
    {
        public static readonly DependencyProperty HorizontalPlacementProperty =
            DependencyProperty.Register("HorizontalPlacement", typeof(AdornerPlacement), typeof(FrameworkElementAdorner),
            new FrameworkPropertyMetadata(AdornerPlacement.Inside, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty VerticalPlacementProperty =
            DependencyProperty.Register("VerticalPlacement", typeof(AdornerPlacement), typeof(FrameworkElementAdorner),
            new FrameworkPropertyMetadata(AdornerPlacement.Inside, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(FrameworkElementAdorner),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register("VerticalOffset", typeof(double), typeof(FrameworkElementAdorner),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));

        private FrameworkElement child;

        public FrameworkElementAdorner(FrameworkElement adornerChildElement, FrameworkElement adornedElement)
            : base(adornedElement)
        {
            child = adornerChildElement;
            AddLogicalChild(child);
            AddVisualChild(child);
        }

        public FrameworkElement Content
        {
            get { return child; }
        }

        /// <summary>
        /// Detaches the child from this adorner once the adorner has left its layer, so that the
        /// child can be given to another parent.
        /// </summary>
        public void DisconnectChild()
        {
            RemoveLogicalChild(child);
            RemoveVisualChild(child);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size outer = AdornedElement.RenderSize;
            bool stretchX = child.HorizontalAlignment == HorizontalAlignment.Stretch;
            bool stretchY = child.VerticalAlignment == VerticalAlignment.Stretch;
            double width = stretchX ? outer.Width : child.DesiredSize.Width;
            double height = stretchY ? outer.Height : child.DesiredSize.Height;

            double x = Position(stretchX, child.HorizontalAlignment == HorizontalAlignment.Left, child.HorizontalAlignment == HorizontalAlignment.Right,
                (AdornerPlacement)GetValue(HorizontalPlacementProperty), outer.Width, width);
            double y = Position(stretchY, child.VerticalAlignment == VerticalAlignment.Top, child.VerticalAlignment == VerticalAlignment.Bottom,
                (AdornerPlacement)GetValue(VerticalPlacementProperty), outer.Height, height);

            child.Arrange(new Rect(x + (double)GetValue(HorizontalOffsetProperty), y + (double)GetValue(VerticalOffsetProperty), width, height));
            return finalSize;
        }

        /// <summary>
        /// Start of the child along one axis: a stretched child starts at 0, a centred one is
        /// centred, and a docked one is shifted out across its border by none, half or all of its
        /// own size.
        /// </summary>
        private static double Position(bool stretch, bool atStart, bool atEnd, AdornerPlacement placement, double outer, double inner)
        {
            if (stretch) { return 0.0; }

            double shift = placement == AdornerPlacement.Outside ? inner : placement == AdornerPlacement.Across ? inner / 2 : 0.0;
            if (atStart) { return -shift; }
            if (atEnd) { return outer - inner + shift; }
            return (outer - inner) / 2;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return child;
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new FrameworkElement[] { child }.GetEnumerator(); }
        }
    }
}
