/*
 * Integration tests that start the app's static web server through App and call it over real HTTP
 * with one shared client. They cover releasing and re-picking the port, serving the embedded page,
 * the /request and /response endpoints tied to OnRequest and OnResponse, and the /remote route
 * that fetches a base64-encoded URL with HEAD and byte ranges.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CymeTro.ConsoleHost;
using SimpleJSON;
using Xamarin.Forms;
using Xunit;

namespace CymeTro.Tests
{
    // WebServer is one static server, started through App as the host does.
    public class WebServerTests
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly App _app;

        /// <summary>
        /// Runs once, so the platform services are in place before the first App is built.
        /// </summary>
        static WebServerTests() => ConsolePlatformServices.Init();

        /// <summary>
        /// xUnit makes a new instance for each test, and App's constructor calls WebServer.Start,
        /// so each test begins with the server started.
        /// </summary>
        public WebServerTests() => _app = new App();

        /// <summary>
        /// Uri has no trailing slash, so every path given here starts with '/'.
        /// </summary>
        private static Task<HttpResponseMessage> GetAsync(string path) => Client.GetAsync(WebServer.Uri + path);

        private static async Task<(HttpStatusCode, string)> PostAsync(string path, string json)
        {
            using var response = await Client.PostAsync(WebServer.Uri + path, new StringContent(json));
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task StopFreesThePortAndStartSkipsAHeldOne()
        {
            var port = WebServer.Port;
            Assert.Equal($"http://127.0.0.1:{port}", WebServer.Uri);
            // The TcpListener can only start if Stop released the port. It then holds that port
            // while a new App restarts the server, which therefore has to choose another port.
            WebServer.Stop();
            var holder = new TcpListener(IPAddress.Loopback, port);
            holder.Start();
            new App();
            Assert.NotEqual(port, WebServer.Port);
            Assert.Equal(HttpStatusCode.OK, (await GetAsync("/")).StatusCode);
            holder.Stop();
        }

        [Fact]
        public async Task ServesThePageAndTheWebViewShowsIt()
        {
            // "/" is answered as index.html, hence the HTML content type.
            Assert.Equal("text/html", (await GetAsync("/")).Content.Headers.ContentType.MediaType);
            Assert.Contains("DeviceBackend.js", await (await GetAsync("/index.html")).Content.ReadAsStringAsync());
            Assert.Equal("application/javascript", (await GetAsync("/DeviceBackend.js")).Content.Headers.ContentType.MediaType);
            // A path with no embedded resource ends as 404.
            Assert.Equal(HttpStatusCode.NotFound, (await GetAsync("/missing.txt")).StatusCode);
            var webView = (WebView)((ContentPage)_app.MainPage).Content;
            Assert.Equal($"{WebServer.Uri}/index.html", ((UrlWebViewSource)webView.Source).Url);
        }

        [Fact]
        public async Task RequestAnswersWithTheHandlersResponseOrItsError()
        {
            WebServer.OnRequest = (request, response) =>
            {
                if ((string)request["command"] != "getUrl") throw new InvalidOperationException("unknown");
                response["url"] = "http://x";
                return Task.CompletedTask;
            };
            Assert.Equal((HttpStatusCode.OK, "{\"id\":7,\"data\":{\"ok\":true,\"url\":\"http://x\"}}"),
                await PostAsync("/request", "{\"id\": 7, \"data\": {\"command\": \"getUrl\"}}"));
            // An exception from the handler becomes a 500 reply whose data carries ok:false and
            // the exception's message.
            Assert.Equal((HttpStatusCode.InternalServerError, "{\"id\":8,\"data\":{\"ok\":false,\"message\":\"unknown\"}}"),
                await PostAsync("/request", "{\"id\":8,\"data\":{\"command\":\"x\"}}"));
        }

        [Fact]
        public async Task ResponseHandsThePayloadOn()
        {
            JSONObject received = null;
            WebServer.OnResponse = payload => received = payload;
            // /response answers 200 with an empty body and hands the whole posted object, id
            // included, to OnResponse.
            Assert.Equal((HttpStatusCode.OK, ""), await PostAsync("/response", "{\"id\":7,\"data\":{\"ok\":true}}"));
            Assert.Equal("{\"id\":7,\"data\":{\"ok\":true}}", received.ToString());
        }

        [Fact]
        public async Task RemoteFetchesASlowUrlWithHeadAndRanges()
        {
            // Binding port 0 lets the system pick a free port, which is released at once so the
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var remote = new HttpListener();
            remote.Prefixes.Add($"http://127.0.0.1:{port}/");
            remote.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var context = await remote.GetContextAsync();
                    // Half the file, then the rest after more than a second, as over a slow connection.
                    await context.Response.OutputStream.WriteAsync(Encoding.ASCII.GetBytes("01234"));
                    await Task.Delay(1100);
                    await context.Response.OutputStream.WriteAsync(Encoding.ASCII.GetBytes("56789"));
                    context.Response.Close();
                }
            });
            // A run of '~' encodes to "fn5+": the URL-safe form holds '-' instead.
            var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes($"http://127.0.0.1:{port}/~~~~~~.txt"));
            // Switches to the URL-safe alphabet and drops the '=' padding, the form that
            // Utils.Base64Decode restores.
            var path = "/remote/" + base64.Replace('+', '-').Replace('/', '_').TrimEnd('=');
            Assert.Contains('+', base64);

            using var get = await GetAsync(path);
            // The whole body arrives despite the pause between its halves.
            Assert.Equal("0123456789", await get.Content.ReadAsStringAsync());
            Assert.Equal("text/plain", get.Content.Headers.ContentType.MediaType);
            // HEAD reports the full length of 10 but sends no bytes.
            using var head = await Client.SendAsync(new HttpRequestMessage(HttpMethod.Head, WebServer.Uri + path));
            Assert.Equal(10, head.Content.Headers.ContentLength);
            Assert.Empty(await head.Content.ReadAsByteArrayAsync());
            // Range 2-4 is inclusive, so 4 - 2 + 1 = 3 bytes, "234", come back with status 206.
            var request = new HttpRequestMessage(HttpMethod.Get, WebServer.Uri + path) { Headers = { Range = new RangeHeaderValue(2, 4) } };
            using var range = await Client.SendAsync(request);
            Assert.Equal((HttpStatusCode.PartialContent, "234"), (range.StatusCode, await range.Content.ReadAsStringAsync()));
        }
    }
}
