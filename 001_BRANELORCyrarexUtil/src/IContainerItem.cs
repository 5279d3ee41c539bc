using System.Windows;

namespace BRANELOR.Cyrarex.Util
{
  /// <summary>
  /// Container item has a list of sub items
  /// </summary>
  public interface IContainerItem
  {
    /// <summary>
    /// List of sub items this container has
    /// </summary>
    System.Collections.IEnumerable SubItems { get; }

    /// <summary>
    /// If true, this container is expanded and otherwise
    /// </summary>
    bool IsExpanded { get; }
  }
}
