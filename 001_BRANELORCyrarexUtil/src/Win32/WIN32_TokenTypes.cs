namespace BRANELOR.Cyrarex.Util.Win32
{
  /// <summary>
  /// Token type for security
  /// </summary>
  public enum WIN32_TokenTypes
  {
    /// <summary>
    /// Values start at 1, matching the Windows TOKEN_TYPE enumeration.
    /// </summary>
    TokenPrimary = 1,
    TokenImpersonation = 2
  }
}
