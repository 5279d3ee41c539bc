/*
 * Static visual-tree lookups for TreeView code: the TreeViewItem or TreeView that contains an
 * element, an item's parent item, and the header ContentPresenter of an item. Each search walks
 * VisualTreeHelper parents upward, or children downward for the presenter, and returns null when
 * nothing matches.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace BRANELOR.Cyrarex.Util
{
    public static class TreeViewHelper
    {
        #region 静态方法

        /// <summary>
        /// 获取给定的TreeViewItem的父节点
        /// </summary>
        public static TreeViewItem AncestorTreeViewItem(TreeViewItem item)
        {
            // Starts from the item's visual parent so the item itself is not returned; a top-level
            // item gives null because the climb stops at the TreeView.
            if (item != null)
            {
                return ContainingTreeViewItem(VisualTreeHelper.GetParent(item));
            }

            return null;
        }

        /// <summary>
        /// 查找指定控件所在的TreeViewItem
        /// </summary>
        public static TreeViewItem ContainingTreeViewItem(DependencyObject element)
        {
            // Returns element itself when it is a TreeViewItem; stopping at a TreeView keeps items
            // of any outer tree hosting this one from being returned.
            while (element != null)
            {
                if (element is TreeViewItem)
                {
                    return element as TreeViewItem;
                }

                if (element is TreeView)
                {
                    break;
                }

                element = VisualTreeHelper.GetParent(element);
            }

            return null;
        }

        /// <summary>
        /// 查找指定控件所在的TreeView
        /// </summary>
        public static TreeView ContainingTreeView(DependencyObject element)
        {
            // Unlike ContainingTreeViewItem this climbs to the top of the visual tree, and element
            // itself counts.
            while (element != null)
            {
                if (element is TreeView)
                {
                    return element as TreeView;
                }

                element = VisualTreeHelper.GetParent(element);
            }

            return null;
        }

        /// <summary>
        /// 查找指定控件(一般是在指定TreeViewItem中查找)中的TreeViewContentPresenter
        /// </summary>
        public static ContentPresenter HeaderContentPresenter(DependencyObject element)
        {
            // The search starts from the containing item, so any element inside an item's header,
            // or the item itself, can be passed.
            element = ContainingTreeViewItem(element);
            if (element != null)
            {
                return FindVisualChildContentPresenter(element);
            }

            return null;
        }

        /// <summary>
        /// 查找已经加载的指定Visual对象的直系子集中的，名称为TreeViewItemHeaderContentPresenter的ContentPresenter
        /// </summary>
        private static ContentPresenter FindVisualChildContentPresenter(DependencyObject d)
        {
            // A ContentPresenter passed in is returned whatever its name, but a presenter found
            // under a child is kept only if named TreeViewItemHeaderContentPresenter; so the
            // search does not look inside other presenters, and the first matching presenter in
            // child order wins.
            if (d is ContentPresenter)
            {
                return d as ContentPresenter;
            }

            int count = VisualTreeHelper.GetChildrenCount(d);

            for (int i = 0; i < count; i++)
            {
                DependencyObject dependencyObject = FindVisualChildContentPresenter(VisualTreeHelper.GetChild(d, i));

                if (dependencyObject is ContentPresenter && (dependencyObject as ContentPresenter).Name == "TreeViewItemHeaderContentPresenter")
                {
                    return dependencyObject as ContentPresenter;
                }
            }

            return null;
        }
        #endregion
    }
}
