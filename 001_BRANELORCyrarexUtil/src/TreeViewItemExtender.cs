/*
 * Keeps two attached flags on a TreeViewItem current: IsLastOne, true when the item's container is
 * the last one in its parent's Items, and IsRoot, true when no TreeViewItem lies above it. Setting
 * UseExtender to true creates one extender per item, stored in ItemExtender. The extender listens
 * for the item's Loaded event and, after loading, for ItemsChanged on the parent's
 * ItemContainerGenerator, recomputing both flags each time. Setting UseExtender back to false
 * removes both listeners and the stored extender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BRANELOR.Cyrarex.Util.CommandSystem;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// TreeViewItem的扩展类
    /// </summary>
    public class TreeViewItemExtender : IWeakEventListener
    {
        #region 字段

        /// <summary>
        /// UseExtender属性
        /// </summary>
        public static DependencyProperty UseExtenderProperty =
            DependencyProperty.RegisterAttached("UseExtender", typeof(bool), typeof(TreeViewItemExtender), 
                                                new PropertyMetadata(false, UseExtenderPropertyChanged));

        /// <summary>
        /// TreeViewItemExtender属性
        /// </summary>
        public static DependencyProperty ItemExtenderProperty = 
            DependencyProperty.RegisterAttached("ItemExtender", typeof(TreeViewItemExtender), typeof(TreeViewItemExtender));

        /// <summary>
        /// IsLastOne属性
        /// </summary>
        public static readonly DependencyProperty IsLastOneProperty =
            DependencyProperty.RegisterAttached("IsLastOne", typeof(bool), typeof(TreeViewItemExtender), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// IsRoot属性
        /// </summary>
        public static readonly DependencyProperty IsRootProperty =
            DependencyProperty.RegisterAttached("IsRoot", typeof(bool), typeof(TreeViewItemExtender), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// 需要监听改变的对象
        /// </summary>
        private TreeViewItem _item;
        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数，新建监听
        /// </summary>
        public TreeViewItemExtender(TreeViewItem item)
        {
            _item = item;

            // Only Loaded is watched at first; the parent's generator is subscribed later in
            // OnTreeViewItemLoaded.
            WeakEventManagerBase<EventManagers.LoadedManager, TreeViewItem>.AddListener(_item, this);
        }
        #endregion

        #region 静态方法

        /// <summary>
        /// UseExtender的Getter
        /// </summary>
        public static bool GetUseExtender(DependencyObject sender)
        {
            return (bool)sender.GetValue(UseExtenderProperty);
        }

        /// <summary>
        /// UseExtender的Setter
        /// </summary>
        public static void SetUseExtender(DependencyObject sender, bool useExtender)
        {
            sender.SetValue(UseExtenderProperty, useExtender);
        }

        /// <summary>
        /// 改变UserExtender属性的回调函数
        /// </summary>
        private static void UseExtenderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not a TreeViewItem are ignored.
            TreeViewItem item = d as TreeViewItem;
            if (item != null)
            {
                if ((bool)e.NewValue)
                {
                    // A stored extender is kept rather than replaced, so one item never holds two.
                    if (item.ReadLocalValue(ItemExtenderProperty) == DependencyProperty.UnsetValue)
                    {
                        TreeViewItemExtender treeViewItemEx = new TreeViewItemExtender(item);
                        item.SetValue(ItemExtenderProperty, treeViewItemEx);
                    }
                }
                else
                {
                    // Turning the flag off ends the stored extender's listeners before removing
                    // it.
                    if (item.ReadLocalValue(ItemExtenderProperty) != DependencyProperty.UnsetValue)
                    {
                        TreeViewItemExtender treeViewItemEx = (TreeViewItemExtender)item.ReadLocalValue(ItemExtenderProperty);
                        treeViewItemEx.EndExtend();
                        item.SetValue(ItemExtenderProperty, DependencyProperty.UnsetValue);
                    }
                }
            }
        }

        /// <summary>
        /// IsLastOne的Getter
        /// </summary>
        public static bool GetIsLastOne(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsLastOneProperty);
        }

        /// <summary>
        /// IsLastOne的Setter
        /// </summary>
        public static void SetIsLastOne(DependencyObject obj, bool value)
        {
            obj.SetValue(IsLastOneProperty, value);
        }

        /// <summary>
        /// IsRoot的Getter
        /// </summary>
        public static bool GetIsRoot(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsRootProperty);
        }

        /// <summary>
        /// IsRoot的Setter
        /// </summary>
        public static void SetIsRoot(DependencyObject obj, bool value)
        {
            obj.SetValue(IsRootProperty, value);
        }
        #endregion

        #region 事件监听

        /// <summary>
        /// WeakEventManager标准方法
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Dispatches by the manager type that delivered the event; unknown types are reported
            // as not handled.
            if (managerType == typeof(EventManagers.LoadedManager))
            {
                OnTreeViewItemLoaded(sender, e as RoutedEventArgs);
                return true;
            }
            else if (managerType == typeof(EventManagers.ItemsChangedManager))
            {
                OnTreeViewItemContainerGeneratorItemChanged(sender, e as ItemsChangedEventArgs);
                return true;
            }
            return false;
        }

        /// <summary>
        /// TreeViewItem 中 Loaded 监听回调函数
        /// </summary>
        private void OnTreeViewItemLoaded(object d, RoutedEventArgs e)
        {
            // Example: in a parent with 3 items, the container at index 2 gets IsLastOne true
            // because 2 equals 3 - 1, while indexes 0 and 1 get false.
            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(_item);
            if (itemsControl != null)
            {
                // Subscribing to the parent's generator lets later insertions and removals
                // recompute the flags; appending a fourth item, for instance, turns the old last
                // item's IsLastOne false.
                WeakEventManagerBase<EventManagers.ItemsChangedManager, ItemContainerGenerator>.AddListener(itemsControl.ItemContainerGenerator, this);

                _item.SetValue(IsLastOneProperty, (itemsControl.ItemContainerGenerator.IndexFromContainer(_item) == itemsControl.Items.Count - 1));
                _item.SetValue(IsRootProperty, (TreeViewHelper.AncestorTreeViewItem(_item) == null));
            }
        }

        /// <summary>
        /// TreeViewItem 绑定的数据 改变的回调函数
        /// </summary>
        private void OnTreeViewItemContainerGeneratorItemChanged(object d, ItemsChangedEventArgs e)
        {
            // Runs for every change the parent's generator reports, so each sibling with an
            // extender recomputes its own flags from the new item count.
            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(_item);
            if (itemsControl != null)
            {
                _item.SetValue(IsLastOneProperty, (itemsControl.ItemContainerGenerator.IndexFromContainer(_item) == itemsControl.Items.Count - 1));
                _item.SetValue(IsRootProperty, (TreeViewHelper.AncestorTreeViewItem(_item) == null));
            }
        }
        #endregion

        #region 业务逻辑

        /// <summary>
        /// 销毁对象，移除因为本对象而添加的监听
        /// </summary>
        private void EndExtend()
        {
            // Removes the Loaded listener and, when the parent ItemsControl can still be found,
            // the ItemsChanged listener; _item is then nulled so a second call does nothing.
            if (_item != null)
            {
                WeakEventManagerBase<EventManagers.LoadedManager, TreeViewItem>.RemoveListener(_item, this);
                ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(_item);

                if (itemsControl != null && itemsControl.ItemContainerGenerator != null)
                {
                    WeakEventManagerBase<EventManagers.ItemsChangedManager, ItemContainerGenerator>.RemoveListener(itemsControl.ItemContainerGenerator, this);
                }

                _item = null;
            }
        }
        #endregion

        #region 弱事件管理器

        /// <summary>
        /// TreeViewItem相关事件的弱事件管理器
        /// </summary>
        internal sealed class EventManagers
        {
            /// <summary>
            /// LoadedManager hooks the item's Loaded event and ItemsChangedManager the generator's
            /// ItemsChanged event, each passing it on to DeliverEvent while listening.
            /// </summary>
            public sealed class LoadedManager : WeakEventManagerBase<LoadedManager, TreeViewItem>
            {
                protected override void StartListening(TreeViewItem source)
                {
                    source.Loaded += DeliverEvent;
                }

                protected override void StopListening(TreeViewItem source)
                {
                    source.Loaded -= DeliverEvent;
                }
            }

            public sealed class ItemsChangedManager : WeakEventManagerBase<ItemsChangedManager, ItemContainerGenerator>
            {
                protected override void StartListening(ItemContainerGenerator source)
                {
                    source.ItemsChanged += DeliverEvent;
                }

                protected override void StopListening(ItemContainerGenerator source)
                {
                    source.ItemsChanged -= DeliverEvent;
                }
            }
        }
        #endregion
    }
}
