using Microsoft.Win32;

namespace IXVEVO.BRCU.Utils
{
    /// <summary>
    /// Reads the settings kept under the program's registry key for the current user.
    /// </summary>
    public static class CommonUtils
    {
        private const string RegistryKeyPath = @"Software\IXVEVO\IXVEVO Battery Recall Utility";

        /// <summary>
        /// Returns "on" (in any case) when the test data file should be used in place of the device.
        /// </summary>
        public static string GetTestModeFromRegistry()
        {
            return GetRegistryValue("TestMode");
        }

        /// <summary>
        /// Returns a culture name such as "en-us" that overrides the UI culture.
        /// </summary>
        public static string GetTestLanguageFromRegistry()
        {
            return GetRegistryValue("TestLanguage");
        }

        /// <summary>
        /// Returns the full path of a local product image file.
        /// </summary>
        public static string GetProductImageFileFromRegistry()
        {
            return GetRegistryValue("ProductImageFile");
        }

        /// <summary>
        /// Returns the string value, or null when the key or the value is missing.
        /// </summary>
        private static string GetRegistryValue(string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                return key == null ? null : key.GetValue(valueName) as string;
            }
        }
    }
}
