/*
 * Runs the event-log setup and uninstall programs under mono against a folder-based store in a
 * temp folder and checks what they leave there. Setup creates a folder for the log and its source,
 * and fails with -1 when the store path lies under a file. Uninstall succeeds once and returns 1
 * on a second run.
 */
using System.IO;
using Xunit;

namespace EvritraPatchUtility.Tests
{
    public class EventLogProgramTests : TempFolderTest
    {
        /// <summary>
        /// Log folder name expected inside the store; the source folder sits beneath it.
        /// </summary>
        private const string LogName = "Evritra-Evritra Patch Utility/Admin";
        private string m_output;

        [Fact]
        public void SetupRegistersTheSourceInItsLog()
        {
            string store = Path.Combine(Dir, "store");

            Assert.Equal(0, Mono.Run("LpuEventLogSetup.exe", store, "", out m_output));
            Assert.True(Directory.Exists(Path.Combine(store, LogName, "Evritra Patch Utility")));
        }

        [Fact]
        public void SetupFailsWhenTheStoreCannotBeWritten()
        {
            string file = Path.Combine(Dir, "file");
            // A plain file in the path makes the store impossible to create below it.
            File.WriteAllText(file, "");

            Assert.Equal(-1, Mono.Run("LpuEventLogSetup.exe", Path.Combine(file, "store"), "", out m_output));
        }

        [Fact]
        public void UninstallRemovesTheLogOnce()
        {
            string store = Path.Combine(Dir, "store");
            Mono.Run("LpuEventLogSetup.exe", store, "", out m_output);

            Assert.Equal(0, Mono.Run("LpuEventLogUninstall.exe", store, "", out m_output));
            Assert.False(Directory.Exists(Path.Combine(store, LogName)));
            Assert.Equal(1, Mono.Run("LpuEventLogUninstall.exe", store, "", out m_output));
        }
    }
}
