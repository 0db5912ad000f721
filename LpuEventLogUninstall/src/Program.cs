/*
 * Removes an event source and a custom event log, reporting through the exit code whether the log
 * itself was deleted.
 */
using System.Diagnostics;

namespace LpuEventLogUninstall
{
    internal class Program
    {
        private const string Source = "Evritra Patch Utility";
        private const string LogName = "Evritra-Evritra Patch Utility/Admin";

        private static int Main(string[] args)
        {
            int rc = 1; // default = "not removed / did not exist"
            try
            {
                if (EventLog.SourceExists(Source))
                {
                    EventLog.DeleteEventSource(Source);
                }
                // Exit code 0 depends only on deleting the log, so removing the source while no
                // log exists still returns 1.
                if (EventLog.Exists(LogName))
                {
                    EventLog.Delete(LogName);
                    rc = 0; // removed
                }
            }
            catch
            {
                rc = -1; // genuine failure
            }
            return rc;
        }
    }
}
