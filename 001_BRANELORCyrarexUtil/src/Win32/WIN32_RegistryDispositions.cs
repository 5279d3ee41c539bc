namespace BRANELOR.Cyrarex.Util.Win32
{
  /// <summary>
  /// Key disposition enums
  /// </summary>
  public enum WIN32_RegistryDispositions
  {
    /// <summary>
    /// Invalid
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// Key did not exist, so created
    /// </summary>
    CreatedNewKey = 1,
    /// <summary>
    /// Key existed, opened
    /// </summary>
    OpenedExistingKey = 2
  }
}
