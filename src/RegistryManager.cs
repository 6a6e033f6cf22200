using Microsoft.Win32;
using System;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Auto-startup entries: string values under HKCU\Software\Evritra\lva, the product key that
    /// Logger reads under HKLM.
    /// </summary>
    public static class RegistryManager
    {
        private const string ProductKey = @"Software\Evritra\lva";

        /// <summary>
        /// Returns defaultVal when the value is missing or cannot be read.
        /// </summary>
        public static string GetAutoStartup(string key, string defaultVal)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(ProductKey))
                {
                    var value = rk?.GetValue(key) as string;
                    if (value != null)
                    {
                        return value;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("RegistryManager", "GetAutoStartup", "Failed for {0}", e.Message);
            }
            return defaultVal;
        }

        public static void SetAutoStartup(string key, string value)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(ProductKey))
                {
                    rk.SetValue(key, value);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("RegistryManager", "SetAutoStartup", "Failed for {0}", e.Message);
            }
        }
    }
}
