namespace BRANELOR.Cyrarex.Util
{
    public static class Constants
    {
        /// <summary>
        /// The product's key under HKEY_LOCAL_MACHINE, ending in a backslash so that subkey names
        /// can follow it.
        /// </summary>
        public const string BaseKey = @"Software\Privemex Connect Solutions\Cyrarex\";

        /// <summary>
        /// DWORD value under BaseKey's MachinePreferences; 1 marks a client machine.
        /// </summary>
        public const string ClientIndicator = "IsClient";
    }
}
