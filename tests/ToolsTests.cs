/*
 * Captures Console.Out around one Tools.LogWERActivity call and checks that exactly one feedback
 * line appears, with a source built from CrashInformation fields and the three arguments echoed
 * back. It depends on the feedback agent writing each allowed report to standard output.
 */
using System;
using System.IO;
using Evritra.EvritraPatchUtility.Util;
using Xunit;

namespace EvritraPatchUtility.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void LogWERActivitySendsOneFeedbackLine()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Tools.LogWERActivity(true, true, "success");
            }
            finally
            {
                // Restored in finally, so a failing call does not leave later tests writing into
                // the StringWriter.
                Console.SetOut(console);
            }

            string[] info = CrashInformation.CrashInfo;
            // The expected source joins product name, version, BIOS version, OS version, current
            // culture and UI culture with underscores, in that order; model and bitness are left
            // out.
            string source = String.Join("_", info[0], info[1], info[3], info[4], info[7], info[6]);
            string[] lines = output.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Single(lines);
            Assert.Contains("source=" + source + "; patchExists=True; patchInstalled=True; comment=success", lines[0]);
        }
    }
}
