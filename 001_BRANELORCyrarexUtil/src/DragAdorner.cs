/*
 * An adorner that draws a feedback element over the adorned element and moves it by Offset.
 * Setting Offset asks the adorner layer to update, and the layer then calls GetDesiredTransform,
 * which appends the offset as a translation.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

namespace BRANELOR.Cyrarex.Util
{
    public class DragAdorner : Adorner
    {
        ContentPresenter contentPresenter;
        Vector offset;

        public DragAdorner(UIElement adornedElt, UIElement feedbackUI)
            : base(adornedElt)
        {
            contentPresenter = new ContentPresenter();
            contentPresenter.Content = feedbackUI;
            // Hit testing is turned off so that mouse input reaches the elements beneath the
            // feedback visual.
            contentPresenter.IsHitTestVisible = false;
        }

        public Vector Offset
        {
            get { return offset; }

            set
            {
                offset = value;
                UpdateAdornerLocation();
            }
        }

        public override GeneralTransform GetDesiredTransform(
            GeneralTransform transform)
        {
            GeneralTransformGroup result =
                new GeneralTransformGroup();
            // The layer's own transform comes first, and the offset translation is applied after
            // it.
            result.Children.Add(base.GetDesiredTransform(transform));

            result.Children.Add(
                new TranslateTransform(Offset.X, Offset.Y));

            return result;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            contentPresenter.Measure(constraint);
            return contentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// There is exactly one visual child, so the presenter is returned for any index.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return contentPresenter;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        private void UpdateAdornerLocation()
        {
            // Before the adorner is added to a layer, the offset is only stored, and it takes
            // effect the next time the layer updates.
            AdornerLayer parent = this.Parent as AdornerLayer;

            if (parent != null)
            {
                parent.Update(this.AdornedElement);
            }
        }
    }
}
