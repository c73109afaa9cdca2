/*
 * Serves files embedded in an assembly as manifest resources. It answers GET with the bytes and
 * HEAD with the headers alone, and it finds each file by turning the URL path into a resource
 * name.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Constants;
using Unosquare.Labs.EmbedIO.Modules;

namespace CymeTro.EmbedIOModules
{
    public class ResourceFilesModule : FileModuleBase
    {
        private readonly Assembly _assembly;
        private readonly string _resourceRoot;

        public ResourceFilesModule(Assembly assembly, string resourceRoot)
        {
            _assembly = assembly;
            _resourceRoot = resourceRoot;
            // HEAD uses the same lookup and headers, but sendBuffer false tells WriteFileAsync to
            // leave out the body.
            AddHandler("*", HttpVerbs.Head, async (context, ct) => await HandleGet(context, ct, false));
            AddHandler("*", HttpVerbs.Get, async (context, ct) => await HandleGet(context, ct, true));
        }

        public override string Name { get => "ResourceFilesModule"; }

        // A path with no resource returns false, so the modules after this one get the request.
        private async Task<bool> HandleGet(IHttpContext context, CancellationToken ct, bool sendBuffer = true)
        {
            var path = context.RequestPathCaseSensitive();
            if (path == "/") path = "/index.html";

            // The path is appended straight to the root with '/' turned into '.'. For example,
            // "/js/app.js" becomes root + ".js.app.js", so the root must be given without a
            // trailing dot.
            using var buffer = _assembly.GetManifestResourceStream(_resourceRoot + path.Replace('/', '.'));
            if (buffer == null) return false;

            RemoteFileModule.SetHeaders(context.Response, path, DateTime.UtcNow.ToString("R"));
            // The request's Range header is passed on, and WriteFileAsync uses it to choose
            // between the whole resource and a part of it.
            await WriteFileAsync(context.RequestHeader("Range"), context.Response, buffer, sendBuffer, ct);
            return true;
        }
    }
}
