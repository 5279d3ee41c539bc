/*
 * Keeps the selected item of a ListBox scrolled into view. Setting the attached
 * ScrollToSelectedItem to true creates or reuses one ListBoxExtender, stored in the attached
 * LBExtender property, and scrolls at once. The extender is registered with
 * SelectionChangedEventManager, so each later selection change scrolls again. Setting the property
 * to false removes the listener and the stored extender. Events arrive through the manager and
 * ReceiveWeakEvent rather than through a direct handler on the ListBox.
 */
namespace BRANELOR.Cyrarex.Util
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class ListBoxExtender : IWeakEventListener
    {
        private ListBox listBox;

        /// <summary>
        /// Registration happens only here; CleanUp is the matching removal.
        /// </summary>
        public ListBoxExtender(ListBox lb)
        {
            this.listBox = lb;
            ListBoxExtender.ListBoxEvents.SelectionChangedEventManager.AddListener(this.listBox, this);
        }

        public static DependencyProperty ScrollToSelectedItemProperty =
            DependencyProperty.RegisterAttached("ScrollToSelectedItem", typeof(bool), typeof(ListBoxExtender), new PropertyMetadata(false, OnScrollToSelectedItemChanged));

        public static DependencyProperty LBExtenderProperty =
            DependencyProperty.RegisterAttached(
                "LBExtender",
                typeof(ListBoxExtender),
                typeof(ListBoxExtender));

        public static bool GetScrollToSelectedItem(DependencyObject sender)
        {
            return (bool)sender.GetValue(ScrollToSelectedItemProperty);
        }

        public static void SetScrollToSelectedItem(DependencyObject sender, bool value)
        {
            sender.SetValue(ScrollToSelectedItemProperty, value);
        }

        /// <summary>
        /// Objects other than ListBox are ignored. On true, scrolling happens immediately, so an
        /// item selected before the property was set is brought into view. On false, the extender
        /// is cleaned up only if one is stored locally.
        /// </summary>
        private static void OnScrollToSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBox lb = d as ListBox;
            if (lb != null)
            {
                if ((bool)e.NewValue == true)
                {
                    var lbExtender = lb.ReadLocalValue(LBExtenderProperty) as ListBoxExtender;
                    if (lbExtender == null)
                    {
                        lbExtender = new ListBoxExtender(lb);
                        lb.SetValue(ListBoxExtender.LBExtenderProperty, lbExtender);
                    }

                    lbExtender.ScrollToSelected();
                }
                else
                {
                    if (lb.ReadLocalValue(LBExtenderProperty) != DependencyProperty.UnsetValue)
                    {
                        var lbExtender = (ListBoxExtender)lb.ReadLocalValue(LBExtenderProperty);
                        lbExtender.CleanUp();
                        lb.SetValue(ListBoxExtender.LBExtenderProperty, DependencyProperty.UnsetValue);
                    }
                }
            }
        }

        /// <summary>
        /// Re-reads the attached property so that scrolling happens only while it is still true.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListBoxExtender.GetScrollToSelectedItem(this.listBox))
            {
                this.ScrollToSelected();
            }
        }

        /// <summary>
        /// Returns true only for events from SelectionChangedEventManager, passing the arguments on
        /// as SelectionChangedEventArgs; false reports the event as not handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(ListBoxExtender.ListBoxEvents.SelectionChangedEventManager))
            {
                this.ListBox_SelectionChanged(sender, e as SelectionChangedEventArgs);
                return true;
            }

            return false;
        }

        private void CleanUp()
        {
            if (this.listBox != null)
            {
                ListBoxExtender.ListBoxEvents.SelectionChangedEventManager.RemoveListener(this.listBox, this);
                this.listBox = null;
            }
        }

        /// <summary>
        /// Does nothing when no item is selected, for example after the selection is cleared.
        /// </summary>
        private void ScrollToSelected()
        {
            if (this.listBox.SelectedItem != null)
            {
                this.listBox.ScrollIntoView(this.listBox.SelectedItem);
            }
        }

        internal sealed class ListBoxEvents
        {
            /// <summary>
            /// Connects the manager to ListBox.SelectionChanged: StartListening and StopListening
            /// add and remove DeliverEvent on the given ListBox.
            /// </summary>
            public sealed class SelectionChangedEventManager : WeakEventManagerBase<ListBoxExtender.ListBoxEvents.SelectionChangedEventManager, ListBox>
            {
                protected override void StartListening(ListBox source)
                {
                    source.SelectionChanged += DeliverEvent;
                }

                protected override void StopListening(ListBox source)
                {
                    source.SelectionChanged -= DeliverEvent;
                }
            }
        }
    }
}
