// Stand-in for EmbedIO 2.x (Unosquare.Labs.EmbedIO), which no registry here serves: only what
// CymeTro calls, over System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Unosquare.Labs.EmbedIO.Constants;
using Unosquare.Labs.EmbedIO.Modules;

namespace Unosquare.Labs.EmbedIO.Constants
{
    public enum RoutingStrategy
    {
        Regex,
    }

    /// <summary>
    /// Only three verbs exist in this stub, while EmbedIO's enum also has others such as Put and
    /// Delete.
    /// </summary>
    public enum HttpVerbs
    {
        Get,
        Head,
        Post,
    }
}

namespace Unosquare.Labs.EmbedIO
{
    public interface IHttpResponse
    {
        int StatusCode { get; set; }
        string ContentType { get; set; }
        long ContentLength64 { get; set; }
        Stream OutputStream { get; }
        void AddHeader(string name, string value);
    }

    public interface IHttpContext
    {
        HttpListenerRequest Request { get; }
        IHttpResponse Response { get; }
    }

    internal class HttpContext : IHttpContext, IHttpResponse
    {
        private readonly HttpListenerResponse _response;

        public HttpContext(HttpListenerContext context)
        {
            Request = context.Request;
            _response = context.Response;
        }

        public HttpListenerRequest Request { get; }
        public IHttpResponse Response => this;
        public int StatusCode { get => _response.StatusCode; set => _response.StatusCode = value; }
        public string ContentType { get => _response.ContentType; set => _response.ContentType = value; }
        public long ContentLength64 { get => _response.ContentLength64; set => _response.ContentLength64 = value; }
        public Stream OutputStream => _response.OutputStream;
        public void AddHeader(string name, string value) => _response.AddHeader(name, value);
    }

    public static class HttpContextExtensions
    {
        public static string RequestPathCaseSensitive(this IHttpContext context) => context.Request.Url.AbsolutePath;

        public static string RequestHeader(this IHttpContext context, string name) => context.Request.Headers[name];

        public static Task<string> RequestBodyAsync(this IHttpContext context) => new StreamReader(context.Request.InputStream).ReadToEndAsync();

        public static async Task<bool> StringResponseAsync(this IHttpContext context, string content, string contentType = "application/json")
        {
            var bytes = Encoding.UTF8.GetBytes(content);
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            return true;
        }

        public static void NoCache(this IHttpContext context) => context.Response.AddHeader("Cache-Control", "no-store, no-cache, must-revalidate");
    }

    public class WebServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<WebModuleBase> _modules = new List<WebModuleBase>();

        /// <summary>
        /// The routing strategy is ignored in this stub, and every route uses AddHandler's "{name}"
        /// and "*" matching. EmbedIO uses the strategy to pick how routes are matched.
        /// </summary>
        public WebServer(string urlPrefix, RoutingStrategy routingStrategy) => _listener.Prefixes.Add(urlPrefix.TrimEnd('/') + "/");

        public void RegisterModule(WebModuleBase module) => _modules.Add(module);

        public T Module<T>() where T : WebModuleBase => _modules.OfType<T>().FirstOrDefault();

        // Listening when it returns, so a taken port throws here; serves until the token is cancelled.
        public Task RunAsync(CancellationToken ct = default)
        {
            _listener.Start();
            return ServeAsync(ct);
        }

        private async Task ServeAsync(CancellationToken ct)
        {
            using var registration = ct.Register(_listener.Stop);
            while (_listener.IsListening)
            {
                try
                {
                    _ = HandleAsync(await _listener.GetContextAsync(), ct);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                }
            }
        }

