using System;
using System.Windows;

namespace BRANELOR.Cyrarex.Util
{
  /// <summary>
  /// Object that wants to know if dragging and dropping occurs to an object
  /// </summary>
  public interface IDropTargetAdvisor
  {
    /// <summary>
    /// The target element being dropped upon
    /// </summary>
    FrameworkElement TargetElement { get; set; }

    /// <summary>
    /// Respect the offset point in the drag and drop host window. If false, all other coordinates from a container 
    /// in the host window are used to determine where the item was dropped. 
    /// </summary>
    bool RespectOffsetPoint { get; }

    /// <summary>
    /// Determines if the data being dragged over the target resource is a valid DragDropEffect object
    /// </summary>
    /// <param name="dataObject">The drag and drop data</param>
    /// <param name="activeEffect">The active effect between source and target</param>
    /// <returns>True if the drop operation can continue; false otherwise</returns>
    bool IsValidDataObject(IDataObject dataObject, DragDropEffects activeEffect);

    /// <summary>
    /// What to do when data being drop onto target
    /// </summary>
    /// <param name="dataObject">The data in the drop</param>
    /// <param name="dropPoint">The drop point relative to the window host</param>
    /// <returns>True on success drop operation occurred, false if the drop is invalid</returns>
    bool OnDropCompleted(IDataObject dataObject, Point dropPoint);

    /// <summary>
    /// Given the data object being dragged, get the visual feedback the target wants to draw when new location for a
    /// drop is determined. This is useful when elements being dropped need to offset or change based on new selection
    /// </summary>
    /// <param name="dataObject">The data object being dragged</param>
    /// <returns></returns>
    FrameworkElement GetVisualFeedback(IDataObject dataObject);

    /// <summary>
    /// Top most container of the drop target - could be entire table or list
    /// </summary>
    /// <returns></returns>
    FrameworkElement GetTopContainer();

    /// <summary>
    /// Get the effect that would occur based on the suggested effect, for example, if the suggested effect (invoked on DragOver method) is Copy
    /// e.g., simple drop, and the Ctrl key was held down
    /// </summary>
    /// <param name="dataObject">The data object being dragged</param>
    /// <param name="suggestedEffect">The suggested effect as calculated by the information in the drag and drop event, e.g., Ctrl key</param>
    /// <returns></returns>
    DragDropEffects GetDragDropEffect(IDataObject dataObject, DragDropEffects suggestedEffect);
  }
}
