namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Security descriptors used with the Win32 security and HTTP APIs
    /// </summary>
    public static class Win32_SecurityAPIWrapper
    {
        /// <summary>
        /// SDDL text that grants execute access to the Authenticated Users group.
        /// </summary>
        public const string AuthorizedUsersGroupName = "D:(A;;GX;;;AU)";
    }
}
