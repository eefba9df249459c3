/*
 * Runs the WebSocket server and keeps one WebSocketProcess per open connection, matched by
 * connection id. Opening a connection adds it to the shared CommonValue.SocketList and to the
 * process list, then initializes its process. Messages go to that process's DoProcess. Closing
 * stops the process's timer and removes both entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Fleck;
using log4net;

namespace TrackingControl
{
    public class ComWebApp
    {
        List<WebSocketProcess> socketProcess;
        WebSocketServer server;

        /// <summary>
        /// Replaces CommonValue.SocketList with a new empty list, so it must run before anything
        /// reads that list. Start must be called afterwards to accept connections.
        /// </summary>
        public ComWebApp(String serverAddress)
        {
            CommonValue.SocketList = new List<IWebSocketConnection>();
            socketProcess = new List<WebSocketProcess>();
            server = new WebSocketServer(serverAddress);
        }

        public void Start()
        {
            // Websocket開始
            server.Start(socket =>
            {
                socket.OnOpen = () => onOpen(socket);
                socket.OnClose = () => onClose(socket);
                socket.OnMessage = message => onMessage(socket, message);
            });
        }

        private void onOpen(IWebSocketConnection socket)
        {
            string msg = "Open Connection : " + socket.ConnectionInfo.Id;
            CommonValue.Logger.Info(msg);
            FleckLog.Info(msg);
            // the server calls back on several threads, so the lists change one at a time
            lock (socketProcess)
            {
                CommonValue.SocketList.Add(socket);
                socketProcess.Add(new WebSocketProcess(socket));
            }

            Guid sockId = socket.ConnectionInfo.Id;
            WebSocketProcess proc;
            lock (socketProcess)
                proc = socketProcess.Find(p => p.socketID == sockId);
            // Initialize runs outside the lock, so other callbacks can change the list while it
            // works.
            proc.Initialize();
            CommonValue.InitialConnectionFlag = true;
        }

        private void onClose(IWebSocketConnection socket)
        {
            string msg = "Close Connection : " + socket.ConnectionInfo.Id;
            CommonValue.Logger.Info(msg);
            FleckLog.Info(msg);
            lock (socketProcess)
            {
                CommonValue.SocketList.Remove(socket);

                Guid sockId = socket.ConnectionInfo.Id;
                WebSocketProcess proc = socketProcess.Find(p => p.socketID == sockId);
                // The timer is stopped while the process is still found in the list, before it is
                // removed.
                proc.StopTimer();
                socketProcess.RemoveAll(p => p.socketID == sockId);
            }
        }

        private void onMessage(IWebSocketConnection socket, string message)
        {
            string msg = "Data Received : " + message;
            CommonValue.Logger.Info(msg);

            // Any exception from lookup or processing, including a message from a connection with
            // no process found, is logged as fatal and not passed back to the server.
            try
            {
                /* 受信データ処理 */
                Guid sockId = socket.ConnectionInfo.Id;
                WebSocketProcess proc;
                lock (socketProcess)
                    proc = socketProcess.Find(p => p.socketID == sockId);
                proc.DoProcess(message);
            }
            catch (Exception ex)
            {
                CommonValue.Logger.Fatal("Websocket Main Process is failed : " + message);
                CommonValue.Logger.Fatal(ex.Message);
            }
        }
    }
}
