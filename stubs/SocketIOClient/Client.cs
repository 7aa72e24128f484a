// Stand-in for the socket.io 0.9 client library (the push-server fork with JuggernautUri, JuggernautUuid, UserAgent and
// ClientWebProxy) that the push connection and its reachability test use; only the members this project calls.
// Connect() shakes hands over HTTP (GET {base}/socket.io/1/?t=... answers "sid:heartbeat:closetimeout:transports"),
// then opens one WebSocket to {base}/socket.io/1/websocket/{sid} that carries socket.io 0.9 frames
// "type:id:endpoint:data". The base is the URL's scheme, host and port with JuggernautUri as its path when set;
// JuggernautUuid goes to the server as the "uuid" query parameter. Frames 1 and 0 raise "connect" and "disconnect",
// 3 and 4 "message", 5 the event named in its JSON, 7 "error" (and Error with ServerError); heartbeats 2 are answered.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SocketIOClient.Messages;

namespace SocketIOClient
{
    public interface IClient : IDisposable
    {
        event EventHandler<ErrorEventArgs> Error;
        event EventHandler SocketConnectionClosed;
        SocketHandshake HandShake { get; }
        void Connect();
        void Close();
        void On(string eventName, Action<IMessage> action);
        void Send(IMessage message);
    }

    // The two files that handle errors spell the handshake and upgrade failures differently; both names stand.
    public enum SocketErrorType
    {
        HandshakeError,
        WebSocketUpgradeFailure,
        ServerError,
        HandShakeError = HandshakeError,
        WebSocketError = WebSocketUpgradeFailure
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(SocketErrorType errorType, string message, Exception exception)
        {
            ErrorType = errorType;
            Message = message;
            Exception = exception;
        }

        public SocketErrorType ErrorType { get; }
        public string Message { get; }
        public Exception Exception { get; }
    }

    public class SocketHandshake
    {
        public string SID { get; private set; }
        public int HeartbeatTimeout { get; private set; }
        public int ClosingTimeout { get; private set; }
        public string[] Transports { get; private set; }

        internal static SocketHandshake Parse(string text)
        {
            var parts = text.Trim().Split(':');
            if (parts.Length < 4 || parts[0].Length == 0)
                throw new InvalidDataException("Unexpected socket.io handshake: " + text);
            int heartbeat, closing;
            int.TryParse(parts[1], out heartbeat);
            int.TryParse(parts[2], out closing);
            return new SocketHandshake { SID = parts[0], HeartbeatTimeout = heartbeat, ClosingTimeout = closing, Transports = parts[3].Split(',') };
        }
    }

    public class Client : IClient
    {
        private readonly Uri uri;
        private readonly NameValueCollection headers;
        private readonly Dictionary<string, List<Action<IMessage>>> handlers = new Dictionary<string, List<Action<IMessage>>>();
        private readonly object sendLock = new object();
        private ClientWebSocket socket;
        private volatile bool closing;

        public Client(string url, NameValueCollection headers)
        {
            uri = new Uri(url);
            this.headers = headers ?? new NameValueCollection();
        }

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler SocketConnectionClosed;

        public SocketHandshake HandShake { get; private set; }
        public string UserAgent { get; set; }
        public string JuggernautUri { get; set; }
        public string JuggernautUuid { get; set; }
        public WebProxy ClientWebProxy { get; set; }
        public int RetryConnectionAttempts { get; set; }

        public void On(string eventName, Action<IMessage> action)
        {
            lock (handlers)
            {
                List<Action<IMessage>> list;
                if (!handlers.TryGetValue(eventName, out list))
                    handlers[eventName] = list = new List<Action<IMessage>>();
                list.Add(action);
            }
        }

        public void Connect()
        {
            closing = false;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    HandShake = RequestHandshake();
                    break;
                }
                catch (Exception e) when (e is WebException || e is IOException || e is InvalidDataException)
                {
                    if (attempt >= RetryConnectionAttempts)
                    {
                        OnError(SocketErrorType.HandshakeError, e.Message, e);
                        return;
                    }
                }
            }

            var ws = new ClientWebSocket();
            ws.Options.Proxy = ClientWebProxy;
            foreach (string name in headers)
                ws.Options.SetRequestHeader(name, headers[name]);
            if (!string.IsNullOrEmpty(UserAgent))
            {
                // The framework's WebSocket may refuse to set this header; the handshake request carries it either way.
                try { ws.Options.SetRequestHeader("User-Agent", UserAgent); }
                catch (ArgumentException) { }
            }
            try
            {
                ws.ConnectAsync(ResourceUri(uri.Scheme == Uri.UriSchemeHttps ? "wss" : "ws", "websocket/" + HandShake.SID, string.Empty), CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception e) when (e is WebSocketException || e is WebException)
            {
                ws.Dispose();
                OnError(SocketErrorType.WebSocketUpgradeFailure, e.Message, e);
                return;
            }
            if (closing)
            {
                ws.Dispose();
                return;
            }
            socket = ws;
            Task.Run(() => ReceiveLoop(ws));
        }

