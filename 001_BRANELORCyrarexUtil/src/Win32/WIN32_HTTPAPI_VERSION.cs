/*
 * Interop struct holding the HTTP API major and minor version as two ushorts, laid out
 * sequentially with 2-byte packing.
 */
using System.Runtime.InteropServices;

namespace BRANELOR.Cyrarex.Util.Win32
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct WIN32_HTTPAPI_VERSION
    {
        public ushort HttpApiMajorVersion;
        public ushort HttpApiMinorVersion;

        public WIN32_HTTPAPI_VERSION(ushort majorVersion, ushort minorVersion)
        {
            HttpApiMajorVersion = majorVersion;
            HttpApiMinorVersion = minorVersion;
        }
    }
}
