/*
 * Checks two LpuEnvironmentManager effects against real machine state. The first is the UI-culture
 * override read from the LanguageOverride value under HKLM Software\Evritra\LPU. The second is
 * removal of the ExtractFolder beside the executable and under common application data. Both tests
 * write to shared locations, so each one restores what it changed in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Evritra.EvritraPatchUtility.LpuEnvironment.ConfigManager;
using Microsoft.Win32;
using Xunit;

namespace EvritraPatchUtility.Tests
{
    public class LpuEnvironmentManagerTests
    {
        [Fact]
        public void LanguageOverrideSetsTheUICultureWhenValid()
        {
            // Saved so the thread's culture can be put back; otherwise the override would carry
            // into later tests on this thread.
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            // Creating this key needs write access to HKLM; afterwards only the value is removed
            // and the key itself stays.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Evritra\LPU");
            try
            {
                key.SetValue("LanguageOverride", "de-DE", RegistryValueKind.String);
                LpuEnvironmentManager.SetOverridingCurrentUICulture();
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);

                // An unknown culture name must be ignored, leaving the culture set by the previous
                // call.
                key.SetValue("LanguageOverride", "no such culture", RegistryValueKind.String);
                LpuEnvironmentManager.SetOverridingCurrentUICulture();
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
            }
            finally
            {
                // Passing false means no exception is thrown if the value is already gone.
                key.DeleteValue("LanguageOverride", false);
                key.Close();
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }

        [Fact]
        public void CleanupRemovesTheExtractFolders()
        {
            string evritra = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra");
            // Only an Evritra folder that this test created is deleted, so existing application
            // data is left alone.
            bool madeEvritra = !Directory.Exists(evritra);
            string[] folders = { Path.Combine(ConfigManager.ExecuteFolder, "ExtractFolder"), Path.Combine(evritra, "LPU", "ExtractFolder") };
            try
            {
                foreach (string folder in folders)
                {
                    // A file inside each folder checks that cleanup also removes folders that are
                    // not empty.
                    File.WriteAllText(Path.Combine(Directory.CreateDirectory(folder).FullName, "patch.exe"), "");
                }
                LpuEnvironmentManager.CleanupExtractFolder();
                Assert.False(Directory.Exists(folders[0]));
                Assert.False(Directory.Exists(folders[1]));
            }
            finally
            {
                if (madeEvritra && Directory.Exists(evritra))
                {
                    Directory.Delete(evritra, true);
                }
            }
        }
    }
}
