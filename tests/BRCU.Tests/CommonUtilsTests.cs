/*
 * Checks that CommonUtils reads a value from the program's key in the current user's hive and
 * returns null for an absent value, by writing to the real registry of the machine that runs the
 * test.
 */
using IXVEVO.BRCU.Utils;
using Microsoft.Win32;
using Xunit;

namespace IXVEVO.BRCU.Tests
{
    public class CommonUtilsTests
    {
        private const string KeyPath = @"Software\IXVEVO\IXVEVO Battery Recall Utility";

        [Fact]
        public void TestModeIsReadFromTheProgramKeyAndAMissingValueIsNull()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue("TestMode", "on");
            }
            try
            {
                Assert.Equal("on", CommonUtils.GetTestModeFromRegistry());
                // This holds only if ProductImageFile is not already set under the key on the test
                // machine.
                Assert.Null(CommonUtils.GetProductImageFileFromRegistry());
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, true))
                {
                    key.DeleteValue("TestMode");
                }
            }
        }
    }
}