        public void Send(IMessage message)
        {
            var ws = socket;
            if (ws == null || ws.State != WebSocketState.Open)
                return;
            var bytes = Encoding.UTF8.GetBytes(message.Encoded);
            lock (sendLock)
                ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
        }

        public void Close()
        {
            closing = true;
            var ws = socket;
            socket = null;
            if (ws == null)
                return;
            try
            {
                if (ws.State == WebSocketState.Open)
                {
                    var bytes = Encoding.UTF8.GetBytes("0::");
                    lock (sendLock)
                        ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait(TimeSpan.FromSeconds(2));
                    ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(TimeSpan.FromSeconds(2));
                }
            }
            catch (AggregateException) { }
            catch (WebSocketException) { }
            ws.Dispose();
        }

        public void Dispose()
        {
            Close();
        }

        private SocketHandshake RequestHandshake()
        {
            var request = (HttpWebRequest)WebRequest.Create(ResourceUri(uri.Scheme, string.Empty, "t=" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
            foreach (string name in headers)
                request.Headers.Add(name, headers[name]);
            request.UserAgent = UserAgent;
            if (ClientWebProxy != null)
                request.Proxy = ClientWebProxy;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return SocketHandshake.Parse(reader.ReadToEnd());
        }

        private Uri ResourceUri(string scheme, string resource, string query)
        {
            var path = (string.IsNullOrEmpty(JuggernautUri) ? uri.AbsolutePath : JuggernautUri).TrimEnd('/') + "/socket.io/1/" + resource;
            if (!string.IsNullOrEmpty(JuggernautUuid))
                query += (query.Length > 0 ? "&" : string.Empty) + "uuid=" + Uri.EscapeDataString(JuggernautUuid);
            return new UriBuilder(scheme, uri.Host, uri.Port, path) { Query = query }.Uri;
        }

        private async Task ReceiveLoop(ClientWebSocket ws)
        {
            var buffer = new byte[8192];
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    using (var frame = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                            frame.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);
                        if (result.MessageType == WebSocketMessageType.Close)
                            break;
                        // A handler's or a malformed frame's exception is reported; the loop keeps receiving.
                        try { Dispatch(Encoding.UTF8.GetString(frame.ToArray())); }
                        catch (Exception e) when (!(e is WebSocketException || e is IOException)) { OnError(SocketErrorType.ServerError, e.Message, e); }
                    }
                }
            }
            catch (Exception e) when (closing || e is WebSocketException || e is IOException)
            {
                // A closed or broken socket ends the loop; a closure this client did not start is reported below.
            }
            if (!closing)
            {
                closing = true;
                SocketConnectionClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Dispatch(string frame)
        {
            var parts = frame.Split(new[] { ':' }, 4);
            string type = parts[0], id = parts.Length > 1 ? parts[1] : string.Empty;
            string endpoint = parts.Length > 2 ? parts[2] : string.Empty, data = parts.Length > 3 ? parts[3] : string.Empty;
            int ackId;
            int? ack = int.TryParse(id.TrimEnd('+'), out ackId) ? ackId : (int?)null;
            // Acknowledgement frames (6) fall through, so no acknowledgement callback ever runs.
            // The socket.io 0.9 protocol uses them to answer a message sent with an id.
            switch (type)
            {
                case "0":
                    closing = true;
                    Raise(new ReceivedMessage(frame, ack, endpoint, data, "disconnect"));
                    break;
                case "1":
                    Raise(new ReceivedMessage(frame, ack, endpoint, data, "connect"));
                    break;
                case "2":
                    Send(new ReceivedMessage("2::", null, string.Empty, string.Empty, "heartbeat"));
                    break;
                case "3":
                case "4":
                    Raise(new ReceivedMessage(frame, ack, endpoint, data, "message"));
                    break;
                case "5":
                    Raise(new ReceivedMessage(frame, ack, endpoint, data, (string)JObject.Parse(data)["name"]));
                    break;
                case "7":
                    Raise(new ReceivedMessage(frame, ack, endpoint, data, "error"));
                    OnError(SocketErrorType.ServerError, data, null);
                    break;
            }
        }

        private void Raise(IMessage message)
        {
            Action<IMessage>[] actions;
            lock (handlers)
            {
                List<Action<IMessage>> list;
                if (message.Event == null || !handlers.TryGetValue(message.Event, out list))
                    return;
                actions = list.ToArray();
            }
            foreach (var action in actions)
                action(message);
        }

        private void OnError(SocketErrorType errorType, string message, Exception exception)
        {
            Error?.Invoke(this, new ErrorEventArgs(errorType, message, exception));
        }
    }
}
