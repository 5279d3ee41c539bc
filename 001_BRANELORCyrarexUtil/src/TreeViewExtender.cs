/*
 * Adds multi-selection to a WPF TreeView. A list attached through SelectedItems holds the chosen
 * data items, and the attached IsSelected flag marks their TreeViewItem containers. Assigning a
 * list creates one extender per TreeView and stores it in the private Owner property. The extender
 * then receives selection changes, left and right mouse presses and PreviewKeyDown through the
 * nested managers, and scroll changes through a routed handler. Plain selection replaces the set,
 * Ctrl toggles one item, and Shift takes the run of items between a remembered anchor and the new
 * item; edits made here raise _bAvoidCollectionChanged so the list's own change handler does not
 * apply them twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BRANELOR.Cyrarex.Util.CommandSystem;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// TreeView的扩展类
    /// </summary>
    public class TreeViewExtender : IWeakEventListener
    {
        #region 构造函数
        /// <summary>
        /// Subscribes to the four TreeView events through the nested managers and adds the scroll
        /// handler with handledEventsToo set to true, so scroll changes already marked handled by
        /// inner elements still reach it.
        /// </summary>
        public TreeViewExtender(TreeView tv)
        {
            _bAvoidCollectionChanged = false;
            _tv = tv;

            WeakEventManagerBase<EventManagers.SelectedItemChangedManager, TreeView>.AddListener(_tv, this);
            WeakEventManagerBase<EventManagers.MouseLeftButtonDownManager, TreeView>.AddListener(_tv, this);
            WeakEventManagerBase<EventManagers.MouseRightButtonDownManager, TreeView>.AddListener(_tv, this);
            WeakEventManagerBase<EventManagers.PreviewKeyDownManager, TreeView>.AddListener(_tv, this);

            _tv.AddHandler(ScrollViewer.ScrollChangedEvent, ScrollChangedEvent(), true);
        }
        #endregion 构造函数

        #region 私有字段

        /// <summary>
        /// TreeView控件
        /// </summary>
        private TreeView _tv;

        /// <summary>
        /// 开关标志
        /// </summary>
        private bool _bAvoidCollectionChanged;

        /// <summary>
        /// SelectedItems属性
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItems", typeof(IList), typeof(TreeViewExtender), new FrameworkPropertyMetadata(SelectedItemsChanged));

        /// <summary>
        /// Owner属性
        /// </summary>
        private static DependencyProperty OwnerProperty =
            DependencyProperty.RegisterAttached("Owner", typeof(TreeViewExtender), typeof(TreeViewExtender));

        /// <summary>
        /// Anchor item for Shift range selection, stored on the TreeView itself; plain selections
        /// and Ctrl toggles set it, ProcessRange reads it, and EndExtend clears it.
        /// </summary>
        private static readonly DependencyProperty StartingSelectedItemProperty =
            DependencyProperty.RegisterAttached("StartingSelectedItem", typeof(object), typeof(TreeViewExtender));

        /// <summary>
        /// IsSelected属性
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(TreeViewExtender), new FrameworkPropertyMetadata(false));

        #endregion 私有字段

        /// <summary>
        /// Builds the scroll handler. When IsVirtualizingProperty is true on the TreeView, each
        /// scroll re-marks every selected item whose container currently exists, because a
        /// container created while scrolling starts with IsSelected at its default of false;
        /// without virtualization the handler does nothing.
        /// </summary>
        private ScrollChangedEventHandler ScrollChangedEvent()
        {
            return (object d, ScrollChangedEventArgs e) =>
            {
                if ((bool)_tv.GetValue(VirtualizingStackPanel.IsVirtualizingProperty))
                {
                    IList selectedItems = GetSelectedItems(_tv);

                    if (selectedItems == null) { return; }

                    foreach (object item in selectedItems)
                    {
                        TreeViewItem tvi = GetTreeViewItem(_tv, item);

                        if (tvi != null)
                        {
                            SetIsSelected(tvi, true);
                        }
                    }
                }
            };
        }

        #region 静态方法

        /// <summary>
        /// SelectedItems的Getter
        /// </summary>
        public static IList GetSelectedItems(DependencyObject obj)
        {
            return (IList)obj.GetValue(SelectedItemsProperty);
        }

        /// <summary>
        /// SelectedItems的Setter
        /// </summary>
        public static void SetSelectedItems(DependencyObject obj, IList value)
        {
            obj.SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// SelectedItems属性被改变后调用的回调函数
        /// </summary>
        private static void SelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not a TreeView are ignored.
            TreeView tv = d as TreeView;
            if (tv != null)
            {
                // A list value attaches the extender: the first list creates it and stores it in
                // Owner, later lists reuse it, and the CollectionChanged handler moves from the
                // old list to the new one.
                if (e.NewValue is IList)
                {
                    // ReadLocalValue gives UnsetValue when no extender is stored, and the as cast
                    // turns that into null.
                    TreeViewExtender treeViewEx = tv.ReadLocalValue(OwnerProperty) as TreeViewExtender;

                    if (treeViewEx == null)
                    {
                        treeViewEx = new TreeViewExtender(tv);
                        tv.SetValue(OwnerProperty, treeViewEx);
                    }

                    //TreeView绑定的数据必须实现INotifyCollectionChanged接口,
                    //以便监听CollectionChanged事件
                    if (e.NewValue is INotifyCollectionChanged)
                    {
                        (e.NewValue as INotifyCollectionChanged).CollectionChanged += treeViewEx.OnSelectedItemsCollectionChanged;
                    }
                    //移除旧值的CollectionChanged监听函数
                    if (e.OldValue is INotifyCollectionChanged)
                    {
                        (e.OldValue as INotifyCollectionChanged).CollectionChanged -= treeViewEx.OnSelectedItemsCollectionChanged;
                    }
                }
                else
                {
                    // Any value that is not a list, null included, detaches: the old list stops
                    // notifying this extender and EndExtend drops its listeners and resets the
                    // attached values.
                    if (tv.ReadLocalValue(OwnerProperty) != DependencyProperty.UnsetValue)
                    {
                        TreeViewExtender treeViewEx = (TreeViewExtender)tv.ReadLocalValue(OwnerProperty);
                        if (e.OldValue is INotifyCollectionChanged)
                        {
                            (e.OldValue as INotifyCollectionChanged).CollectionChanged -= treeViewEx.OnSelectedItemsCollectionChanged;
                        }
                        treeViewEx.EndExtend();
                        tv.SetValue(OwnerProperty, DependencyProperty.UnsetValue);
                    }
                }
            }
        }

        private static object GetStartingSelectedItem(DependencyObject d)
        {
            return d.GetValue(StartingSelectedItemProperty);
        }

        private static void SetStartingSelectedItem(DependencyObject d, object e)
        {
            d.SetValue(StartingSelectedItemProperty, e);
        }

        /// <summary>
        /// IsSelected is this extender's own mark for multi-selection, separate from
        /// TreeViewItem.IsSelected, which the TreeView keeps for its single SelectedItem; within
        /// this class it is written only through the private SetIsSelected.
        /// </summary>
        public static bool GetIsSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSelectedProperty);
        }

        private static void SetIsSelected(DependencyObject d, bool e)
        {
            d.SetValue(IsSelectedProperty, e);
        }
        #endregion 静态方法

        #region 事件监听
        /// <summary>
        /// SelectedItems属性绑定的值的CollectionChanged事件回调函数
        /// </summary>
        private void OnSelectedItemsCollectionChanged(object d, NotifyCollectionChangedEventArgs e)
        {
            // Changes this extender makes to the list itself are skipped, because it has already
            // set the container marks before editing the list.
            if (_bAvoidCollectionChanged) { return; }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A Reset names no items, so every realized container is unmarked and the items
                // still in the list are marked again.
                ClearIsSelected(_tv);
                foreach (object item in (IList)d)
                {
                    TreeViewItem tvi = GetTreeViewItem(_tv, item);

                    if (tvi != null)
                    {
                        SetIsSelected(tvi, true);
                    }
                }
            }

            // Removed items are unmarked before added ones are marked, so a Replace or Move that
            // removes and re-adds the same item leaves it marked.
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    // GetTreeViewItem returns null for items without a generated container; those
                    // are left unmarked here and, with virtualization on, are marked by the scroll
                    // handler once their containers appear.
                    TreeViewItem tvi = GetTreeViewItem(_tv, item);

                    if (tvi != null)
                    {
                        SetIsSelected(tvi, false);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    TreeViewItem tvi = GetTreeViewItem(_tv, item);

                    if (tvi != null)
                    {
                        SetIsSelected(tvi, true);
                    }
                }
            }
        }

        /// <summary>
        /// TreeView控件的SelectedItemChanged事件回调函数
        /// </summary>
        private void OnTreeViewSelectedItemChanged(object d, RoutedPropertyChangedEventArgs<object> e)
        {
            // Routes the TreeView's single-selection change by the modifier keys held at that
            // moment: Ctrl toggles the new item, Shift selects a range from the anchor, and
            // otherwise the selection becomes just the new item. Ctrl is tested first, so
            // Ctrl+Shift acts as Ctrl.
            object newItem = e.NewValue;

            TreeViewItem tviNew = GetTreeViewItem(_tv, newItem);

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ProcessTreeViewItem(tviNew, newItem);
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                ProcessRange(tviNew, newItem);
                return;
            }

            object oldItem = e.OldValue;

            TreeViewItem tviOld = GetTreeViewItem(_tv, oldItem);

            ProcessNewSelectedTreeViewItem(tviNew, newItem, tviOld, oldItem);
        }

        /// <summary>
        /// TreeView控件的MouseLeftButtonDown事件回调函数
        /// </summary>
        private void OnTreeViewMouseLeftButtonDown(object d, MouseButtonEventArgs e)
        {
            // Presses that start inside a ScrollBar are ignored, so dragging the scroll bar does
            // not change the selection.
            if (IsScrollBarContainer(e.OriginalSource as DependencyObject)) { return; }

            // The clicked item is found from the press position by item bounds, not from the
            // element under the mouse.
            TreeViewItem clickedItem = GetClickedTreeViewItem(_tv, e.GetPosition(_tv));

            if (clickedItem == null) { return; }

            //如果鼠标点击的TreeViewItem不是当前已经选中的Item
            if (!clickedItem.IsSelected)
            {
                // An item that is not yet the TreeView's SelectedItem is only made so here; the
                // resulting SelectedItemChanged runs OnTreeViewSelectedItemChanged, which reads
                // Ctrl and Shift itself.
                clickedItem.IsSelected = true;
                FocusHelper.TryFocus(clickedItem);

                return;
            }

            // From here the press is on the item that is already the TreeView's SelectedItem,
            // where no SelectedItemChanged is raised, so the modifier keys are handled directly.
            IList selectedItems = GetSelectedItems(_tv);

            if (selectedItems == null) { return; }

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Ctrl on the current item toggles only its own mark and list entry; notifications
                // are muted so OnSelectedItemsCollectionChanged does not apply the edit a second
                // time.
                _bAvoidCollectionChanged = true;

                //控制键DOWN
                if (GetIsSelected(clickedItem))
                {
                    SetIsSelected(clickedItem, false);
                    // GetItemHelper maps the container back to its data item through the owning
                    // ItemsControl's generator.
                    selectedItems.Remove(GetItemHelper(clickedItem));
                }
                else
                {
                    SetIsSelected(clickedItem, true);
                    selectedItems.Add(GetItemHelper(clickedItem));
                }
                _bAvoidCollectionChanged = false;
                return;
            }

            // A press without modifiers collapses the selection to this one item and makes it the
            // anchor; Shift on the current item leaves the selection unchanged.
            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
            {
                ClearSelectedItems();

                object item = GetItemHelper(clickedItem);
                _bAvoidCollectionChanged = true;
                SetIsSelected(clickedItem, true);
                selectedItems.Add(item);
                SetStartingSelectedItem(_tv, item);
                _bAvoidCollectionChanged = false;

                FocusHelper.TryFocus(clickedItem);
            }
        }

        /// <summary>
        /// TreeView控件的MouseRightButtonDown事件回调函数
        /// </summary>
        private void OnTreeViewMouseRightButtonDown(object d, MouseButtonEventArgs e)
        {
            // Right-clicking an item already in the multi-selection keeps the whole selection as
            // it is; an unmarked item is made the TreeView's SelectedItem, which then runs the
            // usual selection path.
            if (IsScrollBarContainer(e.OriginalSource as DependencyObject)) { return; }

            TreeViewItem clickedItem = GetClickedTreeViewItem(_tv, e.GetPosition(_tv));

            if (clickedItem == null || GetIsSelected(clickedItem)) { return; }

            if (!clickedItem.IsSelected)
            {
                clickedItem.IsSelected = true;
                FocusHelper.TryFocus(clickedItem);
            }
        }

        /// <summary>
        /// TreeView控件的PreviewKeyDown事件回调函数
        /// </summary>
        public void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the numeric keypad Multiply key is marked handled in the preview phase, so the
            // TreeView's own handling of that key never runs; all other keys pass through.
            switch (e.Key)
            {
                case Key.Multiply:
                e.Handled = true;
                break;
            }
        }

        /// <summary>
        /// WeakEventManager标准方法
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Dispatches each delivered event by the manager type that sent it; an unknown manager
            // type is reported as not handled.
            if (managerType == typeof(EventManagers.SelectedItemChangedManager))
            {
                OnTreeViewSelectedItemChanged(sender, e as RoutedPropertyChangedEventArgs<object>);
                return true;
            }
            if (managerType == typeof(EventManagers.MouseLeftButtonDownManager))
            {
                OnTreeViewMouseLeftButtonDown(sender, e as MouseButtonEventArgs);
                return true;
            }
            if (managerType == typeof(EventManagers.MouseRightButtonDownManager))
            {
                OnTreeViewMouseRightButtonDown(sender, e as MouseButtonEventArgs);
                return true;
            }
            if (managerType == typeof(EventManagers.PreviewKeyDownManager))
            {
                OnPreviewKeyDown(sender, e as KeyEventArgs);
                return true;
            }
            return false;
        }

        #endregion 事件监听

        #region 业务逻辑

        /// <summary>
        /// 销毁对象，移除因为本对象而添加的监听
        /// </summary>
        private void EndExtend()
        {
            // Guarded by _tv, which is set to null at the end, so a second call does nothing.
            if (_tv != null)
            {
                WeakEventManagerBase<EventManagers.SelectedItemChangedManager, TreeView>.RemoveListener(_tv, this);
                WeakEventManagerBase<EventManagers.MouseLeftButtonDownManager, TreeView>.RemoveListener(_tv, this);
                WeakEventManagerBase<EventManagers.MouseRightButtonDownManager, TreeView>.RemoveListener(_tv, this);
                WeakEventManagerBase<EventManagers.PreviewKeyDownManager, TreeView>.RemoveListener(_tv, this);

                // SetCurrentValue leaves a binding on SelectedItems in place, so a later list from
                // its source creates a new extender. The local Owner value is already cleared, so
                // the extender is not torn down twice.
                _tv.RemoveHandler(ScrollViewer.ScrollChangedEvent, ScrollChangedEvent());
                _tv.SetValue(OwnerProperty, DependencyProperty.UnsetValue);
                _tv.SetCurrentValue(SelectedItemsProperty, null);
                _tv.SetValue(StartingSelectedItemProperty, DependencyProperty.UnsetValue);

                _bAvoidCollectionChanged = false;
                _tv = null;
            }
        }

        /// <summary>
        /// 判断d是否是ScrollBar里的元素
        /// </summary>
        private bool IsScrollBarContainer(DependencyObject d)
        {
            // Climbs visual parents from d, returning true at a ScrollBar and false at the
            // TreeView or when the parent chain runs out; a ScrollBar inside an item's template
            // also counts.
            if (d == null)
            {
                return false;
            }
            else
            {
                if (d is ScrollBar) { return true; }
                if (d is TreeView) { return false; }

                return IsScrollBarContainer(VisualTreeHelper.GetParent(d));
            }
        }

        /// <summary>
        /// 获取在鼠标点击点的TreeViewItem
        /// </summary>
        private TreeViewItem GetClickedTreeViewItem(ItemsControl item, Point point)
        {
            // Hit-tests by geometry alone: the point, given in TreeView coordinates, is translated
            // into item's coordinates and only the vertical span is checked, so the horizontal
            // position is ignored and the edges at exactly 0 and the height are excluded.
            if (item != null)
            {
                Point p2 = _tv.TranslatePoint(point, item);

                if (p2.Y <= 0) { return null; }
                if (p2.Y >= item.DesiredSize.Height) { return null; }

                // Children are tried first, depth first, because a TreeViewItem's DesiredSize
                // includes its expanded children; the deepest item containing the point wins.
                // Example: a parent 60 high holding two 20-high children; a click at parent Y 30
                // is at Y 10 in the second child, inside 0..20, so that child is returned rather
                // than the parent.
                foreach (object subItem in item.Items)
                {
                    // Unrealized children give a null container and the recursive call returns
                    // null for them.
                    TreeViewItem subTreeViewItem = GetClickedTreeViewItem(item.ItemContainerGenerator.ContainerFromItem(subItem) as ItemsControl, point);

                    if (subTreeViewItem != null)
                    {
                        return subTreeViewItem;
                    }
                }

                // When no child contains the point, item itself is the answer; for the TreeView
                // the as cast yields null.
                return item as TreeViewItem;
            }

            return null;
        }

        /// <summary>
        /// 获取 TViewItem 绑定的数据
        /// </summary>
        private object GetItemHelper(TreeViewItem item)
        {
            // Null is returned when no owning ItemsControl is found.
            ItemsControl itemsControl = GetOwningItemsControl(item);
            if (itemsControl != null)
            {
                return itemsControl.ItemContainerGenerator.ItemFromContainer(item);
            }
            return null;
        }

        /// <summary>
        /// 获取绑定在item上的数据对应的 TreeViewItem 
        /// </summary>
        private TreeViewItem GetTreeViewItem(ItemsControl item, object oItem)
        {
            // Looks first among item's direct containers, then recursively under each realized
            // child in order, so one lookup can walk the whole realized tree. A null item, an
            // empty control or an item whose container has not been generated gives null.
            if (item != null && item.HasItems && oItem != null)
            {
                TreeViewItem treeViewItem = item.ItemContainerGenerator.ContainerFromItem(oItem) as TreeViewItem;

                if (treeViewItem != null)
                {
                    return treeViewItem;
                }
                else
                {
                    //遍历的方式查找 用 ItemsControl.ItemContainerGenerator.ContainerFromItem(); 无法查找，返回null
                    foreach (object subItem in item.Items)
                    {
                        TreeViewItem subTreeViewItem = GetTreeViewItem(item.ItemContainerGenerator.ContainerFromItem(subItem) as ItemsControl, oItem);

                        if (subTreeViewItem != null)
                        {
                            return subTreeViewItem;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unmarks every realized container below item.
        /// </summary>
        private void ClearIsSelected(ItemsControl item)
        {
            foreach (object subItem in item.Items)
            {
                TreeViewItem tvi = item.ItemContainerGenerator.ContainerFromItem(subItem) as TreeViewItem;

                if (tvi != null)
                {
                    SetIsSelected(tvi, false);
                    ClearIsSelected(tvi);
                }
            }
        }

        /// <summary>
        /// 获取最近的祖先节点
        /// </summary>
        private ItemsControl GetOwningItemsControl(TreeViewItem item)
        {
            // Climbs visual parents and returns the first ItemsControl above item, whose
            // ItemContainerGenerator GetItemHelper then asks for the data item.
            DependencyObject dependencyObject = item;
            while (!(dependencyObject is TreeView))
            {
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                if (dependencyObject is ItemsControl)
                {
                    return dependencyObject as ItemsControl;
                }
            }
            return null;
        }

        /// <summary>
        /// 清除所有被选中的 TreeViewItem
        /// </summary>
        private void ClearSelectedItems()
        {
            // Containers are unmarked before Clear because once the list is emptied the items to
            // unmark are no longer known; the Clear itself is muted so
            // OnSelectedItemsCollectionChanged does not act on it.
            IList selectedItems = GetSelectedItems(_tv);
            
            if (selectedItems == null) { return; }

            foreach (var item in selectedItems)
            {
                TreeViewItem tvi = GetTreeViewItem(_tv, item);

                if (tvi != null)
                {
                    SetIsSelected(tvi, false);
                }
            }

            _bAvoidCollectionChanged = true;
            selectedItems.Clear();
            _bAvoidCollectionChanged = false;
        }

        /// <summary>
        /// 获取任意两个节点之间的节点（含端点节点）
        /// </summary>
        private List<object> FindItemsInRange(object item1, object item2)
        {
            // Returns both endpoints and every item between them in display order. Equal endpoints
            // give a one-item list; if only one endpoint is reached, the list runs from it to the
            // end of the walk, and if neither is reached it is empty.
            var itemsInRange = new List<object>();

            if (item1 == item2)
            {
                itemsInRange.Add(item1);
            }
            else
            {
                FindItemsInRange(_tv.Items, item1, item2, itemsInRange);
            }

            return itemsInRange;
        }

        /// <summary>
        /// 查找 itemsInRange
        /// </summary>
        private bool FindItemsInRange(IEnumerable items, object item1, object item2, IList itemsInRange)
        {
            // Walks items through their default collection view, so sorting and filtering on that
            // view decide the order, and descends only into IContainerItem entries whose
            // IsExpanded is true. Example: top level A, B (expanded, holding B1 and B2), C, range
            // from B2 to A: A starts the list, B joins, the walk enters B, B1 joins, B2 joins and
            // ends it, giving A, B, B1, B2.
            var collectionView = CollectionViewSource.GetDefaultView(items);
            var enumerator = collectionView.GetEnumerator();

            // 用遍历方式找到会查找范围内的元素，最终返回满足条件的 itemsInRange
            while (enumerator.MoveNext())
            {
                // Collecting starts at whichever endpoint is met first and then takes every later
                // item.
                if (itemsInRange.Count > 0 || enumerator.Current == item1 || enumerator.Current == item2)
                {
                    itemsInRange.Add(enumerator.Current);
                }

                // The count must exceed one so the first endpoint, just added, does not end the
                // walk at once; a true result stops every enclosing level as well.
                if (itemsInRange.Count > 1)
                {
                    if (enumerator.Current == item1 || enumerator.Current == item2)
                    {
                        return true;
                    }
                }

                var containerItem = enumerator.Current as IContainerItem;
                if (containerItem != null)
                {
                    if (containerItem.IsExpanded && FindItemsInRange(containerItem.SubItems, item1, item2, itemsInRange))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Plain selection path: clears the command values placed on the previously selected
        /// container, replaces the multi-selection with the new item, makes it the anchor, and
        /// copies the TreeView's CreateCommandBinding values onto the new container.
        /// </summary>
        private void ProcessNewSelectedTreeViewItem(TreeViewItem NewTreeViewItem, object NewItem, TreeViewItem OldTreeViewItem, object OldItem)
        {
            if (OldTreeViewItem != null)
            {
                //清除上一个被选中的TreeViewItem上的命令
                OldTreeViewItem.SetValue(CreateCommandBinding.CommandsProperty, null);
                OldTreeViewItem.SetValue(CreateCommandBinding.CommandProperty, null);
            }

            //获取绑定在TreeView控件的SelectedItems属性上的变量
            //此变量必须实现IList接口
            IList selectedItems = GetSelectedItems(_tv);

            // With no list bound nothing else happens, although the old container's command values
            // are already cleared.
            if (selectedItems == null) { return; }

            //先清除所有已选中的项
            ClearSelectedItems();

            // A null new item, as when the TreeView's selection is cleared, leaves the list empty.
            if (NewTreeViewItem == null || NewItem == null) { return; }

            //设置IsSelected属性
            SetIsSelected(NewTreeViewItem, true);

            //禁用CollectionChanged监听函数
            _bAvoidCollectionChanged = true;
            selectedItems.Add(NewItem);
            _bAvoidCollectionChanged = false;

            //设置范围选择的起始项
            SetStartingSelectedItem(_tv, NewItem);

            if (selectedItems.Count == 1)
            {
                object commands = _tv.GetValue(CreateCommandBinding.CommandsProperty);
                if (commands != null)
                {
                    NewTreeViewItem.SetValue(CreateCommandBinding.CommandsProperty, commands);
                }
                else
                {
                    // When no Commands value exists, the single Command value is copied into the
                    // CommandProperty of the item.
                    NewTreeViewItem.SetValue(CreateCommandBinding.CommandProperty, _tv.GetValue(CreateCommandBinding.CommandProperty));
                }
            }
        }

        /// <summary>
        /// Ctrl path: toggles the new item's mark and its list entry, and makes it the anchor even
        /// when it is being removed.
        /// </summary>
        private void ProcessTreeViewItem(TreeViewItem tvi, object item)
        {
            IList selectedItems = GetSelectedItems(_tv);

            if (selectedItems == null) { return; }
            if (tvi == null || item == null) { return; }
            
            SetStartingSelectedItem(_tv, item);

            _bAvoidCollectionChanged = true;
            if (!GetIsSelected(tvi))
            {
                SetIsSelected(tvi, true);
                selectedItems.Add(item);
            }
            else
            {
                SetIsSelected(tvi, false);
                selectedItems.Remove(item);
            }
            _bAvoidCollectionChanged = false;
        }

        /// <summary>
        /// Shift path: replaces the selection with the range from the anchor to the new item. With
        /// no anchor yet, the new item alone is selected and becomes the anchor; otherwise the
        /// anchor stays where it is, so successive Shift selections all extend from the same start.
        /// </summary>
        private void ProcessRange(TreeViewItem tvi, object item)
        {
            IList selectedItems = GetSelectedItems(_tv);

            if (selectedItems == null) { return; }

            ClearSelectedItems();

            if (tvi == null || item == null) { return; }

            object itemStart = GetStartingSelectedItem(_tv);

            if (itemStart == null)
            {
                SetStartingSelectedItem(_tv, item);

                SetIsSelected(tvi, true);

                _bAvoidCollectionChanged = true;
                selectedItems.Add(item);
                _bAvoidCollectionChanged = false;
            }
            else
            {
                // Notifications stay muted for the whole loop so each Add is not handled again by
                // OnSelectedItemsCollectionChanged.
                _bAvoidCollectionChanged = true;

                var list = FindItemsInRange(itemStart, item);

                foreach (var obj in list)
                {
                    // Items without a realized container are still added to the list, only their
                    // marks are skipped.
                    selectedItems.Add(obj);
                    TreeViewItem treeViewItem = GetTreeViewItem(_tv, obj);
                    if (treeViewItem != null)
                    {
                        SetIsSelected(treeViewItem, true);
                    }
                }

                _bAvoidCollectionChanged = false;
            }
        }

        #endregion 业务逻辑

        #region 弱事件管理器

        /// <summary>
        /// TreeView事件的弱事件管理器
        /// </summary>
        internal sealed class EventManagers
        {
            /// <summary>
            /// Each manager attaches DeliverEvent to one TreeView event when it starts listening to
            /// a source and detaches it when it stops; ReceiveWeakEvent then tells the events apart
            /// by the manager's type.
            /// </summary>
            public sealed class MouseLeftButtonDownManager : WeakEventManagerBase<MouseLeftButtonDownManager, TreeView>
            {
                protected override void StartListening(TreeView source)
                {
                    source.MouseLeftButtonDown += DeliverEvent;
                }

                protected override void StopListening(TreeView source)
                {
                    source.MouseLeftButtonDown -= DeliverEvent;
                }
            }

            public sealed class PreviewKeyDownManager : WeakEventManagerBase<PreviewKeyDownManager, TreeView>
            {
                protected override void StartListening(TreeView source)
                {
                    source.PreviewKeyDown += DeliverEvent;
                }

                protected override void StopListening(TreeView source)
                {
                    source.PreviewKeyDown -= DeliverEvent;
                }
            }

            public sealed class SelectedItemChangedManager : WeakEventManagerBase<SelectedItemChangedManager, TreeView>
            {
                protected override void StartListening(TreeView source)
                {
                    source.SelectedItemChanged += DeliverEvent;
                }

                protected override void StopListening(TreeView source)
                {
                    source.SelectedItemChanged -= DeliverEvent;
                }
            }

            public sealed class MouseRightButtonDownManager : WeakEventManagerBase<MouseRightButtonDownManager, TreeView>
            {
                protected override void StartListening(TreeView source)
                {
                    source.MouseRightButtonDown += DeliverEvent;
                }

                protected override void StopListening(TreeView source)
                {
                    source.MouseRightButtonDown -= DeliverEvent;
                }
            }
        }

        #endregion 弱事件管理器
    }
}
