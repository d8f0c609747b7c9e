/*
 * Tests fetching conf files over HTTP from a local HttpListener whose content the test sets
 * through the files dictionary. The constructor picks a free port and starts Serve on a background
 * task. Serve answers each request from files until the listener stops, and Dispose closes it.
 * Tests point AnalyzerResourcesRepository or HttpHelper at the url and check what lands in the
 * cache folder. This includes reuse of cached copies and behaviour after the server goes away.
 */
using ICDTextAnalyzers;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using UtilityClasses;
using Xunit;

namespace ICDTextAnalyzers.Tests
{
    /// <summary>
    /// Serves conf files from memory on 127.0.0.1, with Content-Length and a Last-Modified in the
    /// past, and 404 for anything else.
    /// </summary>
    public sealed class WebConfTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, byte[]> files = new();
        private readonly string url;
        private readonly string cache = Path.Combine(Path.GetTempPath(), "icdta-" + Guid.NewGuid().ToString("N"));

        public WebConfTests()
        {
            // Binding a TcpListener to port 0 lets the system choose a free port, which is read
            // and released before HttpListener takes it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(url);
            listener.Start();
            _ = Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once the listener is stopped or closed, and that ends the
                // loop.
                try { context = await listener.GetContextAsync(); } catch { return; }
                if (files.TryGetValue(context.Request.Url.AbsolutePath, out byte[] content))
                {
                    context.Response.ContentLength64 = content.Length;
                    // A fixed Last-Modified in the past makes any local copy written during the
                    // test newer than the server's file.
                    context.Response.Headers["Last-Modified"] = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToString("R");
                    await context.Response.OutputStream.WriteAsync(content);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Closing the response sends it, with status 404 when the path is unknown.
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();

        /// <summary>
        /// Stores the text as UTF-8 bytes under the request path that will serve it.
        /// </summary>
        private void Put(string path, string text) => files[path] = System.Text.Encoding.UTF8.GetBytes(text);

        [Fact]
        public async Task InitialiseFromAWebConfFolder()
        {
            Put("/conf/en/stopwords.txt", "the\nof");
            Put("/conf/en/_synonyms_nohyphen.txt", "copd => emphysema");
            var repository = new AnalyzerResourcesRepository();
            // The base url plus conf/ is the remote conf root. Files are downloaded into cache/en,
            // and a file the server lacks, such as synonyms_broader.txt, gets no local copy.
            await repository.InitializeAsync(url + "conf/", cache, "en");
            Assert.Equal(Path.Combine(cache, "en"), repository.LocalConfFolder);
            Assert.True(File.Exists(Path.Combine(cache, "en", "stopwords.txt")));
            Assert.False(File.Exists(Path.Combine(cache, "en", "synonyms_broader.txt")));
            // The stop words the and of are dropped, copd maps to emphysema and infections is
            // stemmed.
            Assert.Equal(new[] { "emphysema", "infect" }, repository.TokenizeAsList("the COPD of infections", "icdanalyzer"));
        }

        [Fact]
        public async Task DownloadsAreCachedAndZipsUnpacked()
        {
            Put("/a.txt", "abcd");
            Directory.CreateDirectory(cache);
            string local = Path.Combine(cache, "a.txt");
            Assert.Equal(HttpHelper.GetWebFileResult.Success, await HttpHelper.GetWebFileToLocalFolderAsync(url, cache, "a.txt"));
            Assert.Equal("abcd", File.ReadAllText(local));

            // Same length, Last-Modified before the copy: the copy is reused.
            File.WriteAllText(local, "wxyz");
            await HttpHelper.GetWebFileToLocalFolderAsync(url, cache, "a.txt");
            Assert.Equal("wxyz", File.ReadAllText(local));

            // Another length: downloaded again.
            Put("/a.txt", "abcdef");
            await HttpHelper.GetWebFileToLocalFolderAsync(url, cache, "a.txt");
            Assert.Equal("abcdef", File.ReadAllText(local));

            Assert.Equal(HttpHelper.GetWebFileResult.DoesNotExist, await HttpHelper.GetWebFileToLocalFolderAsync(url, cache, "missing.txt"));

            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(zip.CreateEntry("kk_KZ.aff").Open()))
                {
                    writer.Write("SET UTF-8");
                }
                // The zip bytes go straight into files, because Put would encode them as text.
                files["/stemmerResources.zip"] = stream.ToArray();
            }
            // The downloaded zip is unpacked into the cache folder, so its entry kk_KZ.aff appears
            // there.
            Assert.Equal(HttpHelper.GetWebFileResult.Success, await HttpHelper.GetWebFileToLocalFolderAsync(url, cache, "stemmerResources.zip"));
            Assert.Equal("SET UTF-8", File.ReadAllText(Path.Combine(cache, "kk_KZ.aff")));

            // A server that is gone still leaves the local copy usable.
            listener.Stop();
            // With the listener stopped, a file already cached still counts as Success, while one
            // never fetched gives Error rather than DoesNotExist.
            Assert.Equal(HttpHelper.GetWebFileResult.Success, await HttpHelper.GetWebFileToLocalFolderAsync(url, cache, "a.txt"));
            Assert.Equal(HttpHelper.GetWebFileResult.Error, await HttpHelper.GetWebFileToLocalFolderAsync(url, cache, "b.txt"));
        }
    }
}
