/*
 * Checks that a DLL can be loaded and exports every named function. It loads the DLL with Win32
 * LoadLibrary, looks up each name with GetProcAddress, and frees the module again. On failure,
 * message holds the system text for the last Win32 error or the exception message.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace BRANELOR.Cyrarex.Util
{
    public static class DllVerifier
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern UIntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(UIntPtr hModule);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern UIntPtr GetProcAddress(UIntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetLastError();

        /// <summary>
        /// Method to test a set of FunctionNames in dllName for existence
        /// </summary>
        /// <param name="dllName">file name of dll</param>
        /// <param name="message">string containing error message if any</param>
        /// <param name="fnNames">list of function names to verify</param>
        /// <returns>true if all functions are present, false otherwise</returns>
        public static bool Verify(string dllName, out string message, params string[] fnNames)
        {
            message = null;
            var moduleHandle = UIntPtr.Zero;

            try
            {
                // LoadLibrary fully loads the module into this process, including running its
                // initialization code.
                moduleHandle = LoadLibrary(dllName);
                if (UIntPtr.Zero == moduleHandle)
                {
                    // GetLastWin32Error can read the error because the imports are declared with
                    // SetLastError = true.
                    message = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    return false;
                }
                // Stops at the first missing export; the message gives only the system error text,
                // not the missing name. With no names given, a successful load is enough to return
                // true.
                foreach (var fnName in fnNames)
                {
                    if (UIntPtr.Zero == GetProcAddress(moduleHandle, fnName))
                    {
                        message = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
            finally
            {
                // The module is freed on every path, and any exception from freeing it is ignored.
                try { FreeLibrary(moduleHandle); } catch { };
            }
            
            return true;
        }
    }
}
