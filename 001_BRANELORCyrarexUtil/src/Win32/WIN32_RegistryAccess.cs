using System;

namespace BRANELOR.Cyrarex.Util.Win32
{
  /// <summary>
  /// Registry key access rights (REGSAM), with the WOW64 view flags
  /// </summary>
  [Flags]
  public enum WIN32_RegistryAccess
  {
    NONE = 0,
    KEY_SET_VALUE = 0x0002,
    KEY_WOW64_64KEY = 0x0100,
    KEY_WOW64_32KEY = 0x0200,
    DELETE = 0x00010000,
    KEY_READ = 0x00020019,
    KEY_WRITE = 0x00020006
  }
}
