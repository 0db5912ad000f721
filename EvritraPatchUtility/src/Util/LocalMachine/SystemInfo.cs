using System;
using Microsoft.Win32;

namespace Evritra.EvritraPatchUtility.Util.LocalMachine
{
    class SystemInfo
    {
        /// <summary>
        /// Model and BIOS version come from the BIOS key of the registry and are left as given when
        /// absent; the OS version and bitness come from Environment.
        /// </summary>
        public static void GetSystemInformation(ref string model, ref string biosVersion, ref string osVersion, ref string osBit)
        {
            string strKeyPath = @"HARDWARE\DESCRIPTION\System\BIOS";
            string strValue;

            if (RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, strKeyPath, "SystemProductName", RegistryValueKind.String, out strValue))
            {
                model = strValue;
            }
            if (RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, strKeyPath, "BIOSVersion", RegistryValueKind.String, out strValue))
            {
                biosVersion = strValue;
            }
            osVersion = Environment.OSVersion.Version.ToString();
            osBit = Environment.Is64BitOperatingSystem ? "64" : "32";
        }
    }
}
