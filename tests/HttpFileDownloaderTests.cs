using System;
using System.IO;
using System.Net;
using Evritra.EvritraPatchUtility.BackgroundWorkers;
using Evritra.EvritraPatchUtility.Exceptions;
using Xunit;

namespace EvritraPatchUtility.Tests
{
    public class HttpFileDownloaderTests : TempFolderTest
    {
        private readonly HttpFileDownloader m_downloader = new HttpFileDownloader("Evritra Patch Utility");

        [Fact]
        public void DownloadFilesSavesEachFileAndKeepsNullSlots()
        {
            using (PatchServer server = new PatchServer("a.exe", "b.exe"))
            {
                // A null URL in the middle must yield a null slot at the same index, keeping
                // results aligned with the input.
                HttpFileDownloadInfo[] results = m_downloader.DownloadFiles(new Uri[] { server.Uri("a.exe"), null, server.Uri("b.exe") }, Dir);

                Assert.Equal(3, results.Length);
                Assert.Null(results[1]);
                foreach (int i in new int[] { 0, 2 })
                {
                    Assert.Equal(HttpStatusCode.OK, results[i].HttpStatus);
                    Assert.Equal(PatchServer.Date, results[i].DateLastModified);
                    // Last-Modified must come back as UTC, not converted to local time.
                    Assert.Equal(DateTimeKind.Utc, results[i].DateLastModified.Kind);
                    Assert.Equal(PatchServer.Content(results[i].FileName), File.ReadAllBytes(Path.Combine(Dir, results[i].FileName)));
                }
                Assert.Equal(new string[] { "a.exe", "b.exe" }, new string[] { results[0].FileName, results[2].FileName });
            }
        }

        [Fact]
        public void DownloadFileReportsFailuresAsStatus()
        {
            using (PatchServer server = new PatchServer("a.exe", "cut.exe"))
            {
                // cut.exe announces one byte more than it sends, and the short body is reported as
                // ExpectationFailed rather than OK.
                Assert.Equal(HttpStatusCode.ExpectationFailed, m_downloader.DownloadFile(server.Uri("cut.exe"), Dir, true).HttpStatus);
                Assert.Equal(HttpStatusCode.NotFound, m_downloader.DownloadFile(server.Uri("missing.exe"), Dir, true).HttpStatus);
                // Passing the server's own date as since makes it answer 304, because that date is
                // not before Last-Modified.
                Assert.Equal(HttpStatusCode.NotModified, m_downloader.DownloadFile(server.Uri("a.exe"), PatchServer.Date, Dir, true).HttpStatus);

                // With false as the last argument and a file of that name already present, the
                // result is ExpectationFailed and the existing file keeps its content.
                File.WriteAllText(Path.Combine(Dir, "a.exe"), "old");
                Assert.Equal(HttpStatusCode.ExpectationFailed, m_downloader.DownloadFile(server.Uri("a.exe"), null, Dir, false).HttpStatus);
                Assert.Equal("old", File.ReadAllText(Path.Combine(Dir, "a.exe")));
            }
        }

        [Fact]
        public void DownloadFileThrowsWhenNothingListens()
        {
            // FreePort hands back a port that was just released, so nothing should be listening on
            // it.
            Uri closed = new Uri("http://127.0.0.1:" + PatchServer.FreePort() + "/patches/a.exe");

            Assert.Throws<ConnectionFailureException>(() => m_downloader.DownloadFile(closed, Dir, true));
        }

        [Fact]
        public void CheckFileAndDateLastModifiedAskTheServer()
        {
            using (PatchServer server = new PatchServer("a.exe"))
            {
                Assert.True(m_downloader.CheckFile(server.Uri("a.exe")));
                Assert.Equal(PatchServer.Date, m_downloader.DateLastModified(server.Uri("a.exe")));
                Assert.False(m_downloader.CheckFile(server.Uri("missing.exe")));
                // For a missing file DateLastModified gives null rather than a default date.
                Assert.Null(m_downloader.DateLastModified(server.Uri("missing.exe")));
            }
            Uri ftp = new Uri("ftp://127.0.0.1/a.exe");
            Assert.Throws<InvalidDataException>(() => m_downloader.CheckFile(ftp));
            Assert.Throws<InvalidDataException>(() => m_downloader.DateLastModified(ftp));
        }
    }
}
