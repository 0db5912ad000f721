/*
 * Downloads files over HTTP into a local directory and probes remote files with HEAD requests,
 * logging most failures instead of throwing them. DownloadFiles checks once that the internet is
 * reachable, then calls DownloadFile for each URI and collects one HttpFileDownloadInfo per slot.
 * DownloadFile sends a GET, optionally with If-Modified-Since, streams the body to disk in
 * 1024-byte blocks and records the outcome as an HTTP status code, using ExpectationFailed for
 * local and transfer failures. The If-Modified-Since date is kept in m_lastModified, which the
 * overloads taking a date set and which then stays in effect for later downloads on the same
 * instance. DateLastModified and CheckFile share the user agent and timeout but never read that
 * date.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using Evritra.EvritraPatchUtility.Util;
using Evritra.EvritraPatchUtility.Util.Logging;
using Evritra.EvritraPatchUtility.Exceptions;


namespace Evritra.EvritraPatchUtility.BackgroundWorkers
{
    class HttpFileDownloader
    {
        /// <summary>
        /// Sent as the User-Agent header on every request when it is non-empty; otherwise the
        /// framework default is left in place.
        /// </summary>
        string m_strUserAgent;
        /// <summary>
        /// Applies to each individual stream read or write, not to the connection attempt or the
        /// whole transfer, so a slow but steady download can run longer than 120 seconds.
        /// </summary>
        readonly int m_readWriteTimeOut = 120 * 1000; // ready write timeout, 120 seconds

        /// <summary>
        /// Null means requests carry no If-Modified-Since header. The date-taking overloads set it
        /// and nothing resets it, so a date passed once carries over into later DownloadFile calls
        /// on this instance.
        /// </summary>
        private Nullable<DateTime> m_lastModified = null;


        public HttpFileDownloader(string strUserAgent)
        {
            this.m_strUserAgent = strUserAgent;
        }


        /// <summary>
        /// Download multiple Files using HTTP
        /// </summary>
        /// <param name="uris">This is an array where each one of the entries must be a Fully Qualified URL to a file</param>
        /// <param name="downloadDir"></param>
        /// <exception cref="System.ArgumentNullException">Triggered when either the uris array is null or the downloadDir string is null</exception>
        /// <returns>An array of HttpFileDownloadInfo Objects with each one of the elements' results of the download</returns>
        public HttpFileDownloadInfo[] DownloadFiles(Uri[] uris, string downloadDir)
        {
            // Stays null when the reachability check fails or throws, so callers get null rather
            // than an array in that case.
            HttpFileDownloadInfo[] dlList = null;

            if (uris == null)
            {
                throw new ArgumentNullException("uris", "The parameter uris is null");
            }


            if (downloadDir == null)
            {
                throw new ArgumentNullException("downloadDir", "The parameter downloadDir is null");

            }

            try
            {
                if (NetTools.IsInternetAvailable("patches.example"))
                {
                    dlList = new HttpFileDownloadInfo[uris.Length];

                    // Slots line up with uris by index; a null URI leaves its slot null.
                    for (int i = 0; i < uris.Length; i++)
                    {
                        try
                        {
                            if (uris[i] != null)
                            {
                                dlList[i] = DownloadFile(uris[i], downloadDir, true);
                            }
                        }
                        catch (Exception e)
                        {
                            // Only exceptions that escape DownloadFile reach here, chiefly
                            // ConnectionFailureException for connect or name-resolution failures;
                            // the slot is set to null and the loop moves on to the next URI.
                            EventLogger.WriteException(String.Format("Exception occurred while HttpFileDownloader downloading files. Error message: {0}", e.Message));
                            dlList[i] = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.WriteError(String.Format("HttpFileDownloader download failed: {0}", ex.Message));
            }

            return (dlList);
        }

        /// <summary>
        /// Download multiple Files using HTTP
        /// </summary>
        /// <param name="uris">This is an array where each one of the entries must be a Fully Qualified URL to a file</param>
        /// <param name="lastModified"></param>
        /// <param name="downloadDir"></param>
        /// <exception cref="System.ArgumentNullException">Triggered when lastModified is null, or when either the uris array is null or the downloadDir string is null</exception>
        /// <returns>An array of HttpFileDownloadInfo Objects with each one of the elements' results of the download</returns>
        public HttpFileDownloadInfo[] DownloadFiles(Uri[] uris, Nullable<DateTime> lastModified, string downloadDir)
        {
            // Checked before the shared date is stored, so a rejected call leaves m_lastModified
            // as it was.
            if (lastModified == null)
            {
                throw new ArgumentNullException("lastModified", "The parameter lastModified is null");
            }

            m_lastModified = lastModified;

            return (DownloadFiles(uris, downloadDir));
        }

        /// <summary>
        /// Unlike the batch overload, this one accepts a null lastModified, which clears the shared
        /// date so the request goes out unconditionally.
        /// </summary>
        public HttpFileDownloadInfo DownloadFile(Uri uri, Nullable<DateTime> lastModified, string downloadDir, bool deleteExsitingFile)
        {
            this.m_lastModified = lastModified;
            return (DownloadFile(uri, downloadDir, deleteExsitingFile));
        }

        /// <summary>
        /// Returns an info object even when the download fails, so callers must inspect HttpStatus.
        /// Only null arguments and connect or name-resolution failures throw.
        /// </summary>
        public HttpFileDownloadInfo DownloadFile(Uri uri, string downloadDir, bool deleteExsitingFile)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri", "The parameter uri is null");

            }

            if (downloadDir == null)
            {
                throw new ArgumentNullException("downloadDir", "The parameter downloadDir is null");
            }

            // An empty directory means the process current directory, resolved at call time.
            if (downloadDir == String.Empty)
            {
                downloadDir = Environment.CurrentDirectory;
            }

            HttpFileDownloadInfo fileInfo = null;
            HttpWebRequest req = null;
            HttpWebResponse resp = null;
            BinaryReader reader = null;
            BinaryWriter writer = null;
            int blockSize = 1024;
            byte[] buffer = new byte[blockSize + 1];
            long totalBytesRead = 0;
            int bytesRead;
            long ContentLength = 0;
            try
            {
                fileInfo = new HttpFileDownloadInfo();

                req = (HttpWebRequest)HttpWebRequest.Create(uri);

                // Redirects are followed, so the saved file name comes from the final response URI
                // below, not from the requested one.
                req.AllowAutoRedirect = true;
                req.ReadWriteTimeout = this.m_readWriteTimeOut;

                // for Incremental Downloader only
                if (this.m_lastModified != null)
                {
                    req.IfModifiedSince = (DateTime)this.m_lastModified;
                }
                if (!String.IsNullOrEmpty(this.m_strUserAgent)) req.UserAgent = this.m_strUserAgent;

                resp = (HttpWebResponse)req.GetResponse();

                if (resp != null)
                {
                    fileInfo.DateLastModified = resp.LastModified.ToUniversalTime();
                    fileInfo.DownloadDir = downloadDir;
                    // Provisional value; the length check further down may replace it.
                    fileInfo.HttpStatus = resp.StatusCode;

                    // Getting the File Name
                    String[] fileNameTokens = null;
                    // Example: a final path of /files/v2/setup.exe splits into files, v2 and
                    // setup.exe, and the last token, setup.exe, becomes the file name. A path of
                    // just / yields no tokens, so the indexing below throws and the general catch
                    // records ExpectationFailed.
                    fileNameTokens = resp.ResponseUri.AbsolutePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                    if (fileNameTokens == null)
                    {
                        throw new InvalidDataException("The FileName tokens from the ResponseUri.AbsolutePath are Null");
                    }

                    fileInfo.FileName = fileNameTokens[fileNameTokens.Length - 1];

                    // Making sure the directory exists
                    if (!Directory.Exists(downloadDir))
                    {
                        Directory.CreateDirectory(fileInfo.DownloadDir);
                    }

                    if (fileInfo.FileName == null || fileInfo.FileName.Length == 0)
                    {
                        throw new InvalidDataException("No File Name Could be obtained from the URL " + uri.AbsoluteUri);
                    }

                    // Without this deletion, an existing file makes the CreateNew open below throw
                    // IOException, which is recorded as ExpectationFailed and leaves the old file
                    // untouched.
                    if (deleteExsitingFile && File.Exists(fileInfo.AbsoulteFileName))
                    {
                        File.Delete(fileInfo.AbsoulteFileName);
                    }

                    ContentLength = resp.ContentLength;
                    // Writing the actual file

                    reader = new BinaryReader(resp.GetResponseStream(), System.Text.Encoding.Default);
                    writer = new BinaryWriter(new FileStream(fileInfo.AbsoulteFileName, FileMode.CreateNew,
                                                                          FileAccess.Write, FileShare.None));

                    // Each pass reads up to blockSize bytes; the loop ends when Read returns 0 at
                    // the end of the stream.
                    bytesRead = reader.Read(buffer, 0, blockSize);
                    while (bytesRead > 0)
                    {
                        totalBytesRead += bytesRead;
                        writer.Write(buffer, 0, bytesRead);
                        bytesRead = reader.Read(buffer, 0, blockSize);
                    }

                    // A body shorter than its Content-Length fails like a read error; an unknown
                    // length (-1) counts as complete.
                    if (ContentLength == totalBytesRead || ContentLength == -1)
                    {
                        fileInfo.HttpStatus = resp.StatusCode;
                    }
                    else
                    {
                        fileInfo.HttpStatus = HttpStatusCode.ExpectationFailed;
                    }
                }

            }
            catch (WebException e)
            {
                EventLogger.WriteException(String.Format("HttpFileDownloader failed to download the file \"{0}\". Error message: {1}", uri.ToString(), e.Message));

                // These are rethrown as ConnectionFailureException, so DownloadFiles logs them and
                // leaves that slot null instead of returning an info object.
                if (e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    throw new ConnectionFailureException();
                }

                HttpWebResponse errResp;

                // A server reply with an error status, including 304 Not Modified for an
                // If-Modified-Since request, arrives here with a response whose status code is
                // stored; timeouts and other failures without a response become ExpectationFailed.
                errResp = (HttpWebResponse)e.Response;

                if (errResp != null)
                {
                    fileInfo.HttpStatus = errResp.StatusCode;
                    errResp.Close();
                }
                else
                {
                    fileInfo.HttpStatus = HttpStatusCode.ExpectationFailed;
                }
            }
            catch (IOException e)
            {
                EventLogger.WriteException(String.Format("HttpFileDownloader failed to download the file \"{0}\". Error message: {1}", uri.ToString(), e.Message));
                // Covers disk errors while creating or writing the file, as well as reads that
                // fail partway through the stream.
                fileInfo.HttpStatus = HttpStatusCode.ExpectationFailed;
            }
            catch (Exception e)
            {
                EventLogger.WriteException(String.Format("HttpFileDownloader failed to download the file \"{0}\". Error message: {1}", uri.ToString(), e.Message));
                fileInfo.HttpStatus = HttpStatusCode.ExpectationFailed;
            }
            finally
            {
                // Both streams and the response are closed in finally, so a partial file and the
                // connection are released even after an error. A partial file is not deleted.
                if (reader != null)
                {
                    reader.Close();
                }

                if (resp != null)
                {
                    resp.Close();
                }

                if (writer != null)
                {
                    writer.Close();
                }
            }

            return (fileInfo);
        }

        /// <summary>
        /// Given an http uri object, it returns the last time it was updated on the server. Throws Argument Null Exception if the parameter uri is null
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public Nullable<DateTime> DateLastModified(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri", "The parameter uri is null");
            }

            // Checked before the try block, so this InvalidDataException reaches the caller
            // instead of being logged.
            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                throw new InvalidDataException("the uri object must follow the http protocol");
            }

            DateTime? modifiedDate;

            modifiedDate = null;

            HttpWebRequest req = null;
            HttpWebResponse resp = null;

            try
            {
                req = (HttpWebRequest)HttpWebRequest.Create(uri);

                req.AllowAutoRedirect = true;
                // HEAD fetches only the headers, so the Last-Modified date is read without
                // transferring the body.
                req.Method = "HEAD";
                req.ReadWriteTimeout = this.m_readWriteTimeOut;
                if (!String.IsNullOrEmpty(this.m_strUserAgent)) req.UserAgent = this.m_strUserAgent;
                resp = (HttpWebResponse)req.GetResponse();

                if (resp != null)
                {
                    // Converted to UTC, like the DateLastModified that DownloadFile stores, so the
                    // two values can be compared directly.
                    modifiedDate = resp.LastModified.ToUniversalTime();
                }
            }
            catch (System.Net.WebException e)
            {
                EventLogger.WriteException(String.Format("WebException in HttpFileDownloader.DateLastModified. Error message: {0}", e.Message));
                if (e.Response != null) e.Response.Close();
                // Any failure, including an error status from the server, yields null, so callers
                // cannot tell a missing file from an unreachable server.
                modifiedDate = null;
            }
            catch (Exception e)
            {
                EventLogger.WriteException(String.Format("Exception in HttpFileDownloader.DateLastModified. Error message: {0}", e.Message));
                modifiedDate = null;
            }
            finally
            {
                if (resp != null) resp.Close();
            }


            return (modifiedDate);
        }

        public Boolean CheckFile(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri", "The parameter uri is null");
            }
            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                throw new InvalidDataException("the uri object must follow the http protocol");
            }
            bool isfileExist = false;

            HttpWebRequest req = null;
            HttpWebResponse resp = null;

            try
            {

                req = (HttpWebRequest)HttpWebRequest.Create(uri);

                req.AllowAutoRedirect = true;
                req.Method = "HEAD";
                req.ReadWriteTimeout = this.m_readWriteTimeOut;

                if (!String.IsNullOrEmpty(this.m_strUserAgent))
                {
                    req.UserAgent = this.m_strUserAgent;
                }

                resp = (HttpWebResponse)req.GetResponse();

                // Only an exact 200 after redirects counts. Other success codes such as 204 return
                // false, and error statuses throw into the catch below, which also leaves the
                // result false.
                if (resp != null && resp.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    isfileExist = true;
                }
            }
            catch (System.Net.WebException e)
            {
                EventLogger.WriteException(String.Format("WebException in HttpFileDownloader.CheckFile. Error message: {0}", e.Message));
                // Closing the error response releases its connection; the result stays false.
                if (e.Response != null) e.Response.Close();
            }
            catch (Exception e)
            {
                EventLogger.WriteException(String.Format("Exception in HttpFileDownloader.CheckFile. Error message: {0}", e.Message));
            }
            finally
            {
                if (resp != null) resp.Close();
            }

            return isfileExist;
        }
    }
}
