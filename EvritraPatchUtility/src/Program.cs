/*
 * Parses an optional --since date, a download folder and one or more http or https URLs. It then
 * reports for each URL whether the server has it and downloads them all, conditionally when a date
 * was given. It prints a line per result and sends one feedback report through
 * Tools.LogWERActivity. Argument errors return -1 before any request is made; otherwise the exit
 * code is 0 only when every download returned OK.
 */
using System;
using System.Globalization;
using System.Net;
using Evritra.EvritraPatchUtility.BackgroundWorkers;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Evritra.EvritraPatchUtility.Util;

namespace Evritra.EvritraPatchUtility
{
    internal class Program
    {
        private const string UserAgent = "Evritra Patch Utility";
        private const string Usage = "Usage: EvritraPatchUtility.exe [--since <date>] <downloadDir> <url> [<url> ...]";

        private static int Main(string[] args)
        {
            // Exit codes: 0 - every file downloaded; 1 - a file failed; -1 - wrong arguments
            LpuEnvironmentManager.SetOverridingCurrentUICulture();

            Nullable<DateTime> since = null;
            int first = 0;
            DateTime date;
            if (args.Length > 0 && args[0] == "--since")
            {
                // The date is read in invariant culture and taken as UTC when it carries no zone,
                // so a bare date means midnight UTC; a missing or unparsable value is an argument
                // error.
                if (args.Length < 2 || !DateTime.TryParse(args[1], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date))
                {
                    return WrongArguments();
                }
                since = date;
                // The folder and URLs then start at index 2 instead of 0.
                first = 2;
            }
            // At least a folder and one URL must remain, e.g. "--since X dir" has length 3, and 3
            // - 2 = 1 is rejected.
            if (args.Length - first < 2)
            {
                return WrongArguments();
            }
            string downloadDir = args[first];
            // URLs keep their argument order, so results[i] later pairs with uris[i].
            Uri[] uris = new Uri[args.Length - first - 1];
            for (int i = 0; i < uris.Length; i++)
            {
                // Relative URLs and other schemes such as ftp are rejected here, before any
                // network access.
                if (!Uri.TryCreate(args[first + 1 + i], UriKind.Absolute, out uris[i]) || (uris[i].Scheme != "http" && uris[i].Scheme != "https"))
                {
                    return WrongArguments();
                }
            }

            HttpFileDownloader downloader = new HttpFileDownloader(UserAgent);
            bool allFound = true;
            foreach (Uri uri in uris)
            {
                // The check only feeds the found flag and the printed line; every URL is
                // downloaded regardless of it.
                bool found = downloader.CheckFile(uri);
                allFound &= found;
                Console.WriteLine("{0}: {1}, last modified {2}", uri, found ? "found" : "not found", downloader.DateLastModified(uri));
            }

            // The code below reads a null array as the server being unreachable for the whole
            // batch, and a null entry as that one URL being unreachable.
            HttpFileDownloadInfo[] results = since == null ? downloader.DownloadFiles(uris, downloadDir) : downloader.DownloadFiles(uris, since, downloadDir);
            bool allDownloaded = results != null;
            if (results == null)
            {
                Console.WriteLine("The patch server cannot be reached.");
            }
            else
            {
                for (int i = 0; i < results.Length; i++)
                {
                    HttpFileDownloadInfo info = results[i];
                    // Only OK counts as downloaded, so NotModified from a --since run, NotFound or
                    // ExpectationFailed all lead to exit code 1.
                    bool downloaded = info != null && info.HttpStatus == HttpStatusCode.OK;
                    allDownloaded &= downloaded;
                    if (info == null)
                    {
                        Console.WriteLine("{0}: the patch server cannot be reached.", uris[i]);
                    }
                    else
                    {
                        // Falls back to the URL when FileName is null, and prints a save path only
                        // for OK results.
                        Console.WriteLine("{0}: {1}, server date {2}, saved to {3}", info.FileName ?? uris[i].ToString(), info.HttpStatus, info.DateLastModified, downloaded ? info.AbsoulteFileName : "-");
                    }
                }
            }

            // The feedback report goes out on every path past the argument checks, with comment
            // "success" only when all files were found and all were downloaded.
            Tools.LogWERActivity(allFound, allDownloaded, allFound && allDownloaded ? "success" : "download failed");
            // Extract folders are removed after both success and failure.
            LpuEnvironmentManager.CleanupExtractFolder();
            return allDownloaded ? 0 : 1;
        }

        private static int WrongArguments()
        {
            Console.WriteLine(Usage);
            return -1;
        }
    }
}
