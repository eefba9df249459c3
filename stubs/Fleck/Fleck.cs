// REPLACEMENT for the Fleck WebSocket server library, which the package registries do not serve.
// Only the members TrackingControl calls; the WebSocket protocol itself is handed on to the
// WebSocketSharp-netstandard package.
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    public interface IWebSocketConnectionInfo
    {
        Guid Id { get; }
        string ClientIpAddress { get; }
        int ClientPort { get; }
    }

    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        bool IsAvailable { get; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
        void Send(string message);
        void Send(byte[] message);
    }

    /// <summary>Listens on a location such as ws://127.0.0.1:8181 and hands each new connection to the caller.</summary>
    public class WebSocketServer
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;

        public WebSocketServer(string location)
        {
            server = new WebSocketSharp.Server.WebSocketServer(location);
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            server.AddWebSocketService<Connection>("/", connection => config(connection));
            server.Start();
        }
    }

    /// <summary>One client session; the handlers set through IWebSocketConnection receive its events.</summary>
    internal class Connection : WebSocketBehavior, IWebSocketConnection, IWebSocketConnectionInfo
    {
        private readonly Guid id = Guid.NewGuid();
        private Action onOpen = () => { };
        private Action onClose = () => { };
        private Action<string> onMessage = message => { };

        public Connection()
        {
            // Fleck negotiates no extensions, so neither does this replacement (no per-message deflate).
            IgnoreExtensions = true;
        }

        Action IWebSocketConnection.OnOpen { get { return onOpen; } set { onOpen = value; } }
        Action IWebSocketConnection.OnClose { get { return onClose; } set { onClose = value; } }
        Action<string> IWebSocketConnection.OnMessage { get { return onMessage; } set { onMessage = value; } }
        public bool IsAvailable { get { return State == WebSocketState.Open; } }
        public IWebSocketConnectionInfo ConnectionInfo { get { return this; } }
        public Guid Id { get { return id; } }
        public string ClientIpAddress { get { return Context.UserEndPoint.Address.ToString(); } }
        public int ClientPort { get { return Context.UserEndPoint.Port; } }

        void IWebSocketConnection.Send(string message) { Send(message); }

        void IWebSocketConnection.Send(byte[] message) { Send(message); }

        protected override void OnOpen() { onOpen(); }

        protected override void OnClose(CloseEventArgs e) { onClose(); }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsText)
                onMessage(e.Data);
        }
    }

    public static class FleckLog
    {
        public static void Info(string message, Exception ex = null)
        {
            Console.WriteLine("{0} [Info] {1} {2}", DateTime.Now, message, ex);
        }
    }
}
