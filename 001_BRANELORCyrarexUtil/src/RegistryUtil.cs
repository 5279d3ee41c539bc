/*
 * Wraps the Win32 registry API through P/Invoke so that callers can check, read, write, list and
 * delete keys and values in either the 64-bit or the 32-bit registry view. Each public method
 * builds an access mask from GetWin64RegAccess plus the rights it needs, opens a handle under the
 * chosen root, calls the query or change function, and closes every handle it opened in a finally
 * block. Failures are not thrown to the caller; they go to DebugReport or DebugReportException and
 * come back as false, an empty list, null or a MinValue sentinel. The typed value getters all
 * share GetRegValue, which hands back an unmanaged buffer that each getter frees itself.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// A static-only helper whose one field is a constant, so separate calls share no state beyond
    /// the registry itself.
    /// </summary>
    public class RegistryUtil
    {
        /// <summary>
        /// Capacity in characters given to RegEnumValue for each value name; GetRegValueNames
        /// passes this size again on every call.
        /// </summary>
        public const int MAX_REG_VALUE_NAME_LEN = 32767;
        #region "VISTA/WIN7 Usage Primitives"

        /// <summary>
        /// Each import returns the Win32 status code as its result, 0 on success. The methods below
        /// compare that value directly and never read the last error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegOpenKeyEx(UIntPtr hKey, String lpSubKey, int ulOptions, Win32.WIN32_RegistryAccess samDesired, out UIntPtr phkResult);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCreateKeyEx(UIntPtr hKey, String lpSubKey, int Reserved, IntPtr lpClass, Win32.WIN32_RegistryOptions dwOptions, Win32.WIN32_RegistryAccess samDesired, IntPtr lpSecurityAttributes, out UIntPtr phkResult, out Win32.WIN32_RegistryDispositions lpdwDisposition);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCloseKey(UIntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegDeleteKeyEx(UIntPtr hKey, String lpSubKey, Win32.WIN32_RegistryAccess samDesired, int Reserved);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegDeleteValue(UIntPtr hKey, String lpValueName);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegQueryInfoKey(UIntPtr hKey, IntPtr lpClass, ref int lpcchClass, IntPtr lpReserved, out int lpcSubKeys, out int lpcbMaxSubKeyLen, out int lpcbMaxClassLen, out int lpcValues, out int lpcbMaxValueNameLen, out int lpcbMaxValueLen, IntPtr lpcbSecurityDescriptor, IntPtr lpftLastWriteTime);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegQueryValueEx(UIntPtr hKey, String lpValueName, int lpReserved, ref RegistryValueKind lpType, IntPtr lpData, ref int lpcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegEnumKeyEx(UIntPtr hKey, int dwIndex, StringBuilder lpName, ref int lpcbName, IntPtr lpdwReserved, IntPtr lpClass, ref int lpcbClass, IntPtr lpftLastWriteTime);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegEnumValue(UIntPtr hKey, int dwIndex, StringBuilder lpValueName, ref int lpcbValueName, IntPtr lpReserved, ref RegistryValueKind lpType, IntPtr lpData, ref int lpcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegSetValueEx(UIntPtr hKey, String lpValueName, IntPtr Reserved, RegistryValueKind dwType, IntPtr lpData, int cbData);

        #endregion

        /// <summary>
        /// Returns true only when the key opens for reading in the chosen view. A missing key
        /// returns false without a report, while other errors such as access denied are reported
        /// and also return false, so false does not prove the key is absent.
        /// </summary>
        public static bool RegKeyExists(bool is64Bit, RegistryRootKeys root, string keyPath)
        {
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                Win32.WIN32_RegistryAccess access = GetWin64RegAccess(is64Bit) | Win32.WIN32_RegistryAccess.KEY_READ;

                // The root enum's numeric value is passed as the predefined handle of the hive,
                // and keyPath is taken relative to it.
                int result = RegOpenKeyEx(new UIntPtr((uint)root), keyPath, 0, access, out hKey);

                if (0 == result)
                    return true;
                else if ((int)Win32.WIN32_ErrorCodes.ERROR_FILE_NOT_FOUND != result)
                    DebugReport("Error opening key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
            }
            catch (Exception e)
            {
                DebugReportException(e, "CheckKeyValueExists failed");
            }
            finally
            {
                if (UIntPtr.Zero != hKey)
                    RegCloseKey(hKey);
            }
            return false;
        }

        /// <summary>
        /// Tests for a value by querying it with a null data pointer, which asks only for its type
        /// and size, so the data is never copied. A null or empty valueName queries the key's
        /// default value.
        /// </summary>
        public static bool RegValueExists(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName)
        {
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                Win32.WIN32_RegistryAccess access = GetWin64RegAccess(is64Bit) | Win32.WIN32_RegistryAccess.KEY_READ;
                int cbData = 0;
                RegistryValueKind regType = RegistryValueKind.Unknown;

                int result = RegOpenKeyEx(new UIntPtr((uint)root), keyPath, 0, access, out hKey);
                if (0 == result)
                {
                    result = RegQueryValueEx(hKey, valueName, 0, ref regType, IntPtr.Zero, ref cbData);
                    if (0 == result)
                        return true;
                    else if ((int)Win32.WIN32_ErrorCodes.ERROR_FILE_NOT_FOUND != result)
                        DebugReport("Error querying value {0} of key {1}\\{2}: {3}", valueName, root, keyPath, GetSystemMessageForWinError(result));
                }
                else if ((int)Win32.WIN32_ErrorCodes.ERROR_FILE_NOT_FOUND != result)
                    DebugReport("Error opening key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
            }
            catch (Exception e)
            {
                DebugReportException(e, "CheckKeyValueExists failed");
            }
            finally
            {
                if (UIntPtr.Zero != hKey)
                    RegCloseKey(hKey);
            }
            return false;
        }

        /// <summary>
        /// Only a DWORD equal to exactly 1 reads as true. A value of 0 or 2, a missing value, or a
        /// value of another type (for which GetRegValueInt returns Int32.MinValue) all read as
        /// false.
        /// </summary>
        public static bool GetRegValueBool(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName)
        {
            return 1 == GetRegValueInt(is64Bit, root, keyPath, valueName);
        }

        /// <summary>
        /// Returns the DWORD value, or Int32.MinValue when the value is missing, unreadable or not
        /// a DWORD, so a stored Int32.MinValue looks the same as a failure. For example, a REG_SZ
        /// value "5" yields Int32.MinValue, not 5.
        /// </summary>
        public static int GetRegValueInt(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName)
        {
            IntPtr data = IntPtr.Zero;
            RegistryValueKind dataType = RegistryValueKind.Unknown;
            try
            {
                // GetRegValue allocates the buffer, and the finally below frees it on every path,
                // including the early return of the read value.
                data = GetRegValue(is64Bit, root, keyPath, valueName, ref dataType);

                if (dataType == RegistryValueKind.DWord)
                {
                    return Marshal.ReadInt32(data);
                }
            }
            catch (Exception e)
            {
                DebugReportException(e, "GetKeyValue failed");
            }
            finally
            {
                if (IntPtr.Zero != data)
                    Marshal.FreeHGlobal(data);
            }
            return Int32.MinValue;
        }

        /// <summary>
        /// Follows the same pattern as GetRegValueInt for QWORD data, with Int64.MinValue as the
        /// failure sentinel. A DWORD value is not widened; it also yields the sentinel.
        /// </summary>
        public static long GetRegValueLong(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName)
        {
            IntPtr data = IntPtr.Zero;
            RegistryValueKind dataType = RegistryValueKind.Unknown;
            try
            {
                data = GetRegValue(is64Bit, root, keyPath, valueName, ref dataType);

                if (dataType == RegistryValueKind.QWord)
                {
                    return Marshal.ReadInt64(data);
                }
            }
            catch (Exception e)
            {
                DebugReportException(e, "GetKeyValue failed");
            }
            finally
            {
                if (IntPtr.Zero != data)
                    Marshal.FreeHGlobal(data);
            }
            return Int64.MinValue;
        }

        /// <summary>
        /// Reads REG_SZ data as ANSI bytes up to the first null. It returns null on any failure and
        /// for every other kind, including expandable and multi-string values.
        /// </summary>
        public static string GetRegValueString(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName)
        {
            IntPtr data = IntPtr.Zero;
            RegistryValueKind dataType = RegistryValueKind.Unknown;
            try
            {
                data = GetRegValue(is64Bit, root, keyPath, valueName, ref dataType);

                if (dataType == RegistryValueKind.String)
                {
                    // The extra null byte that GetRegValue appends keeps this read inside the
                    // buffer even when the stored data has no terminator.
                    return Marshal.PtrToStringAnsi(data);
                }
            }
            catch (Exception e)
            {
                DebugReportException(e, "GetKeyValue failed");
            }
            finally
            {
                if (IntPtr.Zero != data)
                    Marshal.FreeHGlobal(data);
            }
            return null;

        }

        /// <summary>
        /// Returns an unmanaged buffer allocated with AllocHGlobal, and the caller must free it.
        /// Returns IntPtr.Zero when the key or value cannot be read. dataType is Unknown when the
        /// read of the data fails. This method has no catch, so exceptions reach the caller's
        /// handler.
        /// </summary>
        private static IntPtr GetRegValue(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName, ref RegistryValueKind dataType)
        {
            UIntPtr hKey = UIntPtr.Zero;
            IntPtr data = IntPtr.Zero;
            try
            {
                Win32.WIN32_RegistryAccess access = GetWin64RegAccess(is64Bit) | Win32.WIN32_RegistryAccess.KEY_READ;

                int result = RegOpenKeyEx(new UIntPtr((uint)root), keyPath, 0, access, out hKey);
                if (0 == result)
                {
                    int dataSize = 0;
                    // First pass: a null data pointer makes the call report only the value's size
                    // in dataSize and its type in dataType, without copying any data.
                    result = RegQueryValueEx(hKey, valueName, 0, ref dataType, IntPtr.Zero, ref dataSize);
                    if (0 == result)
                    {
                        // Second pass: allocate the reported size plus a null, so a string stored
                        // without its terminator still ends, and read the data into it.
                        data = Marshal.AllocHGlobal(dataSize + 1);
                        // Writes the guard null one past the data. For a 4-byte DWORD the buffer
                        // is 5 bytes long and byte 4 is set to zero.
                        Marshal.WriteByte(data, dataSize, 0);
                        // The second pass copies the data and updates dataSize to the number of
                        // bytes written. If the value has grown since the first pass, the buffer
                        // is too small and this call fails.
                        result = RegQueryValueEx(hKey, valueName, 0, ref dataType, data, ref dataSize);
                        if (0 != result)
                        {
                            // Unknown tells the typed getters not to interpret the buffer. The
                            // buffer is still allocated and is returned so that they can free it.
                            dataType = RegistryValueKind.Unknown;
                            DebugReport("Error querying value {0} of key {1}\\{2}: {3}", valueName, root, keyPath, GetSystemMessageForWinError(result));
                        }
                    }
                    else
                        DebugReport("Error querying value {0} of key {1}\\{2}: {3}", valueName, root, keyPath, GetSystemMessageForWinError(result));
                }
                else
                    DebugReport("Error opening key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
            }
            finally
            {
                if (UIntPtr.Zero != hKey)
                    RegCloseKey(hKey);
            }
            return data;
        }


        /// <summary>
        /// Booleans are stored as DWORD 1 or 0, which is the form GetRegValueBool reads back.
        /// </summary>
        public static bool SetRegValue(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName, bool value)
        {
            return SetRegValue(is64Bit, root, keyPath, valueName, value ? 1 : 0, RegistryValueKind.DWord);
        }
        public static bool SetRegValue(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName, int value)
        {
            return SetRegValue(is64Bit, root, keyPath, valueName, value, RegistryValueKind.DWord);
        }
        public static bool SetRegValue(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName, long value)
        {
            return SetRegValue(is64Bit, root, keyPath, valueName, value, RegistryValueKind.QWord);
        }
        public static bool SetRegValue(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName, string value)
        {
            return SetRegValue(is64Bit, root, keyPath, valueName, value, RegistryValueKind.String);
        }
        /// <summary>
        /// Shared writer for the public overloads. It opens the root hive with write access in the
        /// chosen view, opens or creates keyPath under it, copies value into an unmanaged buffer of
        /// the matching size, and sets the value. RegCreateKeyEx also creates any missing parent
        /// keys. An existing value of the same name is overwritten whatever its previous type.
        /// </summary>
        private static bool SetRegValue(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName, object value, RegistryValueKind valueType)
        {
            UIntPtr rootKey = UIntPtr.Zero;
            UIntPtr hKey = UIntPtr.Zero;
            Win32.WIN32_RegistryAccess access;
            Win32.WIN32_RegistryDispositions dispos;
            int result;
            try
            {
                access = GetWin64RegAccess(is64Bit) | Win32.WIN32_RegistryAccess.KEY_WRITE;
                // An empty subkey opens a new handle to the root itself with the view flag
                // applied. The open and create calls below use that handle as their parent.
                result = RegOpenKeyEx(new UIntPtr((uint)root), String.Empty, 0, access, out rootKey);
                if (0 == result)
                {
                    result = RegOpenKeyEx(rootKey, keyPath, 0, access, out hKey);
                    // Only a missing key leads to creation. Any other open error keeps its code
                    // and is reported below as a create error.
                    if ((int)Win32.WIN32_ErrorCodes.ERROR_FILE_NOT_FOUND == result)
                    {
                        dispos = Win32.WIN32_RegistryDispositions.Unknown;
                        result = RegCreateKeyEx(rootKey, keyPath, 0, IntPtr.Zero, Win32.WIN32_RegistryOptions.NonVolatile, access, IntPtr.Zero, out hKey, out dispos);
                    }
                    if (0 == result)
                    {
                        int dataSize = 0;
                        IntPtr data = IntPtr.Zero;
                        // The switch covers the three kinds that the public overloads pass in, and
                        // each unboxing cast matches the type its overload boxed; for example, the
                        // long overload pairs a boxed long with QWord.
                        switch (valueType)
                        {
                            case RegistryValueKind.String:
                                // The ANSI bytes of the string plus the terminating null. For
                                // example, "abc" is stored as 4 bytes.
                                dataSize = Encoding.Default.GetByteCount((string)value) + 1; //Needed space in bytes
                                // Allocates the ANSI copy of the string together with its
                                // terminating null. The copy is freed after RegSetValueEx, like
                                // the numeric buffers.
                                data = Marshal.StringToHGlobalAnsi((string)value);
                                break;
                            case RegistryValueKind.DWord:
                                // Numeric data is written in native byte order into a new buffer:
                                // 4 bytes for a DWORD and 8 bytes for a QWORD.
                                dataSize = Marshal.SizeOf(typeof(int)); //Needed space in bytes
                                data = Marshal.AllocHGlobal(dataSize);
                                Marshal.WriteInt32(data, (int)value);
                                break;
                            case RegistryValueKind.QWord:
                                dataSize = Marshal.SizeOf(typeof(long));
                                data = Marshal.AllocHGlobal(dataSize);
                                Marshal.WriteInt64(data, (long)value);
                                break;
                        }

                        result = RegSetValueEx(hKey, valueName, IntPtr.Zero, valueType, data, dataSize);
                        // The buffer can be freed right after the call because RegSetValueEx
                        // copies the data into the registry.
                        Marshal.FreeHGlobal(data);
                        if (0 == result)
                            return true;
                        else
                            DebugReport("Error adding registry value {0} to {1}\\{2}: {3}", valueName, root, keyPath, GetSystemMessageForWinError(result));
                    }
                    else
                        DebugReport("Error creating key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
                }
                else
                    DebugReport("Error opening root key \\{0}: {1}", root, GetSystemMessageForWinError(result));
            }
            catch (Exception e)
            {
                DebugReportException(e, "CreateKeyValue failed");
            }
            finally
            {
                // The two handles are checked and closed separately, since creating the key can
                // fail after the root has already opened.
                if (UIntPtr.Zero != rootKey)
                    RegCloseKey(rootKey);
                if (UIntPtr.Zero != hKey)
                    RegCloseKey(hKey);
            }
            return false;
        }

        /// <summary>
        /// Lists the value names under keyPath, read by index from 0 up to the count that
        /// RegQueryInfoKey reports. The result is an empty list, never null, when the key is
        /// missing or any error occurs. A name that fails to enumerate is skipped and the rest are
        /// still collected. The default value, if it is set, appears as an empty string.
        /// </summary>
        public static List<string> GetRegValueNames(bool is64Bit, RegistryRootKeys root, string keyPath)
        {
            UIntPtr hKey = UIntPtr.Zero;
            List<string> keyNames = new List<string>();
            try
            {
                Win32.WIN32_RegistryAccess access = GetWin64RegAccess(is64Bit) | Win32.WIN32_RegistryAccess.KEY_READ;

                int result = RegOpenKeyEx(new UIntPtr((uint)root), keyPath, 0, access, out hKey);

                if (0 == result)
                {
                    int cchClass = 0;           // class string length 
                    int cSubKeys;               // number of subkeys 
                    int cbMaxSubKey;            // longest subkey size 
                    int cbMaxClass;             // longest class string 
                    int cValues;                // number of values for key 
                    int cbMaxValue;             // longest value name 
                    int cbMaxValueData;         // longest value data 

                    // Only the counts are used from this call: cValues bounds the loop here and
                    // cSubKeys bounds it in GetRegSubKeyNames. No class buffer is passed.
                    result = RegQueryInfoKey(hKey,
                        IntPtr.Zero,
                        ref cchClass,
                        IntPtr.Zero,
                        out cSubKeys,
                        out cbMaxSubKey,
                        out cbMaxClass,
                        out cValues,
                        out cbMaxValue,
                        out cbMaxValueData,
                        IntPtr.Zero,
                        IntPtr.Zero);
                    if (0 == result)
                    {
                        int cbValueName = MAX_REG_VALUE_NAME_LEN;
                        StringBuilder valueName = new StringBuilder(cbValueName);
                        RegistryValueKind valueType = RegistryValueKind.Unknown;
                        int valueDataBytes = 0;
                        // cValues is a snapshot. If values are removed during the loop, the later
                        // indexes fail, are reported and are skipped.
                        for (int valueIndex = 0; valueIndex < cValues; valueIndex++)
                        {
                            // The builder and cbValueName are both reset on every pass because
                            // RegEnumValue overwrites the size with the length it wrote. Without
                            // the reset, one short name would shrink the buffer size for every
                            // later call.
                            valueName.Remove(0, valueName.Length);
                            cbValueName = MAX_REG_VALUE_NAME_LEN;
                            result = RegEnumValue(hKey, valueIndex, valueName, ref cbValueName, IntPtr.Zero, ref valueType, IntPtr.Zero, ref valueDataBytes);
                            if (0 == result)
                            {
                                string valueNameStr = valueName.ToString();
                                // Keeps each name once, in the order of the enumeration indexes.
                                if (!keyNames.Contains(valueNameStr))
                                    keyNames.Add(valueNameStr);
                            }
                            else
                                DebugReport("Error enumerating value for key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
                        }
                    }
                    else
                        DebugReport("Error querying number of subkeys for key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
                }
                else
                    DebugReport("Error opening key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
            }
            catch (Exception e)
            {
                DebugReportException(e, "GetKeyValueNames failed");
            }
            finally
            {
                if (UIntPtr.Zero != hKey)
                    RegCloseKey(hKey);
            }
            return keyNames;
        }
        /// <summary>
        /// Lists the immediate subkey names of keyPath. When keyPath is left null, the root hive
        /// itself is opened and its top-level keys are listed. Errors are handled as in
        /// GetRegValueNames, so the result is an empty list rather than null.
        /// </summary>
        public static List<string> GetRegSubKeyNames(bool is64Bit, RegistryRootKeys root, string keyPath = null)
        {
            UIntPtr hKey = UIntPtr.Zero;
            List<string> keyNames = new List<string>();
            try
            {
                Win32.WIN32_RegistryAccess access = GetWin64RegAccess(is64Bit) | Win32.WIN32_RegistryAccess.KEY_READ;

                int result = RegOpenKeyEx(new UIntPtr((uint)root), keyPath, 0, access, out hKey);

                if (0 == result)
                {
                    int cchClass = 0;           // class string length 
                    int cSubKeys;               // number of subkeys 
                    int cbMaxSubKey;            // longest subkey size 
                    int cbMaxClass;             // longest class string 
                    int cValues;                // number of values for key 
                    int cbMaxValue;             // longest value name 
                    int cbMaxValueData;         // longest value data 

                    result = RegQueryInfoKey(hKey,
                        IntPtr.Zero,
                        ref cchClass,
                        IntPtr.Zero,
                        out cSubKeys,
                        out cbMaxSubKey,
                        out cbMaxClass,
                        out cValues,
                        out cbMaxValue,
                        out cbMaxValueData,
                        IntPtr.Zero,
                        IntPtr.Zero);
                    if (0 == result)
                    {
                        // cbMaxSubKey is the length in characters of the longest subkey name,
                        // without its null, so one more character is needed; a longest name of 8
                        // characters needs a buffer of 9.
                        int cbName = cbMaxSubKey + 1;
                        StringBuilder keyName = new StringBuilder(cbName);
                        for (int subKeyIndex = 0; subKeyIndex < cSubKeys; subKeyIndex++)
                        {
                            keyName.Remove(0, keyName.Length);
                            // Reset on every pass because RegEnumKeyEx overwrites cbName with the
                            // length of the name it returned.
                            cbName = cbMaxSubKey + 1;
                            result = RegEnumKeyEx(hKey, subKeyIndex, keyName, ref cbName, IntPtr.Zero, IntPtr.Zero, ref cchClass, IntPtr.Zero);
                            if (0 == result)
                            {
                                string keyNameStr = keyName.ToString();
                                if (!keyNames.Contains(keyNameStr))
                                    keyNames.Add(keyNameStr);
                            }
                            else
                                DebugReport("Error enumerating subkey for key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
                        }
                    }
                    else
                        DebugReport("Error querying number of subkeys for key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
                }
                else
                    DebugReport("Error opening key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
            }
            catch (Exception e)
            {
                DebugReportException(e, "GetSubKeyNames failed");
            }
            finally
            {
                if (UIntPtr.Zero != hKey)
                    RegCloseKey(hKey);
            }
            return keyNames;
        }

        /// <summary>
        /// Creates keyPath and any missing parent keys under the root in the chosen view. It also
        /// returns true when the key already existed, because RegCreateKeyEx opens an existing key
        /// and the disposition is not examined.
        /// </summary>
        public static bool CreateRegKey(bool is64Bit, RegistryRootKeys root, string keyPath)
        {
            UIntPtr rootKey = UIntPtr.Zero;
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                Win32.WIN32_RegistryAccess access = GetWin64RegAccess(is64Bit) | Win32.WIN32_RegistryAccess.KEY_WRITE;

                int result = RegOpenKeyEx(new UIntPtr((uint)root), String.Empty, 0, access, out rootKey);
                if (0 == result)
                {
                    Win32.WIN32_RegistryDispositions dispos = Win32.WIN32_RegistryDispositions.Unknown;
                    result = RegCreateKeyEx(rootKey, keyPath, 0, IntPtr.Zero, Win32.WIN32_RegistryOptions.NonVolatile, access, IntPtr.Zero, out hKey, out dispos);
                    if (0 == result)
                        return true;
                    else
                        DebugReport("Error creating key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
                }
                else
                    DebugReport("Error opening root key \\{0}: {1}", root, GetSystemMessageForWinError(result));
            }
            catch (Exception e)
            {
                DebugReportException(e, "CreateRegKey failed");
            }
            finally
            {
                if (UIntPtr.Zero != rootKey)
                    RegCloseKey(rootKey);
                if (UIntPtr.Zero != hKey)
                    RegCloseKey(hKey);
            }
            return false;
        }

        /// <summary>
        /// Deletes keyPath with all its subkeys, depth first: each child is removed by a recursive
        /// call before the key itself, because RegDeleteKeyEx removes only a key that has no
        /// subkeys. For A with child B, which has child C, the order is A\B\C, then A\B, then A.
        /// </summary>
        public static bool DeleteRegKey(bool is64Bit, RegistryRootKeys root, string keyPath)
        {
            bool retVal = true;
            List<string> subKeys = RegistryUtil.GetRegSubKeyNames(is64Bit, root, keyPath);
            foreach (string key in subKeys)
            {
                // The &= lets every child be tried while still remembering any failure. If one
                // child fails, retVal stays false and the parent is not deleted.
                retVal &= DeleteRegKey(is64Bit, root, string.Format(@"{0}\{1}", keyPath, key));
            }

            if (retVal)
            {

                // RegDeleteKeyEx takes the view flag in its own samDesired argument, so this same
                // mask, including the WOW64 bit, decides which view's key is removed.
                Win32.WIN32_RegistryAccess access = GetWin64RegAccess(is64Bit) | Win32.WIN32_RegistryAccess.DELETE | Win32.WIN32_RegistryAccess.KEY_SET_VALUE;
                UIntPtr rootKey = UIntPtr.Zero;
                try
                {
                    int result = RegOpenKeyEx(new UIntPtr((uint)root), String.Empty, 0, access, out rootKey);
                    if (0 == result)
                    {
                        result = RegDeleteKeyEx(rootKey, keyPath, access, 0);
                        // A key that is already gone counts as deleted, so repeated deletes of the
                        // same key succeed.
                        if (0 == result || (int)Win32.WIN32_ErrorCodes.ERROR_FILE_NOT_FOUND == result)
                            return true;
                        else
                            DebugReport("Error deleting key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
                    }
                    else
                    {
                        if ((int)Win32.WIN32_ErrorCodes.ERROR_FILE_NOT_FOUND == result)
                            return true;
                        DebugReport("Error opening root key \\{0}: {1}", root, GetSystemMessageForWinError(result));
                    }
                }
                catch (Exception e)
                {
                    DebugReportException(e, "DeleteRegKey failed");
                }
                finally
                {
                    if (UIntPtr.Zero != rootKey)
                        RegCloseKey(rootKey);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Removes one value. A missing key and a missing value both count as success, so calling
        /// it again returns true. The handle named rootKey is the key at keyPath itself, not the
        /// hive.
        /// </summary>
        public static bool DeleteRegValue(bool is64Bit, RegistryRootKeys root, string keyPath, string valueName)
        {
            Win32.WIN32_RegistryAccess access = GetWin64RegAccess(is64Bit) | Win32.WIN32_RegistryAccess.DELETE | Win32.WIN32_RegistryAccess.KEY_SET_VALUE;
            UIntPtr rootKey = UIntPtr.Zero;
            try
            {
                int result = RegOpenKeyEx(new UIntPtr((uint)root), keyPath, 0, access, out rootKey);
                if (0 == result)
                {
                    result = RegDeleteValue(rootKey, valueName);
                    if (0 == result || (int)Win32.WIN32_ErrorCodes.ERROR_FILE_NOT_FOUND == result)
                        return true;
                    else
                        DebugReport("Error deleting value {0} of key {1}\\{2}: {3}", valueName, root, keyPath, GetSystemMessageForWinError(result));
                }
                else
                {
                    if ((int)Win32.WIN32_ErrorCodes.ERROR_FILE_NOT_FOUND == result)
                        return true;
                    DebugReport("Error opening key {0}\\{1}: {2}", root, keyPath, GetSystemMessageForWinError(result));
                }
            }
            catch (Exception e)
            {
                DebugReportException(e, "DeleteRegValue failed");
            }
            finally
            {
                if (UIntPtr.Zero != rootKey)
                    RegCloseKey(rootKey);
            }
            return false;
        }

        #region "Registry Helpers"

        /// <summary>
        /// Builds report text from a Win32 status code: the code in brackets, followed by the
        /// system's message for that code.
        /// </summary>
        private static string GetSystemMessageForWinError(int winError)
        {
            Win32Exception exceptionError = new Win32Exception(winError);
            return String.Format("[{0}] {1}", exceptionError.NativeErrorCode, exceptionError.Message);
        }

        /// <summary>
        /// Chooses the registry view flag. On a 64-bit OS, is64Bit picks the 64-bit or the 32-bit
        /// view explicitly, whatever the bitness of the process. On a 32-bit OS there is only one
        /// view, so no flag is added and is64Bit is ignored.
        /// </summary>
        private static Win32.WIN32_RegistryAccess GetWin64RegAccess(bool is64Bit)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                if (is64Bit)
                    return Win32.WIN32_RegistryAccess.KEY_WOW64_64KEY;
                return Win32.WIN32_RegistryAccess.KEY_WOW64_32KEY;
            }
            return Win32.WIN32_RegistryAccess.NONE;
        }

        #endregion

        /// <summary>
        /// Hook for debug messages; currently discards them
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="values">A list of params to use as format placeholders in the message</param>
        public static void DebugReport(string message, params object[] values)
        {
        }

        /// <summary>
        /// Hook for exceptions and error messages; currently discards them
        /// </summary>
        /// <param name="e">The exception to log</param>
        /// <param name="message">The message to log</param>
        /// <param name="values">A list of params to use as format placeholders in the message</param>
        public static void DebugReportException(Exception e, string message, params object[] values)
        {
        }
    }

}
