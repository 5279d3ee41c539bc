using System.Runtime.InteropServices;

namespace BRANELOR.Cyrarex.Util.Win32
{
  /// <summary>
  /// Locally Unique IDentifer for Windows OS
  /// </summary>
  public struct WIN32_LUID
  {
    /// <summary>
    /// Lower part of the identifier
    /// </summary>
    [MarshalAs(UnmanagedType.U4)]
    public uint LowPart;
    /// <summary>
    /// High part of the identifier
    /// </summary>
    [MarshalAs(UnmanagedType.I4)]
    public int HighPart;
  }

  /// <summary>
  /// Information of privileges
  /// </summary>
  public struct WIN32_TOKEN_PRIVILEGES
  {
    /// <summary>
    /// Should be 1 in this implementation
    /// </summary>
    public uint PrivilegeCount;
    /// <summary>
    /// The LUID unique ID
    /// </summary>
    public WIN32_LUID Luid;
    /// <summary>
    /// The attributes
    /// </summary>
    public uint Attribute;
  }
}
