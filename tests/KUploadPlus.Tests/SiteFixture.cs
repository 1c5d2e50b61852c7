/*
 * Runs two copies of the demo site for the whole test class. The constructor climbs from the test
 * binaries to the folder holding serve.sh, writes the cancel page, then starts both servers and
 * blocks until each one answers. Dispose stops the servers and removes the page. Tests reach the
 * servers through the shared Client and the fixed URLs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace KUploadPlus.Tests
{
    /// <summary>
    /// Starts the site with serve.sh, as the README does, on 127.0.0.1 and on 127.0.0.2 (an address
    /// the licence does not cover), and puts a one-line page into it that cancels an upload.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:18089/";
        public const string UnlicensedUrl = "http://127.0.0.2:18090/";
        public readonly string Root;
        public readonly HttpClient Client = new HttpClient();
        private readonly Process[] sites;

        public SiteFixture()
        {
            Root = AppContext.BaseDirectory;
            // Walks up one parent directory at a time until it reaches the folder that holds
            // serve.sh.
            while (!File.Exists(Path.Combine(Root, "serve.sh")))
                Root = Path.GetDirectoryName(Root);
            File.WriteAllText(CancelPage, "<%@ Page Language=\"C#\" %><% new KFileUploadPlus.ProgressBar(Request.QueryString[\"guid\"]).CancelUpload(); %>");
            sites = new[] { Start(Url, 19089), Start(UnlicensedUrl, 19090) };
        }

        public string Site => Path.Combine(Root, "KUploadPlusDemo", "src");
        public string SavedFile => Path.Combine(Site, "KUploadPlusDemo", "test", "test.mp3");
        private string CancelPage => Path.Combine(Site, "CancelUpload.aspx");

        private Process Start(string url, int monoPort)
        {
            var info = new ProcessStartInfo("bash", Path.Combine(Root, "serve.sh"))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.Environment["KUPLOAD_LISTEN"] = new Uri(url).Authority;
            info.Environment["KUPLOAD_MONO_PORT"] = monoPort.ToString();
            var process = Process.Start(info);
            // Output is drained asynchronously so the server does not stall on a full pipe; the
            // lines are not kept.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Polls every half second, up to 240 times or about two minutes, until the upload page
            // answers with success; connection failures arrive as AggregateException from Result
            // and are retried.
            for (var tries = 0; tries < 240; tries++)
            {
                Thread.Sleep(500);
                try
                {
                    if (Client.GetAsync(url + "KUploadPlusDemo/BasicUploadCB.aspx").Result.IsSuccessStatusCode)
                        return process;
                }
                catch (AggregateException) { }
            }
            throw new TimeoutException("The site did not start at " + url);
        }

        public void Dispose()
        {
            foreach (var site in sites)
            {
                // Sends SIGTERM, then waits up to 30 seconds for each server to exit before the
                // page is deleted.
                Process.Start("kill", "-TERM " + site.Id).WaitForExit();
                site.WaitForExit(30000);
            }
            File.Delete(CancelPage);
        }
    }
}
