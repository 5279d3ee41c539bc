using System;
using System.Windows;

namespace BRANELOR.Cyrarex.Util
{
  /// <summary>
  /// Object that wants to know if dragging and dropping occurs to an object
  /// </summary>
  public interface IDragSourceAdvisor
  {
    /// <summary>
    /// Element that serves as the drag source
    /// </summary>
    FrameworkElement SourceElement { get; set; }

    /// <summary>
    /// The effects the source element supports
    /// </summary>
    DragDropEffects SupportedEffects { get; }

    /// <summary>
    /// Get the data the drag sources wants to make available to the drop target
    /// </summary>
    /// <param name="draggedElement">The data element queried for drag</param>
    /// <returns></returns>
    DataObject GetDataObject(FrameworkElement draggedElement);

    /// <summary>
    /// When drag-and-drop operation has completed, this is invoked to inform helper that data object was transferred
    /// </summary>
    /// <param name="draggedElement">The data element queried for drag</param>
    /// <param name="data">Data being dragged</param>
    /// <param name="finalEffects">The final effects between source and target with regards to dragging/dropping the data object</param>
    /// <param name="isDropSuccessful">Is the drop a success. If false, then the operation was aborted. This should
    ///   only happen by ESC key being pressed, or if target determines that the transfer is invalid and cannot occur</param>
    void FinishDrag(FrameworkElement draggedElement, DataObject data, DragDropEffects finalEffects, bool isDropSuccessful = true);

    /// <summary>
    /// Is the data element draggable - this helps the drop source narrow the search to a more specific
    /// element to use as the drag source. For example, in a grid view, the drag-and-drop helper may want
    /// the dragged element to be the row and not any column.
    /// </summary>
    /// <param name="draggedElement">Check dependency tree to see if the dragged element should be a specific derivative/type</param>
    /// <returns></returns>
    bool IsDraggable(FrameworkElement draggedElement);

    /// <summary>
    /// Drag source is asked to return the FrameworkElement that should be visually dragged
    /// </summary>
    /// <param name="dragEventSource">The initial source of the mouse event which may not be draggable</param>
    /// <param name="dragEventOriginalSource">Original source of the drag mouse event which may not be draggable</param>
    /// <returns></returns>
    FrameworkElement GetDraggedElement(FrameworkElement dragEventSource, FrameworkElement dragEventOriginalSource);

    /// <summary>
    /// Top most container of all elements that can be elements dragged - could be entire table or list
    /// </summary>
    /// <returns></returns>
    FrameworkElement GetTopContainer();
  }
}
