// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity): real HTTP through one HttpClient, every request sent to the stand-in server (ECHO_SERVER, else http://127.0.0.1:8470); nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        /// <summary>Stand-in only: the header that carries the host the code named to the stand-in server.</summary>
        public const string EchoHostHeader = "X-Echo-Host";

        private const string DefaultEchoServer = "http://127.0.0.1:8470";

        private static readonly HttpClient _client = new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = true,
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.All
        })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private readonly CancellationTokenSource _abort = new CancellationTokenSource();
        private bool _sent;
        private long _receivedBytes;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        internal string method { get; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        /// <summary>Bytes of the answer received so far (any thread may read it).</summary>
        internal long receivedBytes => Interlocked.Read(ref _receivedBytes);

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            if (formData != null)
            {
                foreach (KeyValuePair<string, string> header in formData.headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }

            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            if (_sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be modified");
            }

            _headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; it cannot be sent again");
            }

            _sent = true;
            var operation = new UnityWebRequestAsyncOperation(this);
            HttpRequestMessage message = CreateMessage();
            DownloadHandler handler = downloadHandler;
            if (message == null)
            {
                Engine.Post(() => Finish(operation, handler, Result.ConnectionError, "Malformed URL", 0, null));
            }
            else
            {
                Task.Run(() => SendAsync(message, operation, handler));
            }

            return operation;
        }

        public void Dispose()
        {
            if (!isDone)
            {
                _abort.Cancel();
            }

            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        /// <summary>The message as it leaves: to the stand-in server with the url's host in X-Echo-Host; null for a malformed url.</summary>
        private HttpRequestMessage CreateMessage()
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri target) || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
            {
                return null;
            }

            string echoServer = Environment.GetEnvironmentVariable("ECHO_SERVER");
            if (string.IsNullOrEmpty(echoServer))
            {
                echoServer = DefaultEchoServer;
            }

            // Keep the path and query exactly as the code wrote them; only scheme, host and port change.
            int authorityStart = url.IndexOf("//", StringComparison.Ordinal) + 2;
            int pathStart = url.IndexOfAny(new[] { '/', '?', '#' }, authorityStart);
            string rest = pathStart < 0 ? "/" : url.Substring(pathStart);
            var message = new HttpRequestMessage(new HttpMethod(method), new Uri(echoServer.TrimEnd('/') + (rest.StartsWith("/") ? rest : "/" + rest)));
            message.Headers.TryAddWithoutValidation(EchoHostHeader, target.Host);

            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
            }

            bool hasContentType = false;
            foreach (KeyValuePair<string, string> header in _headers)
            {
                if (message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    continue;
                }

                message.Content ??= new ByteArrayContent(Array.Empty<byte>());
                message.Content.Headers.Remove(header.Key);
                message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                hasContentType |= string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase);
            }

            if (message.Content != null && uploadHandler != null && !hasContentType)
            {
                message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
            }

            return message;
        }

        private async Task SendAsync(HttpRequestMessage message, UnityWebRequestAsyncOperation operation, DownloadHandler handler)
        {
            using var cancel = CancellationTokenSource.CreateLinkedTokenSource(_abort.Token);
            if (timeout > 0)
            {
                cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }

            Result outcome;
            string errorText = null;
            long code = 0;
            byte[] body = null;
            try
            {
                using HttpResponseMessage response = await _client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                code = (long)response.StatusCode;
                using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                using (var memory = new MemoryStream())
                {
                    var buffer = new byte[16384];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                    {
                        memory.Write(buffer, 0, read);
                        Interlocked.Add(ref _receivedBytes, read);
                    }

                    body = memory.ToArray();
                }

                outcome = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (outcome == Result.ProtocolError)
                {
                    string reason = string.IsNullOrEmpty(response.ReasonPhrase)
                        ? Regex.Replace(response.StatusCode.ToString(), "(?<=[a-z])(?=[A-Z])", " ")
                        : response.ReasonPhrase;
                    errorText = $"HTTP/1.1 {code} {reason}";
                }
            }
            catch (OperationCanceledException)
            {
                outcome = Result.ConnectionError;
                errorText = _abort.IsCancellationRequested ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException exception)
            {
                outcome = Result.ConnectionError;
                errorText = exception.HttpRequestError == HttpRequestError.NameResolutionError || exception.InnerException is SocketException { SocketErrorCode: SocketError.HostNotFound }
                    ? "Cannot resolve destination host"
                    : exception.HttpRequestError == HttpRequestError.SecureConnectionError ? "Unable to complete SSL connection" : "Cannot connect to destination host";
            }
            catch (Exception)
            {
                outcome = Result.ConnectionError;
                errorText = "Unknown Error";
            }
            finally
            {
                message.Dispose();
            }

            Engine.Post(() => Finish(operation, handler, outcome, errorText, code, body));
        }

        /// <summary>Runs on the engine's thread: the answer becomes visible all at once, as in Unity.</summary>
        private void Finish(UnityWebRequestAsyncOperation operation, DownloadHandler handler, Result outcome, string errorText, long code, byte[] body)
        {
            if (isDone)
            {
                return;
            }

            handler?.Receive(body ?? Array.Empty<byte>());
            responseCode = code;
            result = outcome;
            error = errorText;
            isDone = true;
            operation.SetDone();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public UnityWebRequest webRequest { get; }
    }
}
