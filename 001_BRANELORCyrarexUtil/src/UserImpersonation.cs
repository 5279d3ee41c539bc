using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using BRANELOR.Cyrarex.Util.Win32;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Logs a Windows user on once, so that file work can later run under that account.
    /// </summary>
    public class UserImpersonation
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;

        private WindowsIdentity _identity;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, WIN32_LogonProviders dwLogonProvider, out IntPtr phToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateToken(IntPtr ExistingTokenHandle, WIN32_SecurityImpersonationLevels ImpersonationLevel, out IntPtr DuplicateTokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Logs the user on; on failure IsInitialized stays false.
        /// </summary>
        public UserImpersonation(string user, string domain, string password)
        {
            IntPtr token = IntPtr.Zero;
            IntPtr duplicate = IntPtr.Zero;
            try
            {
                if (LogonUser(user, domain, password, LOGON32_LOGON_INTERACTIVE, WIN32_LogonProviders.LOGON32_PROVIDER_DEFAULT, out token)
                    && DuplicateToken(token, WIN32_SecurityImpersonationLevels.SecurityImpersonation, out duplicate))
                {
                    _identity = new WindowsIdentity(duplicate);
                }
            }
            catch (Exception)
            {
                _identity = null;
            }
            finally
            {
                if (token != IntPtr.Zero) CloseHandle(token);
                if (duplicate != IntPtr.Zero) CloseHandle(duplicate);
            }
        }

        public bool IsInitialized
        {
            get { return _identity != null; }
        }

        /// <summary>
        /// Runs the calling thread as the logged-on user until the result is disposed.
        /// </summary>
        public IDisposable Impersonate()
        {
            return _identity.Impersonate();
        }
    }
}
