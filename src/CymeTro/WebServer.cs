/*
 * Static holder for one embedded HTTP server on the loopback address. Start scans the dynamic port
 * range for a port where nothing accepts connections and registers three modules: embedded
 * resource files, remote file proxying, and a Web API whose CommandsController instances forward
 * to the static OnRequest and OnResponse delegates. Port and Uri reflect the chosen port once
 * Start succeeds. Stop cancels the run token and disposes the server so that Start can run again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CymeTro.EmbedIOModules;
using SimpleJSON;
using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Constants;
using Unosquare.Labs.EmbedIO.Modules;

namespace CymeTro
{
    public static class WebServer
    {
        private static Unosquare.Labs.EmbedIO.WebServer _server;
        private static CancellationTokenSource _cancellationTokenSource;
        
        private static int _port;
        public static int Port => _port;
        
        public static string Uri => $"http://127.0.0.1:{_port}";

        public static Func<JSONObject, JSONObject, Task> OnRequest;
        public static Action<JSONObject> OnResponse;

        /// <summary>
        /// A port counts as free when a TCP connect to it fails, and any exception counts as a
        /// failure.
        /// </summary>
        private static bool IsPortFree(int port)
        {
            using var tcpClient = new TcpClient();
            try
            {
                tcpClient.Connect("127.0.0.1", port);
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }
        
        public static void Start()
        {
            // Calling Start again while a server exists does nothing.
            if(_server != null) return;
            
            _cancellationTokenSource = new CancellationTokenSource();
            // Tries ports 49152 through 65534, because the upper bound is exclusive.
            for (int i = 49152; i < 65535; i++)
            {
                if (!IsPortFree(i))
                {
                    Utils.Log($"Port {i} not free");
                    continue;
                }
                try
                {
                    _server = new Unosquare.Labs.EmbedIO.WebServer($"http://127.0.0.1:{i}", RoutingStrategy.Regex);
                    // Resources are read from the assembly that called Start, under the given name
                    // prefix.
                    _server.RegisterModule(new EmbedIOModules.ResourceFilesModule(Assembly.GetCallingAssembly(), "CymeTro.Assets.shared"));
                    
                    _server.RegisterModule(new RemoteFileModule());
                    _server.RegisterModule(new WebApiModule());
                    var module = _server.Module<WebApiModule>();
                    module.RegisterController<CommandsController>(ctx =>
                    {
                        var c = new CommandsController(ctx);
                        // These lambdas read the static delegates each time they run, so handlers
                        // assigned after Start still take effect.
                        c.OnRequest = (JSONObject request, JSONObject response) => OnRequest?.Invoke(request, response);
                        c.OnResponse = (JSONObject response) =>
                        {
                            OnResponse?.Invoke(response);
                        };
                        return c;
                    });

                    // RunAsync is not awaited. Only a task that has already faulted, such as one
                    // from a listener that cannot bind, is rethrown so that the catch blocks can
                    // move on to the next port.
                    var running = _server.RunAsync(_cancellationTokenSource.Token);
                    if (running.IsFaulted) running.GetAwaiter().GetResult();
                
                    // _port changes only after a successful start, so Port keeps its earlier
                    // value, initially 0, if every port fails.
                    _port = i;
                    return;
                }
                catch (HttpListenerException e)
                {
                    Utils.Log(e.Message);
                    _server.Dispose();
                    _server = null;
                }
                catch (Exception e)
                {
                    Utils.Log(e.Message);
                    _server = null;
                }
            }

            // When no port works, _server is already null and the token is dropped, which leaves
            // the class ready for another Start.
            _cancellationTokenSource = null;
            Utils.Log($"Failed to find port");
        }
        
        public static void Stop()
        {
            // Cancelling before disposing lets the running loop observe the token. Both fields are
            // cleared so that Start is allowed again.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
            _server?.Dispose();
            _server = null;
        }
    }
}
