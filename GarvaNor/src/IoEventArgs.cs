/*
 * Carries data for I/O events: a connection status with a message, and one received line of text.
 * IOAbortException adds no members to Exception.
 */
using System;

namespace GarvaNor
{
    public class IOConnectEventArgs : EventArgs
    {
        public IoBase.ConnectStatus Status { get; set; }
        public string Message { get; set; }
        public IOConnectEventArgs(IoBase.ConnectStatus status, string message)
        {
            Status = status;
            Message = message;
        }
    }

    public class IOReceivedLineEventArgs : EventArgs
    {
        public string Text { get; set; }
        public IOReceivedLineEventArgs(string text)
        {
            Text = text;
        }
    }

    public class IOAbortException : Exception
    {

    }
}
