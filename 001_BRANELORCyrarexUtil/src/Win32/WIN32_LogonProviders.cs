namespace BRANELOR.Cyrarex.Util.Win32
{
  /// <summary>
  /// This parameter can be one of the following values.
  /// </summary>
  public enum WIN32_LogonProviders
  {
    /// <summary>
    /// Value 1 is not defined here. DEFAULT lets the system choose the provider.
    /// </summary>
    LOGON32_PROVIDER_DEFAULT = 0x00000000,
    LOGON32_PROVIDER_WINNT40 = 0x00000002,
    LOGON32_PROVIDER_WINNT50 = 0x00000003
  }
}
