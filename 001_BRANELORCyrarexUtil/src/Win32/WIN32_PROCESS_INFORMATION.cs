using System;

namespace BRANELOR.Cyrarex.Util.Win32
{
  /// <summary>
  /// Returned information from process created
  /// </summary>
  public struct WIN32_PROCESS_INFORMATION
  {
    /// <summary>
    /// Process handle
    /// </summary>
    public IntPtr hProcess;
    /// <summary>
    /// Thread handle
    /// </summary>
    public IntPtr hThread;
    /// <summary>
    /// Process ID
    /// </summary>
    public int dwProcessId;
    /// <summary>
    /// Thread ID
    /// </summary>
    public int dwThreadId;
  }
}