        // Modules are tried in the order they were registered; a request nobody handles gets 404.
        private async Task HandleAsync(HttpListenerContext listenerContext, CancellationToken ct)
        {
            var context = new HttpContext(listenerContext);
            try
            {
                foreach (var module in _modules)
                {
                    if (await module.HandleRequestAsync(context, ct)) return;
                }
                context.StatusCode = 404;
            }
            catch (Exception)
            {
                context.StatusCode = 500;
            }
            finally
            {
                listenerContext.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}

namespace Unosquare.Labs.EmbedIO.Modules
{
    public abstract class WebModuleBase
    {
        private readonly List<Func<IHttpContext, CancellationToken, Task<bool>>> _handlers = new List<Func<IHttpContext, CancellationToken, Task<bool>>>();

        public abstract string Name { get; }

        // A path is literal but for "{name}", which matches one segment, and "*", which matches any path.
        public void AddHandler(string path, HttpVerbs verb, Func<IHttpContext, CancellationToken, Task<bool>> handler)
        {
            var route = new Regex("^" + (path == "*" ? ".*" : Regex.Replace(path, @"\{\w+\}", "[^/]+")) + "$");
            _handlers.Add((context, ct) => verb.ToString().Equals(context.Request.HttpMethod, StringComparison.OrdinalIgnoreCase)
                && route.IsMatch(context.RequestPathCaseSensitive()) ? handler(context, ct) : Task.FromResult(false));
        }

        // A handler that returns false passes the request on.
        internal async Task<bool> HandleRequestAsync(IHttpContext context, CancellationToken ct)
        {
            foreach (var handler in _handlers)
            {
                if (await handler(context, ct)) return true;
            }
            return false;
        }
    }

    public abstract class FileModuleBase : WebModuleBase
    {
        /// <summary>
        /// Only eight extensions are mapped in this stub, while EmbedIO's own MIME table covers
        /// many more.
        /// </summary>
        protected static readonly Lazy<Dictionary<string, string>> MimeTypes = new Lazy<Dictionary<string, string>>(() =>
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { ".html", "text/html" },
                { ".js", "application/javascript" },
                { ".css", "text/css" },
                { ".json", "application/json" },
                { ".txt", "text/plain" },
                { ".png", "image/png" },
                { ".jpg", "image/jpeg" },
                { ".svg", "image/svg+xml" },
            });

        protected static void SetDefaultCacheHeaders(IHttpResponse response) => response.AddHeader("Cache-Control", "private, max-age=0");

        // Answers "bytes=a-b" or "bytes=a-" with 206 and those bytes, anything else with all of them.
        protected async Task WriteFileAsync(string partialHeader, IHttpResponse response, Stream buffer, bool sendBuffer, CancellationToken ct)
        {
            long start = 0, length = buffer.Length;
            var range = Regex.Match(partialHeader ?? "", @"^bytes=(\d+)-(\d*)$");
            if (range.Success && long.Parse(range.Groups[1].Value) < length)
            {
                start = long.Parse(range.Groups[1].Value);
                var end = range.Groups[2].Value == "" ? length - 1 : Math.Min(long.Parse(range.Groups[2].Value), length - 1);
                response.StatusCode = 206;
                response.AddHeader("Content-Range", $"bytes {start}-{end}/{length}");
                length = end - start + 1;
            }
            response.ContentLength64 = length;
            if (!sendBuffer) return;
            var bytes = new byte[length];
            buffer.Position = start;
            await buffer.ReadAsync(bytes, 0, bytes.Length, ct);
            await response.OutputStream.WriteAsync(bytes, 0, bytes.Length, ct);
        }
    }

    public class WebApiModule : WebModuleBase
    {
        public override string Name => "WebApiModule";

        // Each [WebApiHandler] method of T answers its route, on a controller that the factory makes per request.
        public void RegisterController<T>(Func<IHttpContext, T> factory) where T : WebApiController
        {
            foreach (var method in typeof(T).GetMethods())
            {
                var attribute = method.GetCustomAttribute<WebApiHandlerAttribute>();
                if (attribute == null) continue;
                AddHandler(attribute.Path, attribute.Verb, (context, ct) =>
                {
                    var controller = factory(context);
                    controller.SetDefaultHeaders();
                    return (Task<bool>)method.Invoke(controller, null);
                });
            }
        }
    }

    public abstract class WebApiController : IHttpContext
    {
        private readonly IHttpContext _context;

        protected WebApiController(IHttpContext context) => _context = context;

        public HttpListenerRequest Request => _context.Request;
        public IHttpResponse Response => _context.Response;

        public virtual void SetDefaultHeaders()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class WebApiHandlerAttribute : Attribute
    {
        public WebApiHandlerAttribute(HttpVerbs verb, string path)
        {
            Verb = verb;
            Path = path;
        }

        public HttpVerbs Verb { get; }
        public string Path { get; }
    }
}
