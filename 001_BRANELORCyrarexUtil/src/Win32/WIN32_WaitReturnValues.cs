namespace BRANELOR.Cyrarex.Util.Win32
{
  /// <summary>
  /// Wait function return values
  /// </summary>
  public enum WIN32_WaitReturnValues : uint
  {
    WAIT_ABANDONED = 0x00000080,
    /// <summary>
    /// In a multi-object wait, WAIT_OBJECT_0 plus an index identifies which handle was signaled.
    /// </summary>
    WAIT_OBJECT_0 = 0x00000000,
    WAIT_TIMEOUT = 0x00000102,
    WAIT_FAILED = 0xFFFFFFFF
  }
}
