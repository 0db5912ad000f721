/*
 * Adjusts the process environment for the patch utility by applying a UI language override read
 * from the registry and by removing leftover extraction folders.
 */
using System;
using System.IO;
using System.Threading;
using Evritra.EvritraPatchUtility.LpuEnvironment.ConfigManager;
using Evritra.EvritraPatchUtility.Util;
using Microsoft.Win32;
using System.Globalization;
using Evritra.EvritraPatchUtility.Util.Logging;
using System.Xml.Serialization;

namespace Evritra.EvritraPatchUtility.LpuEnvironment
{
    class LpuEnvironmentManager
    {


        /// <summary>
        /// Only the calling thread's UI culture changes; other threads keep their own culture.
        /// </summary>
        public static void SetOverridingCurrentUICulture()
        {
            // if we can detect any overriding language setting in the registry, we set it for the LPU UI.
            string strRegKeyPath = @"Software\Evritra\LPU";
            string strOverridingCulture = "en-US";

            // The value comes from HKLM\Software\Evritra\LPU. Because it is an out parameter, the
            // en-US initializer is always overwritten and never acts as a fallback. When the value
            // is absent, the culture is left unchanged.
            if (RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, strRegKeyPath, "LanguageOverride", RegistryValueKind.String, out strOverridingCulture))
            {
                if (!strOverridingCulture.Equals(String.Empty))
                {
                    try
                    {
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(strOverridingCulture);
                    }
                    catch (System.ArgumentException e)
                    {
                        // An unrecognized culture name is logged and the current UI culture is
                        // kept.
                        EventLogger.WriteException(String.Format("The LanguageOverride setting \"{0}\" is not valid. Error message: {1}", strOverridingCulture, e.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Recursively deletes up to three ExtractFolder directories: under InstallDir, under
        /// CommonApplicationData in Evritra\LPU, and under ExecuteFolder. Any exception silently
        /// ends the whole cleanup, so a locked file in the first folder leaves the later folders in
        /// place.
        /// </summary>
        public static void CleanupExtractFolder()
        {
            try
            {
                string strGlobalAppDir = Path.Combine(ConfigManager.ConfigManager.ExecuteFolder, "ExtractFolder");
                string globalAppdata = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string strExtractAppDataPath = Path.Combine(globalAppdata, @"Evritra\LPU\ExtractFolder");

                if (Directory.Exists(ConfigManager.ConfigManager.InstallDir + @"\ExtractFolder"))
                {
                    Directory.Delete(ConfigManager.ConfigManager.InstallDir + @"\ExtractFolder",true);
                }
                if (Directory.Exists(strExtractAppDataPath))
                {                    
                    Directory.Delete(strExtractAppDataPath, true);
                }
                if (Directory.Exists(strGlobalAppDir))
                {
                    Directory.Delete(strGlobalAppDir, true);
                }
            }
            catch(Exception)
            {
            }
        }
    }
}
