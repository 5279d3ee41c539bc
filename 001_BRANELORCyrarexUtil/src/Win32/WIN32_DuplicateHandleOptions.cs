using System;

namespace BRANELOR.Cyrarex.Util.Win32
{
  /// <summary>
  /// Flags that control duplicating object
  /// </summary>
  public enum WIN32_DuplicateHandleOptions : uint
  {
    NONE = 0x0000,
    /// <summary>
    /// The source handle is closed even if the duplication fails.
    /// </summary>
    DUPLICATE_CLOSE_SOURCE = 0x0001,
    DUPLICATE_SAME_ACCESS = 0x0002
  }
}
