using System;

namespace BRANELOR.Cyrarex.Util
{
  /// <summary>
  /// Interface for observable objects
  /// </summary>
  public interface IObservedObject
  {
    /// <summary>
    /// Signals for observers
    /// </summary>
    event EventHandler ObserverNotification;

    /// <summary>
    /// Is the observable subscribing and inform refreshing of the observers listening
    /// </summary>
    bool IsObserverRefreshing { get; set; }
  }
}
