// Stand-in for the maker's customer-feedback SDK (Evritra.TVT.CustomerFeedbackSDK). The real agent
// sends usage data to an analytics service that cannot be had here; this one writes each report it
// is allowed to send as one line to standard output.
using System;

namespace Evritra.TVT.CustomerFeedbackSDK
{
    public class OmnitureMetricCollectionAgent
    {
        private readonly string[] m_fields;

        public OmnitureMetricCollectionAgent(string applicationName, string applicationVersion, string model, string biosVersion, string osVersion, string osBit, string country, string language)
        {
            m_fields = new string[] { applicationName, applicationVersion, model, biosVersion, osVersion, osBit, country, language };
        }

        public bool DataCollectionAllowed { get; set; }

        public void LogWERActivity(string source, bool patchExists, bool patchInstalled, string userComment)
        {
            if (DataCollectionAllowed)
            {
                Console.WriteLine("WER activity: {0}; source={1}; patchExists={2}; patchInstalled={3}; comment={4}",
                    String.Join("; ", m_fields), source, patchExists, patchInstalled, userComment);
            }
        }
    }
}
