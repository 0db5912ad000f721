/*
 * Shared test helpers: a small HTTP file server built on HttpListener, a base class that gives
 * each test a temp folder, and a launcher that runs built programs under mono. Parallel test runs
 * are disabled for the whole assembly. PatchServer answers requests on a background thread until
 * Dispose closes the listener, which makes GetContext throw and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvritraPatchUtility.Tests
{
    /// <summary>
    /// Serves the named files on 127.0.0.1 with a fixed Last-Modified date, answers HEAD, 404 for
    /// other names and 304 when If-Modified-Since is not before that date. "cut.exe" announces one
    /// byte more than it sends, then drops the connection.
    /// </summary>
    internal sealed class PatchServer : IDisposable
    {
        /// <summary>
        /// Fixed UTC date with whole seconds, so it survives the round trip through the
        /// second-precision Last-Modified header and compares equal afterwards.
        /// </summary>
        public static readonly DateTime Date = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
        private readonly HttpListener m_listener = new HttpListener();
        private readonly HashSet<string> m_files;
        public readonly int Port = FreePort();

        public PatchServer(params string[] files)
        {
            m_files = new HashSet<string>(files);
            m_listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_listener.Start();
            // A background thread so a server left running cannot keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public Uri Uri(string file)
        {
            // Serve matches only the last path segment, so the /patches/ prefix is never checked.
            return new Uri("http://127.0.0.1:" + Port + "/patches/" + file);
        }

        public static byte[] Content(string file)
        {
            return Encoding.ASCII.GetBytes("patch " + file);
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port, which is read back and released so a
        /// caller can bind it.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener makes GetContext throw, which ends the thread.
                try { context = m_listener.GetContext(); } catch (Exception) { return; }
                HttpListenerResponse response = context.Response;
                // Keeps only the last segment, e.g. /patches/a.exe gives a.exe.
                string file = Path.GetFileName(context.Request.Url.AbsolutePath);
                string since = context.Request.Headers["If-Modified-Since"];
                if (!m_files.Contains(file))
                {
                    response.StatusCode = 404;
                }
                else if (since != null && DateTime.Parse(since).ToUniversalTime() >= Date)
                {
                    // Gives 304 when If-Modified-Since is at or after Date; the header is
                    // converted to UTC before the comparison.
                    response.StatusCode = 304;
                }
                else
                {
                    byte[] body = Content(file);
                    // The "R" format gives the RFC 1123 form used by HTTP dates, always written as
                    // GMT.
                    response.Headers.Add("Last-Modified", Date.ToString("R"));
                    // For cut.exe the declared length is one more than the body, e.g. "patch
                    // cut.exe" is 13 bytes but 14 are announced.
                    response.ContentLength64 = body.Length + (file == "cut.exe" ? 1 : 0);
                    // HEAD gets the same headers, including Content-Length, but no body.
                    if (context.Request.HttpMethod != "HEAD")
                    {
                        response.OutputStream.Write(body, 0, body.Length);
                    }
                }
                if (file == "cut.exe")
                {
                    // Abort drops the connection instead of finishing the response, so the client
                    // sees the body end short of the announced length.
                    response.Abort();
                    continue;
                }
                response.Close();
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }

    /// <summary>
    /// Gives each test a fresh temporary folder and removes it afterwards.
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        /// <summary>
        /// A GUID name keeps each test's folder distinct; FullName gives its absolute path.
        /// </summary>
        protected readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            // Recursive delete removes whatever the test left in the folder.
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
            // The program is looked up beside the test assembly, so the built .exe files must be
            // there.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // Mono's local event-log type keeps logs as folders under the given path instead of
            // writing to the system log.
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventLogStore;
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full pipe cannot block the child
                // process.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Exit codes arrive as 0 to 255; the cast to sbyte turns 255 back into -1.
                return (sbyte)process.ExitCode;
            }
        }
    }
}
