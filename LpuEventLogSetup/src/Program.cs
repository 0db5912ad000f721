/*
 * Registers an event source for a named event log if it is absent, and reports through the exit
 * code whether it was created, already present, or failed.
 */
using System.Diagnostics;

namespace LpuEventLogSetup
{
    internal class Program
    {
        private const string Source = "Evritra Patch Utility";
        private const string LogName = "Evritra-Evritra Patch Utility/Admin";

        private static int Main(string[] args)
        {
            // Exit codes: 0 - created; 1 - already exists; -1 - error
            int exitCode = 1;
            try
            {
                // If the source is already registered, this block is skipped and exitCode keeps
                // its initial 1.
                if (!EventLog.SourceExists(Source))
                {
                    EventLog.CreateEventSource(Source, LogName);
                    exitCode = 0;
                }
            }
            catch
            {
                // Failures from either the existence check or the creation end up here.
                exitCode = -1;
            }
            return exitCode;
        }
    }
}
