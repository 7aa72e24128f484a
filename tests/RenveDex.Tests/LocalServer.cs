using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenveDex.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that the client's service settings point at. Each test sets the
    /// answers it needs and reads back the requests the code made.
    /// </summary>
    public sealed class LocalServer
    {
        public sealed class Request
        {
            public string Method;
            public string Path;
            public string Query;
            public string Body;
            public WebHeaderCollection Headers;
        }

        public static readonly LocalServer Instance = new LocalServer();

        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Tuple<int, string>> answers = new ConcurrentDictionary<string, Tuple<int, string>>();
        public readonly BlockingCollection<Request> Requests = new BlockingCollection<Request>();
        public readonly string BaseUrl;

        private LocalServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            PointSettings();
        }

        // As defaults, so that the client's own save-and-reload of its settings keeps them; again on every Reset.
        // Under the settings' lock, which the client's reads on a previous test's threads take (Mono's writes don't).
        private void PointSettings()
        {
            lock (RenveDex.Properties.Settings.Default)
            {
                foreach (string name in new[] { "relay_url", "IdentitySignInUrl", "AnonymousSignInUrl" })
                {
                    RenveDex.Properties.Settings.Default.Properties[name].DefaultValue = BaseUrl;
                    RenveDex.Properties.Settings.Default[name] = BaseUrl;
                }
            }
        }

        /// <summary>Answers METHOD /path (query ignored) with the status and JSON body until changed.</summary>
        public void Answer(string method, string path, int status, string json)
        {
            answers[method + " " + path] = Tuple.Create(status, json);
        }

        /// <summary>
        /// Points every service endpoint at this server, as a signed-in session's service config does.
        /// </summary>
        public void PointEndpoints()
        {
            foreach (RenveDex.Managers.Endpoint endpoint in Enum.GetValues(typeof(RenveDex.Managers.Endpoint)))
            {
                RenveDex.Managers.EndpointManager.Instance.UpdateEndpoint(endpoint, BaseUrl);
            }
        }

        /// <summary>Forgets the answers and the requests of earlier tests.</summary>
        public void Reset()
        {
            answers.Clear();
            while (Requests.TryTake(out _)) { }
            PointSettings();
        }

        /// <summary>The next request for METHOD /path, waiting up to five seconds.</summary>
        public Request Next(string method, string path)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (Requests.TryTake(out Request r, deadline - DateTime.UtcNow > TimeSpan.Zero ? deadline - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (r.Method == method && r.Path == path)
                {
                    return r;
                }
            }
            throw new TimeoutException("No request " + method + " " + path);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                var request = new Request
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Query = context.Request.Url.Query,
                    Headers = (WebHeaderCollection)context.Request.Headers,
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd()
                };
                answers.TryGetValue(request.Method + " " + request.Path, out Tuple<int, string> answer);
                answer = answer ?? Tuple.Create(404, "{}");
                byte[] body = Encoding.UTF8.GetBytes(answer.Item2);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                Requests.Add(request);
            }
        }
    }
}
