using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvritraPatchUtility.Tests
{
    /// <summary>
    /// Gives each test a fresh temporary folder and removes it afterwards.
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        protected readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }

    internal static class Mono
    {
        /// <summary>
        /// Runs a built .exe of the test's folder under mono; returns its exit code as the program
        /// returned it (-1 comes back from the OS as 255).
        /// </summary>
        public static int Run(string exe, string eventLogStore, string arguments, out string output)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventLogStore;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (sbyte)process.ExitCode;
            }
        }
    }
}
