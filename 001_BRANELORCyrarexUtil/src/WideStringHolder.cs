/*
 * Wraps one string so that, when marshalled to native code, Text is passed as a pointer to a
 * null-terminated UTF-16 string.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct WideStringHolder
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public String Text;

    public WideStringHolder(String value)
    {
        this.Text = value;
    }
}
