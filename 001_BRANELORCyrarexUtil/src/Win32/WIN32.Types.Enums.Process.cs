namespace BRANELOR.Cyrarex.Util.Win32
{
  #region enums

  /// <summary>
  /// This parameter must be one of the following values
  /// </summary>
  public enum WIN32_SecurityImpersonationLevels
  {
    SecurityAnonymous = 0x00000000,
    SecurityIdentification = 0x00000001,
    SecurityImpersonation = 0x00000002,
    SecurityDelegation = 0x00000003
  }
   
  /// <summary>
  /// The standard generic access rights
  /// </summary>
  public enum WIN32_StandardAccessRights
  {
    DELETE = 0X00010000,
    READ_CONTROL = 0X00020000,
    WRITE_DAC = 0X00040000,
    WRITE_OWNER = 0X00080000,
    SYNCHRONIZE = 0X00100000,

    /// <summary>
    /// These three names share READ_CONTROL's value, so mapping that value back to a name is
    /// ambiguous.
    /// </summary>
    STANDARD_RIGHTS_READ = 0X00020000,
    STANDARD_RIGHTS_EXECUTE = 0X00020000,
    STANDARD_RIGHTS_WRITE = 0X00020000,

    STANDARD_RIGHTS_REQUIRED = 0X000F0000,

    /// <summary>
    /// Combines all five standard rights. STANDARD_RIGHTS_REQUIRED is the same set without
    /// SYNCHRONIZE.
    /// </summary>
    STANDARD_RIGHTS_ALL = 0X001F0000
  }
  #endregion
}
