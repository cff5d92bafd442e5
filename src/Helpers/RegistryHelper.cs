/*
 * Reads the product's install state from the Windows registry. Versions and application paths come
 * from SOFTWARE\<ORGANIZATION>\<PRODUCT> under HKLM for machine installs and HKCU for user
 * installs. IsPerUserInstalled instead scans the current user's Uninstall entries for a matching
 * display name. Missing keys and values come back as empty strings or false rather than
 * exceptions.
 */
using System;
using Microsoft.Win32;
using winBundle.Core;

namespace winBundle.Helpers
{
    public class RegistryHelper
    {
        /// <summary>
        /// Built once when the type is first used. If that happens before SharedData.Init, the
        /// organization and product segments are empty and no lookups will match.
        /// </summary>
        private static readonly string _productRegistryPath = "SOFTWARE\\" + SharedData.ORGANIZATION + "\\" + SharedData.PRODUCT + "\\";
        private static readonly string _uninstallRegistryPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private static readonly string _updateVersionValue = "UpdateVersion";
        private static readonly string _displayVersionValue = "DisplayVersion";
        private static readonly string _displayNameValue = "DisplayName";
        private static readonly string _applicationPathValue = "ApplicationPath";

        /// <summary>
        /// Returns an empty string when the value is missing or is not a string.
        /// </summary>
        private static string GetValue(RegistryKey subkey, string name)
        {
            string? value = subkey.GetValue(name) as string;
            if (value != null)
            {
                return value;
            }
            return string.Empty;
        }

        private static string GetApplicationPath(RegistryKey? registryKey)
        {
            if (registryKey == null)
            {
                return string.Empty;
            }
            // Non-string values are turned into text with ToString, so a DWORD value still yields
            // a string.
            var applicationPath = registryKey.GetValue(_applicationPathValue);
            if (applicationPath != null)
            {
                return applicationPath.ToString();
            }
            return string.Empty;
        }

        private static string GetVersion(RegistryKey? registryKey)
        {
            if (registryKey == null)
            {
                return string.Empty;
            }
            // The version is stored under UpdateVersion. An empty result is what
            // AppManager.CheckVersion treats as not installed.
            var versionValue = registryKey.GetValue(_updateVersionValue);
            if (versionValue != null)
            {
                return versionValue.ToString();
            }
            return string.Empty;
        }
             
        public static string GetPerMachineApplicationPath()
        {
            using RegistryKey? key = Registry.LocalMachine.OpenSubKey(_productRegistryPath);
            return GetApplicationPath(key);
        }

        public static string GetPerUserApplicationPath()
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(_productRegistryPath);
            return GetApplicationPath(key);
        }

        public static string GetPerMachineVersion()
        {
            using RegistryKey? key = Registry.LocalMachine.OpenSubKey(_productRegistryPath);
            return GetVersion(key);
        }

        public static string GetPerUserVersion()
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(_productRegistryPath);
            return GetVersion(key);
        }

        /// <summary>
        /// Returns true at the first Uninstall entry whose DisplayName exactly equals PRODUCT; the
        /// comparison is case-sensitive. Any registry error is logged and reported as false.
        /// </summary>
        public static bool IsPerUserInstalled()
        {
            try
            {
                // This explicitly opens the 64-bit registry view of HKCU.
                using (RegistryKey? key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(_uninstallRegistryPath))
                {
                    if (key == null)
                    {
                        LoggerProvider.Logger.Log("Registry key not found: " + _uninstallRegistryPath + ".");
                        return false;
                    }

                    LoggerProvider.Logger.Log("Checking product: " + SharedData.PRODUCT);

                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        using RegistryKey? subKey = key.OpenSubKey(subKeyName);
                        if (subKey != null)
                        {
                            // DisplayVersion is read only for the log message; it plays no part in
                            // the match.
                            string displayVersion = GetValue(subKey, _displayVersionValue);
                            string displayNameValue = GetValue(subKey, _displayNameValue);
                            if (displayNameValue == SharedData.PRODUCT)
                            {
                                LoggerProvider.Logger.Log("Adding version " + displayVersion + " (" + subKeyName + ") in the product list ");
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LoggerProvider.Logger.Log("Error on populating the product list: " + ex.Message);
                return false;
            }
        }

    }
}
