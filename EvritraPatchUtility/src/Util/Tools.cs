/*
 * Sends a usage report about a patch attempt through a lazily created
 * OmnitureMetricCollectionAgent, swallowing every error so that reporting never interrupts the
 * caller.
 */
using System;
using Evritra.EvritraPatchUtility.LpuEnvironment.ConfigManager;
using Evritra.TVT.CustomerFeedbackSDK;
using Evritra.EvritraPatchUtility.Util.LocalMachine;
using System.Reflection;
using System.Net;

using Evritra.EvritraPatchUtility.LpuEnvironment;
using System.Windows.Forms;
using System.Drawing;
using Evritra.EvritraPatchUtility.Util.Logging;
using System.Management;
using System.Globalization;

namespace Evritra.EvritraPatchUtility.Util
{
	class Tools
	{
		/// <summary>
		/// Built on the first call that gets past the host check and then cached for the process,
		/// so system and culture details are captured only once.
		/// </summary>
		private static OmnitureMetricCollectionAgent m_MetricCollectionAgent = null;
		/// <summary>
		/// Joins six CrashInformation.CrashInfo entries with underscores, in the order 0, 1, 3, 4,
		/// 7, 6; like the agent, it is built only once.
		/// </summary>
		private static String m_Source = "";

		public static void LogWERActivity(Boolean patchExists, Boolean patchInstalled, String usercomment)
		{
			String Model = "";
			String BIOSVersion = "";
			String OSver = "";
			String OSbit = "";
			String OScountry = "unknown";
			String OSlanguage = "unknown";
			// For any failed or non-success outcome, the method first checks that the update host
			// resolves in DNS, and reports nothing if it does not. A fully successful run skips
			// this check.
			if((patchExists==false)||(patchInstalled==false)||(usercomment!="success"))
			{
				bool hostNotFound = false;
				try
				{
					Dns.GetHostEntry("patches.example");
				}
				catch
				{
					hostNotFound = true;
				}
				if (hostNotFound)
				{
					return;
				}
			}

			try
			{
				if (null == m_MetricCollectionAgent)
				{
					SystemInfo.GetSystemInformation(ref Model, ref BIOSVersion, ref OSver, ref OSbit);
					// Only two-part names are parsed: en-US gives language en and country US,
					// while zh-Hans-CN or the invariant culture leaves both as unknown.
					if (System.Globalization.CultureInfo.CurrentCulture.Name.Split('-').Length == 2)
					{
						OSlanguage = System.Globalization.CultureInfo.CurrentCulture.Name.Split('-')[0];
						OScountry = System.Globalization.CultureInfo.CurrentCulture.Name.Split('-')[1];
					}
					m_Source = CrashInformation.CrashInfo[0] + "_"
							  + CrashInformation.CrashInfo[1] + "_"
							  + CrashInformation.CrashInfo[3] + "_"
							  + CrashInformation.CrashInfo[4] + "_"
							  + CrashInformation.CrashInfo[7] + "_"
							  + CrashInformation.CrashInfo[6];
					// IntPtr.Size reflects the running process, so a 32-bit process on 64-bit
					// Windows reports itself as 32.
					if (IntPtr.Size == 4)  //Get the LPU Framework version, in 32 bit SO is 4, in 64 bit SO is 8
					{
						m_MetricCollectionAgent = new OmnitureMetricCollectionAgent("Evritra Patch Utility 32", Assembly.GetExecutingAssembly().GetName().Version.ToString(), Model, BIOSVersion, OSver, OSbit, OScountry, OSlanguage);
				}
					else
					{
						m_MetricCollectionAgent = new OmnitureMetricCollectionAgent("Evritra Patch Utility 64", Assembly.GetExecutingAssembly().GetName().Version.ToString(), Model, BIOSVersion, OSver, OSbit, OScountry, OSlanguage);
					}
				}
				if (null != m_MetricCollectionAgent)
				{
					// Collection is enabled for this single call only and is switched off again
					// right after it.
					m_MetricCollectionAgent.DataCollectionAllowed = true;
					m_MetricCollectionAgent.LogWERActivity(m_Source, patchExists, patchInstalled, usercomment);
					m_MetricCollectionAgent.DataCollectionAllowed = false;// always set as false, only for sending.
				}
			}
			catch (Exception)
			{
				// do nothing
			}

		}
	}
}
