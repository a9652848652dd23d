/*
 * Accepts TCP connections on every local interface at Port and hands each one to OnNewConnection
 * as an IoTcp that is already receiving; with no handler, the client is closed. Each accept
 * callback starts the next accept, so the loop runs until Stop stops the listener.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace GarvaNor
{
    public class IoTcpListener
    {
        public int Port { get; set; }
        public System.EventHandler<ConnectionEventArgs> OnNewConnection;
        public TcpListener Listener { get; set; }
        public bool Listening { get; protected set; }

        /// <summary>
        /// Calling this again while listening does nothing, and Port must be set before the call.
        /// </summary>
        public void Start()
        {
            if (!Listening)
            {
                Listener = new TcpListener(IPAddress.Any, this.Port);
                Listener.Start();
                Listener.BeginAcceptTcpClient(new AsyncCallback(DoAcceptTcpClient), this.Listener);
                Listening = true;
            }
        }

        public void Stop()
        {
            if (Listening)
            {
                Listening = false;
                Listener.Stop();
            }
            // Listener is cleared even when it was not listening.
            Listener = null;
        }

        /// <summary>
        /// Errors from accepting or from the handler are swallowed so that the next accept still
        /// starts.
        /// </summary>
        private void DoAcceptTcpClient(IAsyncResult ar)
        {
            var listener = ar.AsyncState as TcpListener;
            try
            {
                TcpClient tcpClient = listener.EndAcceptTcpClient(ar);
                if (OnNewConnection == null)
                {
                    tcpClient.Close();
                }
                else
                {
                    OnNewConnection(this, new ConnectionEventArgs(IoTcp.InvokeTcpClient(tcpClient)));
                }
            }
            catch { }
            // Accepting starts again whatever the handler did; only a stopped listener ends the
            // loop.
            try
            {
                listener.BeginAcceptTcpClient(new AsyncCallback(DoAcceptTcpClient), listener);
            }
            catch { }
        }
    }
}
