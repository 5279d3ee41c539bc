/*
 * Gathers facts about the local Windows machine as display strings. WMI queries supply the OS
 * caption and service pack, the server flag, processor width and names, memory, and graphics
 * adapters; the thread and user32 supply the cultures and input language; DNS supplies the host
 * name, and the registry is searched for an Excel install root. Each WMI method runs its own query
 * and turns the first (or each) result's properties into a name-to-value dictionary, reading only
 * keys that exist. Exceptions are caught and become a placeholder such as "?" or false. Three
 * private switch tables turn WMI numeric codes into labels. The host name and the two Excel flags
 * are computed on first use and kept in static fields; nothing else holds state, so calls may come
 * in any order.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Net;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Provides various Windows system configuration information by querying
    /// Win32_OperatingSystem, Win32_Processor, etc in WMI.
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// Excel appx software name.
        /// </summary>
        static readonly string[] APPX_PACKAGE_PROPERTY = new[] { "Excel.Application", "Excel.CSV", "Excel.BackupFile", "Excel.Sheet.12", "Excel.SheetBinaryMacroEnabled.12", "Excel.ExtractorForRemoteChanges" };

        /// <summary>
        /// Returns the Windows version string. E.g.:
        ///
        /// Pro Service Pack 2
        ///
        /// </summary>
        /// <returns></returns>
        public static string GetWindowsVersion()
        {
            try
            {
                // Only the first Win32_OperatingSystem instance is read. If the query yields none,
                // First throws and the method falls through to "?". Property names are unique
                // within an instance, so ToDictionary cannot meet a duplicate key here.
                Dictionary<string, object> dict = new ManagementObjectSearcher("SELECT Caption,ServicePackMajorVersion,ServicePackMinorVersion,ProductType,OSLanguage,Locale FROM Win32_OperatingSystem").Get().OfType<ManagementObject>().First().Properties.OfType<PropertyData>().ToDictionary(p => p.Name, p => p.Value);
                string windowsVersion = dict.ContainsKey("Caption") ? dict["Caption"] as string : null;
                // Convert.ToString turns a present but null property into an empty string, which
                // the checks below treat like a missing one, so no separator is appended for it.
                string windowsSPMinorVersion = dict.ContainsKey("ServicePackMinorVersion") ? Convert.ToString(dict["ServicePackMinorVersion"]) : null;
                string windowsSPMajorVersion = dict.ContainsKey("ServicePackMajorVersion") ? Convert.ToString(dict["ServicePackMajorVersion"]) : null;
                // Without a caption the service-pack numbers are not returned on their own; the
                // method ends with "?" instead.
                if (!string.IsNullOrEmpty(windowsVersion))
                {
                    StringBuilder buffer = new StringBuilder(windowsVersion);
                    if (!string.IsNullOrEmpty(windowsSPMajorVersion))
                    {
                        buffer.AppendFormat(" {0}", windowsSPMajorVersion);
                    }
                    if (!string.IsNullOrEmpty(windowsSPMinorVersion))
                    {
                        // Worked example: caption "C", major 1, minor 0 gives "C 1.0". A value of
                        // 0 still prints, because "0" is not an empty string.
                        buffer.AppendFormat(".{0}", windowsSPMinorVersion);
                    }
                    return buffer.ToString();
                }
            }
            catch
            {
            }

            // Reached both when the caption is null or empty and when any step above throws.
            return "?";
        }

        /// <summary>
        /// Returns a value indicating whether the OS is a Windows Server.
        /// </summary>
        /// <returns></returns>
        public static bool IsWindowsServer()
        {
            try
            {
                // Same query as GetWindowsVersion, run again on each call; only ProductType is
                // read from it.
                Dictionary<string, object> dict = new ManagementObjectSearcher("SELECT Caption,ServicePackMajorVersion,ServicePackMinorVersion,ProductType,OSLanguage,Locale FROM Win32_OperatingSystem").Get().OfType<ManagementObject>().First().Properties.OfType<PropertyData>().ToDictionary(p => p.Name, p => p.Value);
                // A missing ProductType becomes 0, which is not counted as a server. A present but
                // null value fails the unboxing cast and is caught, which also gives false.
                uint productType = dict.ContainsKey("ProductType") ? (uint)dict["ProductType"] : 0;
                // ProductType 2 or 3 counts as a server; any other value, including 1, gives
                // false.
                return (2 == productType || 3 == productType);

            }
            catch
            {
            }

            // Any WMI or cast failure reports "not a server" rather than throwing to the caller.
            return false;
        }

        /// <summary>
        /// Returns architecture of the local windows system as 32-bit or and 64-bit.
        /// </summary>
        /// <returns>Returns the architecture OF the Windows OS.</returns>
        public static string GetWindowsArchitecture()
        {
            try
            {
                // Only the first Win32_Processor instance is read; further processors are not
                // consulted. AddressWidth arrives boxed as a ushort, and the cast needs exactly
                // that type.
                Dictionary<string, object> dict = new ManagementObjectSearcher("SELECT AddressWidth,DeviceID,Name FROM Win32_Processor").Get().OfType<ManagementObject>().First().Properties.OfType<PropertyData>().ToDictionary(p => p.Name, p => p.Value);
                int addressWidth = dict.ContainsKey("AddressWidth") ? (ushort)dict["AddressWidth"] : 0;

                // Anything other than exactly 64, including the 0 used for a missing property, is
                // reported as 32-bit.
                if (64 == addressWidth)
                {
                    return "64-bit";
                }
                else
                {
                    return "32-bit";
                }
            }
            catch
            {
                // Unlike GetWindowsVersion, the catch returns directly; a query with no processor
                // instance ends here.
                return "?";
            }
        }

        /// <summary>
        /// Returns current culture of the local windows system.
        /// </summary>
        /// <returns>Returns the language Language of the Windows OS.</returns>
        public static string GetCurrentCulture()
        {
            // Reads the calling thread's culture, not a WMI value, so the result follows whatever
            // culture the program has set on this thread.
            return Thread.CurrentThread.CurrentCulture.EnglishName;
        }

        /// <summary>
        /// Returns current UI culture of the local windows system.
        /// </summary>
        /// <returns>Returns the language Language of the Windows OS.</returns>
        public static string GetCurrentUICulture()
        {
            // Display-language counterpart of GetCurrentCulture, also taken from the calling
            // thread.
            return Thread.CurrentThread.CurrentUICulture.EnglishName;
        }

        /// <summary>
        /// Returns localization (i.e. English; Russian) of the local windows system.
        /// </summary>
        /// <returns>Returns the language Language of the Windows OS.</returns>
        public static string GetWindowsLocalization()
        {
            try
            {
                Dictionary<string, object> dict = new ManagementObjectSearcher("SELECT Caption,ServicePackMajorVersion,ServicePackMinorVersion,ProductType,OSLanguage,Locale FROM Win32_OperatingSystem").Get().OfType<ManagementObject>().First().Properties.OfType<PropertyData>().ToDictionary(p => p.Name, p => p.Value);
                // OSLanguage is a numeric LCID and goes straight to the lookup table. An LCID
                // absent from the table also yields "?".
                return dict.ContainsKey("OSLanguage") ? GetLanguageByLCID((uint)dict["OSLanguage"]) : "?";
            }
            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// Returns windows system locale (i.e. English; Russian) of the local windows system.
        /// </summary>
        /// <returns>Returns the language Language of the Windows OS.</returns>
        public static string GetSystemLocale()
        {
            try
            {
                Dictionary<string, object> dict = new ManagementObjectSearcher("SELECT Caption,ServicePackMajorVersion,ServicePackMinorVersion,ProductType,OSLanguage,Locale FROM Win32_OperatingSystem").Get().OfType<ManagementObject>().First().Properties.OfType<PropertyData>().ToDictionary(p => p.Name, p => p.Value);
                // Unlike OSLanguage, Locale arrives as a hex string and is parsed first: "0419"
                // parses to 0x419, which the table maps to "Russian". A null or non-hex string
                // throws and is caught.
                return dict.ContainsKey("Locale") ? GetLanguageByLCID(uint.Parse((string)dict["Locale"], NumberStyles.HexNumber)) : "?";
            }
            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// Gets code page of current locale in a windows system.
        /// </summary>
        /// <returns></returns>
        public static string GetSystemLocaleCodePage()
        {
            try
            {
                // Reports the process default encoding with no WMI involved; the output has the
                // form "<WebName> - <BodyName>".
                return string.Format("{0} - {1}", Encoding.Default.WebName, Encoding.Default.BodyName);
            }
            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// Gets active keyboard layout/language for this locale.
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentInputLocale()
        {
            try
            {
                // Get the foreground window (the program receiving keyboard input)
                IntPtr inputWindow = GetForegroundWindow();

                // Get the thread id and layout
                uint inputThreadId = GetWindowThreadProcessId(inputWindow, IntPtr.Zero);
                // If there is no foreground window, the thread id comes back as 0, and
                // GetKeyboardLayout(0) reports the calling thread's own layout instead.
                IntPtr keyboardLayout = GetKeyboardLayout(inputThreadId);

                // Get the lower word to get the locale (or keyboard) id
                keyboardLayout = (IntPtr)(keyboardLayout.ToInt32() & 0xFFFF);

                // Get the culture
                CultureInfo culture = new CultureInfo(keyboardLayout.ToInt32());

                // Worked example: a layout handle of 0x04090409 masks to 0x0409, and
                // CultureInfo(0x0409) supplies that culture's English name. An id that CultureInfo
                // does not accept throws and is caught.
                return culture.EnglishName;
            }
            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// Returns a string containing the description of all CPUs in the system.
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetCPUNames()
        {
            // Each processor becomes one entry, keyed by its DeviceID, with its Name as the value;
            // a processor without a Name maps to null.
            try
            {
                // The recommended way is "SELECT * FROM Win32_Processor", but doing that and then iterating
                // over the ManagementObject's properties gives us only the properties that have
                // a value - not necessarily all properties that exist for this ManagementObject.
                // So we select only the properties we need instead.
                return new ManagementObjectSearcher("SELECT AddressWidth,DeviceID,Name FROM Win32_Processor").Get().OfType<ManagementObject>().ToDictionary(d => d.Properties.OfType<PropertyData>().Where(p => p.Name == "DeviceID").Select(p => p.Value as string).FirstOrDefault(), d => d.Properties.OfType<PropertyData>().Where(p => p.Name == "Name").Select(p => p.Value as string).FirstOrDefault());
            }
            catch
            {
                // A null or repeated DeviceID also lands here, because ToDictionary rejects null
                // and duplicate keys. The whole result is then replaced by this one placeholder
                // entry.
                return new Dictionary<string, string>() { { "CPU0", "?" } };
            }
        }

        /// <summary>
        /// Returns system RAM size.
        /// </summary>
        /// <returns></returns>
        public static string GetSystemRAMSize()
        {
            // Declared outside the try, so modules summed before a failure still count toward the
            // reported total.
            float RAMsize = 0;
            try
            {
                // Every memory module is visited, unlike the first-instance-only queries above.
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory").Get().OfType<ManagementObject>())
                {
                    Dictionary<string, object> dict = mo.Properties.OfType<PropertyData>().ToDictionary(p => p.Name, p => p.Value);
                    // Capacity is in bytes and is divided as an integer, truncating each module to
                    // whole mebibytes before the float sum; an 8589934592-byte module adds 8192. A
                    // missing Capacity adds 0, and a null one fails the cast and ends the loop.
                    RAMsize += (dict.ContainsKey("Capacity") ? (ulong)dict["Capacity"] : 0) / 1048576;
                }
            }
            catch
            {
            }

            // Mebibytes are scaled to gigabytes with up to two decimals: 8192 + 8192 = 16384 gives
            // "16 GB", and 1536 gives "1.5 GB".
            return String.Format("{0:#.##} GB", RAMsize / 1024f);
        }

        /// <summary>
        /// Returns a dictionary containing selected properties of each graphics device in the system.
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, string>> GetGFXDetails()
        {
            // Declared once and overwritten for each adapter, so it only ever holds the current
            // adapter's size.
            float RAM = 0;
            // Keyed by DeviceID; each value maps a property name to its display string.
            Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();

            try
            {
                // Seven of the selected properties are copied into each adapter's entry, and
                // DeviceID becomes the key.
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT Name,DeviceID,AdapterRAM,AcceleratorCapabilities,CurrentBitsPerPixel,CurrentHorizontalResolution,CurrentNumberOfColors,CurrentVerticalResolution,CurrentRefreshRate,CurrentScanMode FROM Win32_VideoController").Get().OfType<ManagementObject>())
                {
                    Dictionary<string, object> dict = mo.Properties.OfType<PropertyData>().ToDictionary(p => p.Name, p => p.Value);
                    Dictionary<string, string> gfxProps = new Dictionary<string, string>();

                    // A present but null Name is stored as null, not as an empty string.
                    gfxProps["Name"] = dict.ContainsKey("Name") ? (string)dict["Name"] : string.Empty;

                    // AdapterRAM is in bytes, and integer division truncates it to whole mebibytes
                    // before the float conversion: 2147483648 bytes gives 2048 and the string
                    // "2048 MB". A missing value gives "0 MB".
                    RAM = (float)((dict.ContainsKey("AdapterRAM") ? (uint)dict["AdapterRAM"] : 0) / 1048576);
                    gfxProps["AdapterRAM"] = String.Format("{0:0} MB", RAM);
                    // The raw WMI value goes to ConvertGfxColorDepth unchanged. A missing value
                    // defaults to 2 and a null one converts to 0; neither is in that table, so
                    // both show as "?".
                    gfxProps["CurrentBitsPerPixel"] = ConvertGfxColorDepth(dict.ContainsKey("CurrentBitsPerPixel") ? Convert.ToUInt16(dict["CurrentBitsPerPixel"]) : (ushort)2);
                    // Only the first entry of the capability array is labelled. A missing,
                    // non-array or empty value falls back to 2, which ConvertGfxCaps shows as "?".
                    gfxProps["AcceleratorCapabilities"] = ConvertGfxCaps(dict.ContainsKey("AcceleratorCapabilities") && dict["AcceleratorCapabilities"] is ushort[] caps && caps.Length > 0 ? caps[0] : 2);
                    // Resolution and refresh values are copied as plain numbers. Missing ones
                    // become empty strings, and present but null ones also become empty through
                    // Convert.ToString.
                    gfxProps["CurrentHorizontalResolution"] = dict.ContainsKey("CurrentHorizontalResolution") ? Convert.ToString(dict["CurrentHorizontalResolution"]) : string.Empty;
                    gfxProps["CurrentVerticalResolution"] = dict.ContainsKey("CurrentVerticalResolution") ? Convert.ToString(dict["CurrentVerticalResolution"]) : string.Empty;
                    gfxProps["CurrentRefreshRate"] = dict.ContainsKey("CurrentRefreshRate") ? Convert.ToString(dict["CurrentRefreshRate"]) : string.Empty;

                    // Adapters without a DeviceID share the empty-string key. A later adapter with
                    // the same key overwrites the earlier one, because the indexer replaces
                    // entries rather than throwing.
                    string gfxType = dict.ContainsKey("DeviceID") ? (string)dict["DeviceID"] : string.Empty;
                    result[gfxType] = gfxProps;
                }

            }
            catch
            {
                Dictionary<string, string> gfxProps = new Dictionary<string, string>();
                // All seven keys get "?", so a caller reading any of them still finds an entry.
                gfxProps["Name"] = gfxProps["AdapterRAM"] = gfxProps["CurrentBitsPerPixel"] = gfxProps["AcceleratorCapabilities"] = gfxProps["CurrentHorizontalResolution"] = gfxProps["CurrentVerticalResolution"] = gfxProps["CurrentRefreshRate"] = "?";
                // Adapters read before the failure are dropped, so the placeholder never sits
                // among real entries.
                result.Clear();
                // The placeholder adapter is keyed "CPU0", the same key GetCPUNames uses for its
                // own fallback entry.
                result["CPU0"] = gfxProps;
            }

            // On success with no adapters, the dictionary is empty rather than holding a
            // placeholder.
            return result;
        }

        /// <summary>
        /// Maps one AcceleratorCapabilities code to a label; GetGFXDetails passes 2 when the value
        /// is missing.
        /// </summary>
        static string ConvertGfxCaps(int aCapsBit)
        {
            switch (aCapsBit)
            {
                case 1:
                    return "?";
                case 3:
                    return "Asynchronous Blts";
                case 4:
                    return "Constant Alpha";
                case 5:
                    return "Stereo";
                case 6:
                    return "Gen Lock";
                case 7:
                    return "Packed YUV";
                case 8:
                    return "Per Pixel Alpha";
                case 9:
                    return "Pointer Hardware";
                case 10:
                    return "Blur";
                case 11:
                    return "Sprite";
                case 12:
                    return "Sprite Zoom";
                case 160:
                    return "Uses Source/Dest/Pattern";
                // Codes 1 and 2, and any code not listed, such as 13, give "?".
                default:
                    return "?";
            }
        }

        /// <summary>
        /// Maps a CurrentBitsPerPixel code to a colour-depth label; codes 3 through 13 have labels,
        /// for example 6 gives the 24-bit text.
        /// </summary>
        static string ConvertGfxColorDepth(int colorDepth)
        {
            switch (colorDepth)
            {
                case 1:
                    return "?";
                case 3:
                    return "4-bit (16-color)";
                case 4:
                    return "8-bit (256-color (8 bits per color))";
                case 5:
                    return "16-bit (16-bit color (5 bits red, 6 bits green, 5 bits blue))";
                case 6:
                    return "24-bit (24-bit color (8 bits per color))";
                case 7:
                    return "32-bit (32-bit color (8 bits per color with 8 bits additional))";
                case 8:
                    return "48-bit";
                case 9:
                    return "64-bit";
                case 10:
                    return "24-bit RGB";
                case 11:
                    return "High Color(15 bit)";
                case 12:
                    return "True Color(24 bit)";
                case 13:
                    return "Extended(30 bit)";
                default:
                    // Code 1, the default 2 passed by GetGFXDetails, and any value outside 3 to 13
                    // give "?".
                    return "?";
            }
        }

        /// <summary>
        /// Returns a string containing system's LCID converted into friendly name.
        /// </summary>
        /// <param name="aLCID"> 0x419 </param>
        /// <returns> Russian </returns>
        static string GetLanguageByLCID(uint aLCID)
        {
            // Matches the exact LCID only, with no fallback to the base language. A regional id
            // missing from the list returns "?" even when its language appears. For example, 0x419
            // gives "Russian" and 0x819 gives "Russian (Moldova)".
            switch (aLCID)
            {
                case 0x1:
                    return "Arabic";
                case 0x4:
                    return "Chinese";
                case 0x9:
                    return "English";
                case 0x401:
                    return "Arabic (Saudi Arabia)";
                case 0x402:
                    return "Bulgarian";
                case 0x403:
                    return "Catalan";
                case 0x404:
                    return "Chinese (Taiwan)";
                case 0x405:
                    return "Czech";
                case 0x406:
                    return "Danish";
                case 0x407:
                    return "German (Standard)";
                case 0x408:
                    return "Greek";
                case 0x409:
                    return "English (United States)";
                case 0x40a:
                    return "Spanish (Traditional Sort)";
                case 0x40b:
                    return "Finnish";
                case 0x40c:
                    return "French (Standard)";
                case 0x40d:
                    return "Hebrew";
                case 0x40e:
                    return "Hungarian";
                case 0x40f:
                    return "Icelandic";
                case 0x410:
                    return "Italian (Standard)";
                case 0x411:
                    return "Japanese";
                case 0x412:
                    return "Korean";
                case 0x413:
                    return "Dutch (Standard)";
                case 0x414:
                    return "Norwegian (Bokmål)";
                case 0x415:
                    return "Polish";
                case 0x416:
                    return "Portuguese (Brazilian)";
                case 0x417:
                    return "Rhaeto-Romanic";
                case 0x418:
                    return "Romanian";
                case 0x419:
                    return "Russian";
                case 0x41a:
                    return "Croato-Serbian (Latin)";
                case 0x41b:
                    return "Slovak";
                case 0x41c:
                    return "Albanian";
                case 0x41d:
                    return "Swedish";
                case 0x41e:
                    return "Thai";
                case 0x41f:
                    return "Turkish";
                case 0x420:
                    return "Urdu";
                case 0x421:
                    return "Indonesian";
                case 0x422:
                    return "Ukrainian";
                case 0x423:
                    return "Belarusian";
                case 0x424:
                    return "Slovenian";
                case 0x425:
                    return "Estonian";
                case 0x426:
                    return "Latvian";
                case 0x427:
                    return "Lithuanian";
                case 0x429:
                    return "Farsi";
                case 0x42a:
                    return "Vietnamese";
                case 0x42d:
                    return "Basque";
                case 0x42e:
                    return "Upper Sorbian";
                case 0x42f:
                    return "Macedonian";
                case 0x430:
                    return "Setsuana";
                case 0x431:
                    return "Tsonga";
                case 0x432:
                    return "isiXhosa";
                case 0x434:
                    return "Afrikaans";
                case 0x435:
                    return "Faeroese";
                case 0x436:
                    return "Dari";
                case 0x438:
                    return "Faroese";
                case 0x439:
                    return "Hindi";
                case 0x43a:
                    return "Maltese";
                case 0x43c:
                    return "Scottish Gaelic";
                case 0x43d:
                    return "Yiddish";
                case 0x43e:
                    return "Malay (Malaysia)";
                case 0x801:
                    return "Arabic (Iraq)";
                case 0x804:
                    return "Chinese (PRC)";
                case 0x807:
                    return "German (Switzerland)";
                case 0x809:
                    return "English (United Kingdom)";
                case 0x80a:
                    return "Spanish (Mexico)";
                case 0x80c:
                    return "French (Belgium)";
                case 0x810:
                    return "Italian (Switzerland)";
                case 0x813:
                    return "Dutch (Belgium)";
                case 0x814:
                    return "Norwegian (Nynorsk)";
                case 0x816:
                    return "Portuguese (Portugal)";
                case 0x818:
                    return "Romanian";
                case 0x819:
                    return "Russian (Moldova)";
                case 0x81a:
                    return "Serbo-Croatian (Cyrillic)";
                case 0x81d:
                    return "Swedish (Finland)";
                case 0xc01:
                    return "Arabic (Egypt)";
                case 0xc04:
                    return "Chinese (Hong Kong S.A.R)";
                case 0xc07:
                    return "German (Austria)";
                case 0xc09:
                    return "English (Australia)";
                case 0xc0a:
                    return "Spanish (Modern Sort)";
                case 0xc0c:
                    return "French (Canada)";
                case 0xc1a:
                    return "Azeri (Cyrillic)";
                case 0x1001:
                    return "Arabic (Libya)";
                case 0x1004:
                    return "Chinese (Singapore)";
                case 0x1007:
                    return "German (Luxembourg)";
                case 0x1009:
                    return "Dbexp60";
                case 0x100a:
                    return "Spanish (Guatemala)";
                case 0x100c:
                    return "French (Switzerland)";
                case 0x1401:
                    return "Arabic (Algeria)";
                case 0x1407:
                    return "German (Liechtenstein)";
                case 0x1409:
                    return "New Zealand";
                case 0x140a:
                    return "Spanish (Costa Rica)";
                case 0x140c:
                    return "French (Luxembourg)";
                case 0x1801:
                    return "Arabic (Morocco)";
                case 0x1809:
                    return "Irish (Ireland)";
                case 0x180a:
                    return "Spanish (Panama)";
                case 0x1c01:
                    return "Arabic (Tunisia)";
                case 0x1c09:
                    return "English (South Africa)";
                case 0x1c0a:
                    return "Spanish (Dominican Republic)";
                case 0x2001:
                    return "Arabic (Oman)";
                case 0x2009:
                    return "English (Jamaica)";
                case 0x200a:
                    return "Spanish (Venezuela)";
                case 0x2401:
                    return "Arabic (Yemen)";
                case 0x240a:
                    return "Spanish (Colombia)";
                case 0x2801:
                    return "Arabic (Syria)";
                case 0x2809:
                    return "English (Belize)";
                case 0x280a:
                    return "Spanish (Peru)";
                case 0x2c01:
                    return "Arabic (Jordan)";
                case 0x2c09:
                    return "English (Trinidad)";
                case 0x2c0a:
                    return "Spanish (Argentina)";
                case 0x3001:
                    return "Arabic (Lebanon)";
                case 0x300a:
                    return "Spanish (Ecuador)";
                case 0x3401:
                    return "Arabic (Kuwait)";
                case 0x340a:
                    return "Spanish (Chile)";
                case 0x3801:
                    return "Arabic (U.A.E.)";
                case 0x380a:
                    return "Spanish (Uruguay)";
                case 0x3c01:
                    return "Arabic (Bahrain)";
                case 0x3c0a:
                    return "Spanish (Paraguay)";
                case 0x4001:
                    return "Arabic (Qatar)";
                case 0x400a:
                    return "Spanish (Bolivia)";
                case 0x440a:
                    return "Spanish (El Salvador)";
                case 0x480a:
                    return "Spanish (Honduras)";
                case 0x4c0a:
                    return "Spanish (Nicaragua)";
                case 0x500a:
                    return "Spanish (Puerto Rico)";
                default:
                    // Unlisted LCIDs reach here, and GetWindowsLocalization and GetSystemLocale
                    // pass the "?" on unchanged.
                    return "?";
            }
        }

        //
        // Local system name
        //
        static string hostName;

        /// <summary>
        /// Resolves the machine's host name through DNS on the first call and caches it in
        /// hostName; later calls return the cached string without another lookup.
        /// </summary>
        public static string GetLocalHostName()
        {
            if (hostName == null)
            {
                try
                {
                    // GetHostName gives the local name, and resolving it through GetHostEntry
                    // returns the name DNS reports for it, which may be fully qualified.
                    hostName = Dns.GetHostEntry(Dns.GetHostName()).HostName;
                }
                catch
                {
                    // The failure marker is cached as well, so a resolution error is not retried
                    // for the rest of the process.
                    hostName = "?";
                }
            }
            return hostName;
        }

        /// <summary>
        /// Handle of the window currently receiving input; only GetCurrentInputLocale uses it.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// The second argument is passed as IntPtr.Zero, so only the thread id comes back and no
        /// process id is written.
        /// </summary>
        [DllImport("user32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr hwnd, IntPtr process);

        /// <summary>
        /// Returns the input locale handle for the given thread; GetCurrentInputLocale keeps only
        /// its low word as the language id.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetKeyboardLayout(uint thread);

        /// <summary>
        /// Null until IsExcelInstalled is first read; after that it holds the answer for the life
        /// of the process.
        /// </summary>
        static bool? excelInstalled;
        /// <summary>
        /// Null until IsExcel64Installed is first read; after that it holds the 64-bit-view answer
        /// for the life of the process.
        /// </summary>
        static bool? excel64Installed;

        public static bool IsExcelInstalled
        {
            get
            {
                // The check runs only once. If it throws, the field stays null, so the next read
                // tries again.
                if (!excelInstalled.HasValue)
                {
                    // Every name is tried against the 32-bit registry view first, and the 64-bit
                    // view is searched only when none matched. FirstOrDefault returns the first
                    // matching name or null; no name in the array is null, so null means no match.
                    bool excel32 = (null != APPX_PACKAGE_PROPERTY.FirstOrDefault(IsExcelAppxPackageInstalledFor32bitOs) ? true : (null != APPX_PACKAGE_PROPERTY.FirstOrDefault(IsExcelAppxPackageInstalledFor64bitOs)));

                    excelInstalled = excel32;
                }
                return excelInstalled.Value;
            }
        }

        public static bool IsExcel64Installed
        {
            get
            {
                if (!excel64Installed.HasValue)
                {
                    // Checks only the 64-bit view, so an install found only through the 32-bit
                    // view counts for IsExcelInstalled but not here.
                    excel64Installed = null != APPX_PACKAGE_PROPERTY.FirstOrDefault(IsExcelAppxPackageInstalledFor64bitOs);
                }

                return excel64Installed.Value;
            }
        }

        /// <summary>
        /// Checks if this appx package is installed for 32-bit environment at office section.
        /// </summary>
        /// <param name="package">Package.</param>
        /// <returns></returns>
        static bool IsExcelAppxPackageInstalledFor32bitOs(string package)
        {
            // Passes false, so the lookup reads the 32-bit registry view.
            return RegistryInstallRootHasExcel(package, false);
        }

        /// <summary>
        /// Checks if this appx package is installed for 64-bit environment at office section.
        /// </summary>
        /// <param name="package">Package.</param>
        /// <returns></returns>
        static bool IsExcelAppxPackageInstalledFor64bitOs(string package)
        {
            // Passes true, so the lookup reads the 64-bit registry view.
            return RegistryInstallRootHasExcel(package, true);
        }

        /// <summary>
        /// Checks if the install root registered in the Office section contains excel.exe.
        /// </summary>
        /// <param name="regValue">Registry location. </param>
        /// <param name="aIs64Bit">True reads the 64-bit registry view, false the 32-bit one.</param>
        /// <returns>True / False </returns>
        static bool RegistryInstallRootHasExcel(string regValue, bool aIs64Bit)
        {
            // Each name becomes an Office subkey: "Excel.Application" gives
            // SOFTWARE\Microsoft\Office\Excel.Application\Common\InstallRoot, read under HKLM.
            string regKey = string.Format(@"SOFTWARE\Microsoft\Office\{0}\Common\InstallRoot", regValue);

            // Checking for the Path value first means a missing key or value gives false without
            // any string being read.
            if (RegistryUtil.RegValueExists(aIs64Bit, RegistryRootKeys.HKLM, regKey, "Path"))
            {
                string path = RegistryUtil.GetRegValueString(aIs64Bit, RegistryRootKeys.HKLM, regKey, "Path");

                // The registered folder must actually contain excel.exe, so a key pointing at a
                // folder without it gives false. Nothing here catches exceptions, so a failure in
                // the registry or path calls reaches the property that asked.
                return System.IO.File.Exists(Path.Combine(path, "excel.exe"));
            }

            return false;
        }
    }
}
