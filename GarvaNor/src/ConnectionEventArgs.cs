/*
 * Carries the IoTcp wrapping a newly accepted client to IoTcpListener.OnNewConnection handlers.
 */
using System;
using System.Net.Sockets;

namespace GarvaNor
{
    public class ConnectionEventArgs : EventArgs
    {
        public IoTcp Connection { get; set; }

        public ConnectionEventArgs(IoTcp connection)
        {
            Connection = connection;
        }
    }
}
