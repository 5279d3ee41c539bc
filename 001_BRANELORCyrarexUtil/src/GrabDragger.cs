/*
 * Lets the user hold the right mouse button and drag to scroll the nearest overflowing
 * ScrollViewer under the pointer. Setting the UseEasyScroller attached property to true creates
 * one instance per element and stores it in EasyScrollingEffect; setting it to false unloads it.
 * The instance hears the element's preview right-button down, right-button up and mouse-move
 * events through three weak event managers. A press finds the ScrollViewer, captures the mouse and
 * records a start point, moves choose an axis and scroll once past a threshold, and the release
 * clears the ScrollViewer, capture and cursor. A timer swaps in a hand cursor if the button is
 * held briefly.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.IO;
using System.Windows.Threading;

namespace BRANELOR.Cyrarex.Util
{
    public class GrabDragger : IWeakEventListener
    {
        /// <summary>
        /// Element whose events are heard; Unload sets it to null so a second Unload does nothing.
        /// </summary>
        FrameworkElement fe;

        /// <summary>
        /// Positions are relative to sv. Each scroll step copies Current into Start, so DX and DY
        /// measure movement since the last step, not since the press.
        /// </summary>
        double StartX, StartY, CurrentX, CurrentY, DX, DY;

        enum DragAxis { Unsure, Vertical, Horizontal };
        /// <summary>
        /// Stays Unsure after a press until the first move picks an axis.
        /// </summary>
        DragAxis DragType = DragAxis.Unsure;

        /// <summary>
        /// Set by QueryScrollViewerLevel on a press and cleared on release; the move handler does
        /// nothing while it is null.
        /// </summary>
        ScrollViewer sv = null;

        Cursor HorizontalCursor;
        Cursor VerticalCursor;
        Cursor NormalCursor;
        DispatcherTimer dt;

        public GrabDragger(FrameworkElement element)
        {
            // One-shot timer: on its first tick it stops itself and shows the normal drag cursor,
            // so holding the button for about a third of a second shows that cursor even without
            // moving.
            dt = new DispatcherTimer(TimeSpan.FromSeconds(0.333),
                            DispatcherPriority.Normal,
                            (d, args) => { dt.Stop(); Mouse.OverrideCursor = NormalCursor; },
                            Dispatcher.CurrentDispatcher);
            // This constructor starts the timer at once, so it is stopped until a right-button
            // press starts it.
            dt.Stop();

            fe = element;
            WeakEventManagers.PreviewRightButtonDownManager.AddListener(fe, this);
            WeakEventManagers.PreviewRightButtonUpManager.AddListener(fe, this);
            WeakEventManagers.PreviewMouseMoveManager.AddListener(fe, this);
            // Any exception while loading the custom cursors replaces all three with system
            // cursors, including any that had already loaded.
            try
            {
                using (Stream handStream = Application.GetResourceStream(new Uri("Icons/Hand.cur", UriKind.Relative)).Stream)
                {
                    NormalCursor = new Cursor(handStream);
                }
                using (Stream horiStream = Application.GetResourceStream(new Uri("Icons/HotizonScroll.cur", UriKind.Relative)).Stream)
                {
                    HorizontalCursor = new Cursor(horiStream);
                }
                using (Stream vertiStream = Application.GetResourceStream(new Uri("Icons/VerticalScroll.cur", UriKind.Relative)).Stream)
                {
                    VerticalCursor = new Cursor(vertiStream);
                }
            }
            catch
            {
                NormalCursor = Cursors.ScrollAll;
                HorizontalCursor = Cursors.ScrollWE;
                VerticalCursor = Cursors.ScrollNS;
            }
        }

        #region DP methods

        /// <summary>
        /// Setting true attaches a GrabDragger to the element and setting false detaches it; the
        /// instance is kept in EasyScrollingEffect so the element holds it.
        /// </summary>
        public static DependencyProperty UseEasyScrollerProperty = DependencyProperty.RegisterAttached("UseEasyScroller", typeof(bool), typeof(GrabDragger), new PropertyMetadata(false, OnUseEasyScrollerChanged));
        public static DependencyProperty EasyScrollingEffectProperty = DependencyProperty.RegisterAttached("EasyScrollingEffect", typeof(GrabDragger), typeof(GrabDragger));

        public static bool GetUseEasyScroller(DependencyObject sender)
        {
            return (bool)sender.GetValue(UseEasyScrollerProperty);
        }

        public static void SetUseEasyScroller(DependencyObject sender, bool useEasyScroller)
        {
            sender.SetValue(UseEasyScrollerProperty, useEasyScroller);
        }

        static void OnUseEasyScrollerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement fe = d as FrameworkElement;
            if (fe != null)
            {
                if ((bool)e.NewValue)
                {
                    // Creating only when no local value exists means setting true twice does not
                    // add a second set of listeners.
                    if (fe.ReadLocalValue(EasyScrollingEffectProperty) == DependencyProperty.UnsetValue)
                    {
                        GrabDragger ngd = new GrabDragger(fe);
                        fe.SetValue(EasyScrollingEffectProperty, ngd);
                    }
                }
                else
                {
                    if (fe.ReadLocalValue(EasyScrollingEffectProperty) != DependencyProperty.UnsetValue)
                    {
                        GrabDragger ngd = (GrabDragger)fe.ReadLocalValue(EasyScrollingEffectProperty);
                        // Listeners are removed before the stored instance is cleared, so the
                        // detached object receives no further events.
                        ngd.Unload();
                        fe.SetValue(EasyScrollingEffectProperty, DependencyProperty.UnsetValue);
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// The event is never marked handled, so other handlers still see the press. The timer
        /// starts even when no scrollable ScrollViewer was found.
        /// </summary>
        public void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            UIElement ue = args.OriginalSource as UIElement;
            if (QueryScrollViewerLevel(FindVisual(args)))
            {
                Mouse.Capture(ue, CaptureMode.Element);

                StartX = args.GetPosition(sv).X;
                StartY = args.GetPosition(sv).Y;

                DragType = DragAxis.Unsure;
            }
            dt.Start();
        }

        /// <summary>
        /// The release is marked handled only when a move was recorded, so a plain right-click
        /// without movement still reaches other handlers.
        /// </summary>
        public void OnPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs args)
        {
            dt.Stop();
            UIElement ue = args.OriginalSource as UIElement;
            Mouse.Capture(ue, CaptureMode.None);
            sv = null;
            Mouse.OverrideCursor = null;
            if (0 != CurrentX || 0 != CurrentY)
            {
                CurrentX = CurrentY = 0;
                DragType = DragAxis.Unsure;
                args.Handled = true;
            }
        }

        public void OnPreviewMouseMove(object sender, MouseEventArgs args)
        {
            if (null == sv)
                return;

            if (args.RightButton == MouseButtonState.Pressed)
            {
                UIElement ue = args.OriginalSource as UIElement;
                // Only moves whose original source holds the mouse capture taken on the press are
                // processed.
                if (Object.ReferenceEquals(Mouse.Captured, ue))
                {
                    CurrentX = args.GetPosition(sv).X;
                    CurrentY = args.GetPosition(sv).Y;

                    DX = CurrentX - StartX;
                    DY = CurrentY - StartY;

                    bool exceedsThreshold = false;

                    // Once an axis is chosen, a move that is mostly along the other axis switches
                    // axis and scrolls at once. For example, on the horizontal axis with DX 2 and
                    // DY 6, the ratio is 3, so it turns vertical. Otherwise scrolling waits until
                    // the delta passes 5 pixels: DX values of 3 and then 7 accumulate because
                    // Start is not reset, and the second move scrolls.
                    if (DragAxis.Horizontal == DragType)
                    {
                        if ((0 == DX && Math.Abs(DY) > 5) || (0 != DX && Math.Abs(DY / DX) > 2))
                        {
                            DragType = DragAxis.Vertical;
                            exceedsThreshold = true;
                        }
                        else
                        {
                            exceedsThreshold = Math.Abs(DX) > 5;
                        }
                    }
                    else if (DragAxis.Vertical == DragType)
                    {
                        if ((0 == DY && Math.Abs(DX) > 5) || (0 != DY && Math.Abs(DX / DY) > 2))
                        {
                            DragType = DragAxis.Horizontal;
                            exceedsThreshold = true;
                        }
                        else
                        {
                            exceedsThreshold = Math.Abs(DY) > 5;
                        }
                    }
                    else
                    {
                        // The first move after a press only picks the axis from the larger delta,
                        // with ties going to vertical. exceedsThreshold stays false, so this move
                        // does not scroll.
                        DragType = Math.Abs(DX) > Math.Abs(DY) ? DragAxis.Horizontal : DragAxis.Vertical;
                    }

                    if (exceedsThreshold)
                    {
                        if (DragAxis.Horizontal == DragType)
                        {
                            HorizontalDragMoving(DX);
                        }
                        else if (DragAxis.Vertical == DragType)
                            VerticalDragMoving(DY);
                    }
                }

            }
        }



        #region Manager class

        /// <summary>
        /// Routes each event by the manager type that delivered it and returns false for any other
        /// manager.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(WeakEventManagers.PreviewRightButtonDownManager))
            {
                OnPreviewMouseRightButtonDown(sender, e as MouseButtonEventArgs);
                return true;
            }

            if (managerType == typeof(WeakEventManagers.PreviewRightButtonUpManager))
            {
                OnPreviewMouseRightButtonUp(sender, e as MouseButtonEventArgs);
                return true;
            }

            if (managerType == typeof(WeakEventManagers.PreviewMouseMoveManager))
            {
                OnPreviewMouseMove(sender, e as MouseEventArgs);
                return true;
            }

            return false;
        }

        private void Unload()
        {
            if (null != fe)
            {
                WeakEventManagers.PreviewRightButtonDownManager.RemoveListener(fe, this);
                WeakEventManagers.PreviewRightButtonUpManager.RemoveListener(fe, this);
                WeakEventManagers.PreviewMouseMoveManager.RemoveListener(fe, this);
                fe = null;
            }
        }

        /// <summary>
        /// One manager per preview event, each adding or removing DeliverEvent on the source
        /// element; the listener tells them apart by type in ReceiveWeakEvent.
        /// </summary>
        internal sealed class WeakEventManagers
        {
            public sealed class PreviewRightButtonUpManager : WeakEventManagerBase<PreviewRightButtonUpManager, FrameworkElement>
            {
                protected override void StartListening(FrameworkElement source)
                {
                    source.PreviewMouseRightButtonUp += DeliverEvent;
                }

                protected override void StopListening(FrameworkElement source)
                {
                    source.PreviewMouseRightButtonUp -= DeliverEvent;
                }

            }

            public sealed class PreviewRightButtonDownManager : WeakEventManagerBase<PreviewRightButtonDownManager, FrameworkElement>
            {
                protected override void StartListening(FrameworkElement source)
                {
                    source.PreviewMouseRightButtonDown += DeliverEvent;
                }

                protected override void StopListening(FrameworkElement source)
                {
                    source.PreviewMouseRightButtonDown -= DeliverEvent;
                }

            }

            public sealed class PreviewMouseMoveManager : WeakEventManagerBase<PreviewMouseMoveManager, FrameworkElement>
            {
                protected override void StartListening(FrameworkElement source)
                {
                    source.PreviewMouseMove += DeliverEvent;
                }

                protected override void StopListening(FrameworkElement source)
                {
                    source.PreviewMouseMove -= DeliverEvent;
                }
            }
        }


        #endregion


        /// <summary>
        /// Returns the visual under the pointer. Every FrameworkElement is a Visual and takes the
        /// first branch, so in practice only content elements such as FrameworkContentElement reach
        /// the logical-tree walk. Returns null when nothing is found.
        /// </summary>
        private DependencyObject FindVisual(MouseButtonEventArgs args)
        {
            if (args.OriginalSource is Visual ||
                args.OriginalSource is Visual3D)
            {
                return args.OriginalSource as DependencyObject;
            }
                
            if (args.OriginalSource is FrameworkElement ||
                args.OriginalSource is FrameworkContentElement)
            {
                DependencyObject reVal = args.OriginalSource as DependencyObject;
                // Climbs logical parents to the first Visual that is also an input element and
                // hit-tests it at the pointer position; a failed hit test keeps climbing.
                while ((reVal = LogicalTreeHelper.GetParent(reVal)) != null)
                {
                    if (reVal is Visual && reVal is IInputElement)
                    {
                        HitTestResult result = VisualTreeHelper.HitTest(reVal as Visual, args.GetPosition(reVal as IInputElement));
                        if (result != null)
                            return result.VisualHit;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up the visual tree and stores the first ScrollViewer whose extent exceeds its
        /// viewport in either direction in sv. Non-overflowing viewers are skipped, and sv is
        /// cleared when none is found.
        /// </summary>
        private bool QueryScrollViewerLevel(DependencyObject d)
        {
            // VisualTreeHelper.GetParent accepts only visuals, so anything else, including a null
            // from FindVisual, ends the search at once.
            if (!((d is Visual) || (d is Visual3D)))
                d = null;

            while (null != d)
            {
                if (d is ScrollViewer)
                {
                    sv = d as ScrollViewer;
                    if (sv.ExtentHeight > sv.ViewportHeight || sv.ExtentWidth > sv.ViewportWidth)
                    {
                        // A zero viewport reports no scrolling, which also keeps zero out of the
                        // divisors in the drag methods.
                        return (0 == sv.ViewportHeight || 0 == sv.ViewportWidth) ? false : true;
                    }
                }
                d = VisualTreeHelper.GetParent(d);
            }
            sv = null;

            return false;
        }

        /// <summary>
        /// The step is scaled by extent over viewport so that a pointer move across the viewport
        /// spans the whole content, in the same direction as a scrollbar thumb. For example, extent
        /// 3000, viewport 1000 and DX 10 add 30 to the offset.
        /// </summary>
        private void HorizontalDragMoving(double d)
        {
            StartX = CurrentX;
            StartY = CurrentY;

            // The start point is reset even when this axis does not overflow; in that case neither
            // the cursor nor the offset changes.
            if (sv.ViewportWidth < sv.ExtentWidth)
            {
                Mouse.OverrideCursor = HorizontalCursor;
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset + d * (sv.ExtentWidth / sv.ViewportWidth));
            }
        }

        /// <summary>
        /// Vertical counterpart of HorizontalDragMoving: for example, extent 2000, viewport 500 and
        /// DY -4 move the offset by -16.
        /// </summary>
        private void VerticalDragMoving(double d)
        {
            StartX = CurrentX;
            StartY = CurrentY;

            if (sv.ViewportHeight < sv.ExtentHeight)
            {
                Mouse.OverrideCursor = VerticalCursor;
                sv.ScrollToVerticalOffset(sv.VerticalOffset + d * (sv.ExtentHeight / sv.ViewportHeight));
            }
        }
    }
}
