/*
 * Runs the built EvritraPatchUtility.exe under mono end to end. Two files from a PatchServer must
 * land in the temp folder with exit code 0 and a success feedback line, and an ftp URL must be
 * rejected with -1.
 */
using System.IO;
using Xunit;

namespace EvritraPatchUtility.Tests
{
    public class ProgramTests : TempFolderTest
    {
        [Fact]
        public void DownloadsTheGivenFilesAndSendsFeedback()
        {
            string output;
            using (PatchServer server = new PatchServer("a.exe", "b.exe"))
            {
                // The folder is quoted so a temp path containing spaces stays one argument.
                string arguments = "\"" + Dir + "\" " + server.Uri("a.exe") + " " + server.Uri("b.exe");
                Assert.Equal(0, Mono.Run("EvritraPatchUtility.exe", Path.Combine(Dir, "store"), arguments, out output));
            }
            Assert.Equal(PatchServer.Content("a.exe"), File.ReadAllBytes(Path.Combine(Dir, "a.exe")));
            Assert.Equal(PatchServer.Content("b.exe"), File.ReadAllBytes(Path.Combine(Dir, "b.exe")));
            Assert.Contains("patchExists=True; patchInstalled=True; comment=success", output);

            // The -1 survives the trip back through the process exit code because Mono.Run casts
            // that code to sbyte.
            Assert.Equal(-1, Mono.Run("EvritraPatchUtility.exe", Path.Combine(Dir, "store"), "\"" + Dir + "\" ftp://127.0.0.1/a.exe", out output));
        }
    }
}
