/*
 * Holds where one download was saved and what the server reported for it. AbsoulteFileName joins
 * DownloadDir and FileName with Path.Combine, so it needs both set.
 */
using System;
using System.IO;
using System.Net;

namespace Evritra.EvritraPatchUtility.BackgroundWorkers
{
    /// <summary>
    /// The result of one HttpFileDownloader download.
    /// </summary>
    class HttpFileDownloadInfo
    {
        public string FileName { get; set; }

        public string DownloadDir { get; set; }

        public DateTime DateLastModified { get; set; }

        public HttpStatusCode HttpStatus { get; set; }

        public string AbsoulteFileName
        {
            get { return Path.Combine(DownloadDir, FileName); }
        }
    }
}
