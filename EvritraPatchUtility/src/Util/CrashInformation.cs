using System;
using System.Globalization;
using System.Reflection;
using Evritra.EvritraPatchUtility.Util.LocalMachine;

namespace Evritra.EvritraPatchUtility.Util
{
    class CrashInformation
    {
        /// <summary>
        /// Describes the running program and machine: [0] product name, [1] assembly version,
        /// [2] model, [3] BIOS version, [4] OS version, [5] OS bitness, [6] UI culture,
        /// [7] current culture.
        /// </summary>
        public static readonly string[] CrashInfo = CollectCrashInfo();

        private static string[] CollectCrashInfo()
        {
            string model = "";
            string biosVersion = "";
            string osVersion = "";
            string osBit = "";
            SystemInfo.GetSystemInformation(ref model, ref biosVersion, ref osVersion, ref osBit);
            return new string[]
            {
                "Evritra Patch Utility",
                Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                model,
                biosVersion,
                osVersion,
                osBit,
                CultureInfo.CurrentUICulture.Name,
                CultureInfo.CurrentCulture.Name
            };
        }
    }
}
