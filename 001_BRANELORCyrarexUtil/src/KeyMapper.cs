/*
 * Translates WPF keys through user32 calls and classifies which keys edit text. GetCharFromKey
 * runs a fixed sequence: it converts the Key to a virtual-key code, takes a snapshot of the
 * current keyboard state, maps the virtual key to a scan code, then calls ToUnicode to produce the
 * character for the current layout. IsTextEditingKey is a separate fixed lookup with no native
 * calls.
 */
namespace BRANELOR.Cyrarex.Util
{
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Input;

    public static class KeyMapper
    {
        /// <summary>
        /// Writes up to cchBuff translated characters into pwszBuff and returns their count, -1 for
        /// a dead key, or 0 when the key has no translation.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ToUnicode")]
        public static extern int ToUnicode(
            uint wVirtKey,
            uint wScanCode,
            byte[] lpKeyState,
            [MarshalAs(UnmanagedType.LPWStr), Out]StringBuilder pwszBuff,
            int cchBuff,
            uint wFlags);

        [DllImport("user32.dll", EntryPoint = "GetKeyboardState")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll", EntryPoint = "MapVirtualKey")]
        public static extern uint MapVirtualKey(
            uint uCode,
            BRANELOR.Cyrarex.Util.Win32.WIN32_MapType uMapType);

        /// <summary>
        /// Returns the character the key would type with the current modifier and lock states, or a
        /// space when ToUnicode yields nothing, so a space is also returned for keys that produce
        /// no character.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            // The state array records which keys, including Shift and the lock keys, are down or
            // toggled; ToUnicode reads it, so Shift+A yields A rather than a.
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, Win32.WIN32_MapType.MAPVK_VK_TO_VSC);
            // The capacity of 2 is the buffer length passed to ToUnicode, enough for a surrogate
            // pair, but only the first character is used.
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            // -1 (a dead key such as an accent) and 0 (no character) keep the default space; a
            // count of 1 or more takes the first character written.
            switch (result)
            {
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }

                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }

            return ch;
        }

        /// <summary>
        /// True for keys that insert or delete text: Back, Space, Delete, the digit and letter
        /// keys, the numeric keypad digits and operators, and the OEM punctuation keys. Every other
        /// key, such as Enter, Tab, the arrows or the function keys, returns false.
        /// </summary>
        public static bool IsTextEditingKey(Key key)
        {
            switch (key)
            {
                case Key.Back:
                case Key.Space:
                case Key.Delete:
                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                case Key.A:
                case Key.B:
                case Key.C:
                case Key.D:
                case Key.E:
                case Key.F:
                case Key.G:
                case Key.H:
                case Key.I:
                case Key.J:
                case Key.K:
                case Key.L:
                case Key.M:
                case Key.N:
                case Key.O:
                case Key.P:
                case Key.Q:
                case Key.R:
                case Key.S:
                case Key.T:
                case Key.U:
                case Key.V:
                case Key.W:
                case Key.X:
                case Key.Y:
                case Key.Z:
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                case Key.Multiply:
                case Key.Add:
                case Key.Subtract:
                case Key.Decimal:
                case Key.Divide:
                case Key.Oem1:
                case Key.OemPlus:
                case Key.OemComma:
                case Key.OemMinus:
                case Key.OemPeriod:
                case Key.Oem2:
                case Key.Oem3:
                case Key.Oem4:
                case Key.Oem5:
                case Key.Oem6:
                case Key.Oem7:
                case Key.Oem8:
                case Key.Oem102:
                    return true;
            }

            return false;
        }
    }
}
