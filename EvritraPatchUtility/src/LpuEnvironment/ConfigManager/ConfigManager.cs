using System;
using System.IO;
using System.Reflection;
using Evritra.EvritraPatchUtility.Util;
using Microsoft.Win32;

namespace Evritra.EvritraPatchUtility.LpuEnvironment.ConfigManager
{
    class ConfigManager
    {
        /// <summary>
        /// The folder of the running program's .exe.
        /// </summary>
        public static string ExecuteFolder
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// The InstallDir value under HKLM Software\Evritra\LPU; ExecuteFolder when it is not there.
        /// </summary>
        public static string InstallDir
        {
            get
            {
                string strInstallDir;
                if (RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, @"Software\Evritra\LPU", "InstallDir", RegistryValueKind.String, out strInstallDir))
                {
                    return strInstallDir;
                }
                return ExecuteFolder;
            }
        }
    }
}
