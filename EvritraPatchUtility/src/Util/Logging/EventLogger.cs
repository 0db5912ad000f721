using System;
using System.Diagnostics;

namespace Evritra.EvritraPatchUtility.Util.Logging
{
    /// <summary>
    /// Writes to the event log under the source that LpuEventLogSetup registers. Callers log from
    /// inside catch blocks, so a write that fails is dropped.
    /// </summary>
    class EventLogger
    {
        private const string Source = "Evritra Patch Utility";

        public static void WriteException(string message)
        {
            Write(message);
        }

        public static void WriteError(string message)
        {
            Write(message);
        }

        private static void Write(string message)
        {
            try
            {
                EventLog.WriteEntry(Source, message, EventLogEntryType.Error);
            }
            catch (Exception)
            {
            }
        }
    }
}
