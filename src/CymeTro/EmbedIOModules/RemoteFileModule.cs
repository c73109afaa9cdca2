/*
 * Serves content fetched over HTTP from a URL that is base64-encoded in the last path segment of
 * /remote/... requests. HEAD and GET share HandleGet, which downloads the whole remote body into
 * memory and sets the headers. HEAD then only reports the length. GET passes the buffer and the
 * incoming Range header to the base class WriteFileAsync.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Constants;
using Unosquare.Labs.EmbedIO.Modules;

namespace CymeTro.EmbedIOModules
{
    public class RemoteFileModule : FileModuleBase
    {
        public RemoteFileModule()
        {
            // Both verbs map to the same handler, and the flag decides whether the body is sent.
            AddHandler("/remote/{remotePathBase64}", HttpVerbs.Head, async (context, ct) => await HandleGet(context, ct, false));
            AddHandler("/remote/{remotePathBase64}", HttpVerbs.Get, async (context, ct) => await HandleGet(context, ct, true));
        }

        public override string Name { get => "RemoteFileModule"; }

        #region Internal Handler Methods

        private async Task<bool> HandleGet(IHttpContext context, CancellationToken ct, bool sendBuffer = true)
        {
            var remotePathBase64 = context.RequestPathCaseSensitive().Split('/').Last();
            var remotePath = Utils.Base64Decode(remotePathBase64);
            Stream buffer = null;
            
            try
            {
                var partialHeader = context.RequestHeader("Range");
                
                // The client has a one-second timeout. A timeout, like any error other than
                // HttpListenerException, is not caught here and propagates out of the handler
                // after the finally block disposes the buffer.
                using var httpClient = new HttpClient {Timeout = TimeSpan.FromMilliseconds(1000)};
                var response = await httpClient.GetAsync(remotePath, HttpCompletionOption.ResponseHeadersRead);
                // A non-success remote status throws here, before any header is written.
                response.EnsureSuccessStatusCode();
                buffer = new MemoryStream(await response.Content.ReadAsByteArrayAsync());
                
                if (buffer == null) return false;
                
                // Last-Modified is set to the current time because the remote modification time is
                // never read.
                var utcFileDateString = DateTime.Now.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'",
                    CultureInfo.CreateSpecificCulture("en-US"));
                
                SetHeaders(context.Response, remotePath, utcFileDateString);

                if (!sendBuffer)
                {
                    // HEAD receives only the length of the downloaded body. The bytes were still
                    // fully fetched to learn that length.
                    context.Response.ContentLength64 = buffer.Length;
                    return true;
                }
                
                // Any Range handling is left to the base class, which receives the full in-memory
                // buffer.
                await WriteFileAsync(partialHeader, context.Response, buffer, true, ct);
            }
            catch (HttpListenerException)
            {
            }
            finally
            {
                buffer?.Dispose();
            }

            return true;
        }
        
        internal static void SetHeaders(IHttpResponse response, string localPath, string utcFileDateString)
        {
            var extension = localPath.Split('/').Last().Contains(".") ? $".{localPath.Split('.').Last()}" : ".html";
            // For an extension missing from the table, ContentType is left unset.
            if (MimeTypes.Value.ContainsKey(extension))
                response.ContentType = MimeTypes.Value[extension];

            SetDefaultCacheHeaders(response);
            response.AddHeader("Last-Modified", utcFileDateString);
            response.AddHeader("Accept-Ranges", "bytes");
        }
        #endregion
    }
}
