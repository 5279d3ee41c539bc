namespace BRANELOR.Cyrarex.Util
{
  /// <summary>
  /// Directories recursion feedback to the caller
  /// </summary>
  public enum DirectoryRecursorDirective
  {
    /// <summary>
    /// Continue recursion
    /// </summary>
    Continue,
    /// <summary>
    /// Skip this directory, and stop current recursion
    /// </summary>
    SkipThis,
    /// <summary>
    /// Skip the rest of the recursion and remaining directories
    /// </summary>
    SkipRestOfDirectory,
    /// <summary>
    /// Stop Recursion - successful
    /// </summary>
    Stop,
      /// <summary>
      /// Stop Recursion - failed
      /// </summary>
      StopFail
  }
}
