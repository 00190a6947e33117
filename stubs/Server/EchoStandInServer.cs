// Stand-in for the outside servers' front door: one HttpListener on 127.0.0.1 that routes each request by its X-Echo-Host header.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace EchoServer
{
    /// <summary>
    /// The engine's web request stand-in sends every request here with the original path and query and
    /// the original host in X-Echo-Host: the licence host goes to the licence server, blob hosts to blob
    /// storage, every other host to the web API.
    /// </summary>
    public sealed class EchoStandInServer : IDisposable
    {
        private const string LICENCE_HOST = "api.licensespring.com";
        private static readonly string[] AssetHosts = { "assets.storage.example", "assets-dev.storage.example" };

        private readonly object _sync = new object();
        private HttpListener _listener;
        private DataStore _store;
        private WebApi _api;
        private BlobStorage _blob;

        public int Port { get; private set; }
        public string Url => $"http://127.0.0.1:{Port}";
        public string DataFolder { get; private set; }
        public Action<string> Log { get; set; }

        /// <summary>
        /// Port 0 picks a free loopback port. An empty data folder is first filled with a copy of the seed.
        /// </summary>
        public void Start(int port, string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            SeedIfEmpty(DataFolder);
            _store = new DataStore(DataFolder);
            _blob = new BlobStorage(_store);
            _api = new WebApi(_store, _blob);

            Port = port == 0 ? FindFreePort() : port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            HttpListener listener = _listener;
            Task.Run(() => ListenLoop(listener));
        }

        public void Stop()
        {
            if (_listener == null) return;
            _listener.Close();
            _listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task ListenLoop(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string host = request.Headers[UnityWebRequest.EchoHostHeader] ?? request.Url.Host;
            Reply reply;
            try
            {
                byte[] body;
                using (var memory = new MemoryStream())
                {
                    request.InputStream.CopyTo(memory);
                    body = memory.ToArray();
                }

                lock (_sync)
                {
                    if (string.Equals(host, LICENCE_HOST, StringComparison.OrdinalIgnoreCase))
                    {
                        reply = LicenceServer.Handle(request.Url.AbsolutePath);
                    }
                    else if (AssetHosts.Contains(host, StringComparer.OrdinalIgnoreCase) || _store.BlobHosts().Contains(host, StringComparer.OrdinalIgnoreCase))
                    {
                        // Every HTTP method reads the blob here; Azure Blob Storage writes on PUT
                        // and deletes on DELETE.
                        reply = _blob.Get(request.Url.AbsolutePath, request.Url.Query);
                    }
                    else
                    {
                        string function = request.Url.AbsolutePath.TrimEnd('/');
                        function = function.Substring(function.LastIndexOf('/') + 1);
                        string key = request.Headers["Ocp-Apim-Subscription-Key"];
                        reply = _api.Handle(function, key, Encoding.UTF8.GetString(body));
                    }
                }
            }
            catch (Exception e)
            {
                reply = Reply.Text(500, e.Message);
            }

            Log?.Invoke($"{request.HttpMethod} {host}{request.Url.AbsolutePath} -> {reply.Status}");
            try
            {
                HttpListenerResponse response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The client went away; nothing to answer.
            }
        }

        private static void SeedIfEmpty(string dataFolder)
        {
            if (Directory.Exists(dataFolder) && Directory.EnumerateFileSystemEntries(dataFolder).Any()) return;

            string seed = Path.Combine(Path.GetDirectoryName(typeof(EchoStandInServer).Assembly.Location), "ServerSeed");
            foreach (string file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dataFolder, Path.GetRelativePath(seed, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        private static int FindFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    /// <summary>
    /// One answer: status, content type and body.
    /// </summary>
    public sealed class Reply
    {
        public int Status;
        public string ContentType;
        public byte[] Body;

        public static Reply Text(int status, string text, string contentType = "text/plain; charset=utf-8")
        {
            return new Reply { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static Reply Bytes(byte[] body, string contentType)
        {
            return new Reply { Status = 200, ContentType = contentType, Body = body };
        }
    }
}
