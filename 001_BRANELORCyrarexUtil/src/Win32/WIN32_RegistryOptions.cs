namespace BRANELOR.Cyrarex.Util.Win32
{
  /// <summary>
  /// Options for registry actions
  /// </summary>
  public enum WIN32_RegistryOptions
  {
    /// <summary>
    /// These are bit flags. NonVolatile is zero, meaning no option is set.
    /// </summary>
    NonVolatile = 0,
    Volatile = 1,
    CreateLink = 2,
    BackupRestore = 4,
    OpenLink = 8
  }
}
