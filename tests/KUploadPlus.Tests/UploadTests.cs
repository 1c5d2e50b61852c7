/*
 * Drives the demo site over HTTP the way a browser would. Each upload first fetches the page and
 * copies its view state into a multipart body with a fixed boundary. It then posts that body to
 * BasicUploadCB.aspx under a guid and checks the text answer, the saved test.mp3 and the
 * WebForm2.aspx progress page. HeldContent stops a body halfway so a test can read progress, or
 * cancel, while the server is still receiving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace KUploadPlus.Tests
{
    public sealed class UploadTests : IClassFixture<SiteFixture>
    {
        private const string Boundary = "KUploadTestBoundary";
        private readonly SiteFixture site;

        public UploadTests(SiteFixture site)
        {
            this.site = site;
            // xUnit builds a new instance for every test, so each test starts with no saved file
            // and sees only its own upload.
            File.Delete(site.SavedFile);
        }

        [Fact]
        public async Task UploadSavesTheFileAndAnswersItsEncodedName()
        {
            // Pieces of the delimiter inside the file must reach the saved file wherever a chunk ends.
            var file = new byte[300000];
            new Random(1).NextBytes(file);
            // Each piece is CRLF, two dashes and the first 10 boundary characters: a prefix of the
            // delimiter but never a whole one. One is written every 997 bytes so the pieces
            // straddle the server's 8192-byte reads at varying offsets.
            var piece = Encoding.ASCII.GetBytes("\r\n--" + Boundary.Substring(0, 10));
            for (var at = 0; at + piece.Length < file.Length; at += 997)
                piece.CopyTo(file, at);

            var answer = await Upload(SiteFixture.Url, Guid.NewGuid().ToString("N"), file, "<b>song</b>.mp3");

            // The file name contains markup, so the answer must show it HTML-encoded.
            Assert.Equal("File &lt;b&gt;song&lt;/b&gt;.mp3 Uploaded", answer);
            Assert.Equal(file, File.ReadAllBytes(site.SavedFile));
        }

        [Fact]
        public async Task UploadWithNoFileChosenAnswersTheErrorAndSavesNothing()
        {
            // An empty filename makes the part read as an ordinary field, so no file is collected.
            var answer = await Upload(SiteFixture.Url, Guid.NewGuid().ToString("N"), new byte[0], "");

            Assert.Equal("No file was uploaded.", answer);
            Assert.False(File.Exists(site.SavedFile));
        }

        [Fact]
        public async Task UploadOutsideTheLicenceAnswersTheWarningAndSavesNothing()
        {
            var guid = Guid.NewGuid().ToString("N");
            var answer = await Upload(SiteFixture.UnlicensedUrl, guid, new byte[1000], "song.mp3");

            Assert.Contains("Invalid License!", answer);
            Assert.False(File.Exists(site.SavedFile));
            Assert.Contains("Invalid License!", await site.Client.GetStringAsync(SiteFixture.UnlicensedUrl + "Fileupload/WebForm2.aspx?guid=" + guid));
        }

        [Fact]
        public async Task FilesPageOpensAndButton1PostsBack()
        {
            var page = await site.Client.GetStringAsync(SiteFixture.Url + "KUploadPlusDemo/Files.aspx");
            // A postback carries the view state and event validation copied from the page just
            // fetched.
            var form = new FormUrlEncodedContent(new[]
            {
                HiddenField("__VIEWSTATE", page), HiddenField("__EVENTVALIDATION", page),
                new KeyValuePair<string, string>("Button1", "Button1"),
            });

            var response = await site.Client.PostAsync(SiteFixture.Url + "KUploadPlusDemo/Files.aspx", form);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("id=\"Button1\"", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ProgressPageFollowsTheUploadWhileItRuns()
        {
            var guid = Guid.NewGuid().ToString("N");
            // A guid with no upload behind it reads as 0 percent.
            Assert.Equal(0, Percentage(await site.Client.GetStringAsync(SiteFixture.Url + "Fileupload/WebForm2.aspx?guid=" + guid)));
            var (held, answer) = await HeldUpload(guid);

            // A value strictly between 0 and 100 shows progress is read mid-transfer; Total bytes
            // must match the full body length sent as Content-Length.
            var page = await WaitForProgress(guid, p => Percentage(p) > 0 && Percentage(p) < 100);
            Assert.Contains("Total bytes: " + held.Length, page);
            Assert.Contains("File: slow.mp3", page);
            // Releasing sends the second half of the body, so the post can finish.
            held.Release.SetResult();

            Assert.Equal("File slow.mp3 Uploaded", await answer);
            page = await WaitForProgress(guid, p => true);
            Assert.Equal(100, Percentage(page));
            Assert.Contains("Stage: Transfer completed...", page);
        }

        [Fact]
        public async Task CanceledUploadAnswersCanceledAndSavesNothing()
        {
            var guid = Guid.NewGuid().ToString("N");
            var (held, answer) = await HeldUpload(guid);
            await WaitForProgress(guid, p => Percentage(p) > 0);

            // Cancels while the body is held, so the server sees the Canceling status before it
            // reads further and the post answers Canceled.
            await site.Client.GetStringAsync(SiteFixture.Url + "CancelUpload.aspx?guid=" + guid);
            held.Release.SetResult();

            Assert.Equal("Canceled", await answer);
            Assert.Contains("Stage: Canceled", await WaitForProgress(guid, p => true));
            Assert.False(File.Exists(site.SavedFile));
        }

        private async Task<string> Upload(string url, string guid, byte[] file, string fileName)
        {
            var form = await UploadForm(url, guid, file, fileName);
            var response = await site.Client.PostAsync(url + "KUploadPlusDemo/BasicUploadCB.aspx?guid=" + guid, form);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// The upload page's form as a browser posts it, with the file in File1.
        /// </summary>
        private async Task<MultipartFormDataContent> UploadForm(string url, string guid, byte[] file, string fileName)
        {
            var page = await site.Client.GetStringAsync(url + "KUploadPlusDemo/BasicUploadCB.aspx?guid=" + guid);
            var form = new MultipartFormDataContent(Boundary);
            foreach (var field in new[] { HiddenField("__VIEWSTATE", page), HiddenField("__EVENTVALIDATION", page) })
                form.Add(new StringContent(field.Value), "\"" + field.Key + "\"");
            var content = new ByteArrayContent(file);
            // Added without validation so the filename goes in verbatim, even when it is empty or
            // holds angle brackets.
            content.Headers.TryAddWithoutValidation("Content-Disposition", "form-data; name=\"File1\"; filename=\"" + fileName + "\"");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(content);
            form.Add(new StringContent("Upload"), "\"Button1\"");
            return form;
        }

        /// <summary>
        /// Posts an upload of slow.mp3 whose body stops halfway until Release is set.
        /// </summary>
        private async Task<(HeldContent, Task<string>)> HeldUpload(string guid)
        {
            var form = await UploadForm(SiteFixture.Url, guid, new byte[400000], "slow.mp3");
            // The body is serialized up front and its Content-Type, which carries the boundary, is
            // copied, so HeldContent sends exact bytes of a known length.
            var held = new HeldContent(await form.ReadAsByteArrayAsync(), form.Headers.ContentType);
            var answer = site.Client.PostAsync(SiteFixture.Url + "KUploadPlusDemo/BasicUploadCB.aspx?guid=" + guid, held)
                .ContinueWith(response => response.Result.Content.ReadAsStringAsync()).Unwrap();
            return (held, answer);
        }

        private async Task<string> WaitForProgress(string guid, Func<string, bool> until)
        {
            // Polls for about 30 seconds, 150 tries 200 ms apart, and skips failed responses.
            for (var tries = 0; tries < 150; tries++)
            {
                var response = await site.Client.GetAsync(SiteFixture.Url + "Fileupload/WebForm2.aspx?guid=" + guid);
                var page = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode && until(page))
                    return page;
                await Task.Delay(200);
            }
            throw new TimeoutException("The progress page did not show the upload of " + guid);
        }

        private static int Percentage(string page) =>
            int.Parse(Regex.Match(page, "id=\"lblPerCentage\">(\\d+)<").Groups[1].Value);

        private static KeyValuePair<string, string> HiddenField(string field, string page) =>
            new(field, WebUtility.HtmlDecode(Regex.Match(page, "id=\"" + field + "\" value=\"([^\"]*)\"").Groups[1].Value));

        private sealed class HeldContent : HttpContent
        {
            private readonly byte[] body;
            public readonly TaskCompletionSource Release = new TaskCompletionSource();

            public HeldContent(byte[] body, MediaTypeHeaderValue type)
            {
                this.body = body;
                Headers.ContentType = type;
            }

            public int Length => body.Length;

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                // About half the body is written and flushed so the server receives and counts it,
                // then the write waits on Release.
                await stream.WriteAsync(body, 0, body.Length / 2);
                await stream.FlushAsync();
                await Release.Task;
                await stream.WriteAsync(body, body.Length / 2, body.Length - body.Length / 2);
            }

            /// <summary>
            /// A known length sends a Content-Length header rather than chunked encoding, and
            /// KRequestStream counts down from that header.
            /// </summary>
            protected override bool TryComputeLength(out long length)
            {
                length = body.Length;
                return true;
            }
        }
    }
}
