/*
 * Maps short registry hive names to their predefined root handle values; each member's Description
 * attribute holds the full hive name.
 */
using System.ComponentModel;

namespace BRANELOR.Cyrarex.Util
{
  public enum RegistryRootKeys : uint
  {
    [Description("HKEY_CLASSES_ROOT")]
    HKCR = 0x80000000,
    [Description("HKEY_CURRENT_USER")]
    HKCU = 0x80000001,
    [Description("HKEY_LOCAL_MACHINE")]
    HKLM = 0x80000002,
    [Description("HKEY_USERS")]
    HKU = 0x80000003,
    [Description("HKEY_CURRENT_CONFIG")]
    HKCC = 0x80000005
  }
}
