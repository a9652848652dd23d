/*
 * TCP client channel built on TcpClient. Open connects asynchronously within OpenTimeout, then
 * starts a chain of socket receive callbacks that append incoming bytes to a ReceiveState list
 * under _IOLockObject. Read and ReadLine run on the caller's thread, polling that list every 10 ms
 * and popping whole results out of it, while Write and WriteLine go straight to the NetworkStream.
 * Connected is read from the socket, so the status the base class sets is ignored. InvokeTcpClient
 * wraps a socket that is already connected, as the listener does for accepted clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace GarvaNor
{
    public class IoTcp : IoBase
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public TcpClient Client { get { return _client; } }

        public override bool Connecting { get; protected set; }

        /// <summary>
        /// Derived from the live socket on each read; the empty setter makes the base constructor's
        /// and SetConnectStatus's assignments have no effect.
        /// </summary>
        public override bool Connected
        {
            get
            {
                if (this._client != null &&
                    this._client.Client != null &&
                    this._client.Client.Connected)
                {
                    return true;
                }
                else
                { return false; }
            }
            protected set
            {
            }
        }

        /// <summary>
        /// Holds the receive area and the growing list of bytes not yet read. The socket fills
        /// buffer, TransferToReceived moves the filled part into the list, and readers take bytes
        /// from the front with Pop. Access to the list from outside this class holds _IOLockObject.
        /// </summary>
        protected class ReceiveState
        {
            public byte[] buffer = new byte[1024];
            public int offset = 0;
            public TcpClient client = null;

            public void Reset()
            {
                offset = 0;
                _received.Clear();
            }

            /// <summary>
            /// Returns the index of the first full occurrence of sub at or after start, or -1. With
            /// received "AB\r\nC" and sub "\r\n" it returns 2, while a match cut off at the end,
            /// such as "AB\r", returns -1 so the caller waits for more bytes.
            /// </summary>
            public int TryFind(int start, byte[] sub)
            {
                while (start >= 0 && start < _received.Count)
                {
                    var i2 = _received.FindIndex(start, (b) =>
                    {
                        return (b == sub[0]);
                    });
                    if (i2 < 0)
                    {
                        break;
                    }
                    bool equal = true;
                    for (int i = 1; i < sub.Length; i++)
                    {
                        if (i2 + i >= _received.Count)
                        {
                            equal = false;
                            break;
                        }
                        if (_received[i2 + i] != sub[i])
                        { equal = false; break; }
                    }
                    if (equal)
                    { return i2; }
                    else
                    { start = i2 + 1; }
                }
                return -1;
            }

            /// <summary>
            /// Moves buffer[0..offset) into the list and resets offset to 0, so the next receive
            /// can use the whole buffer again.
            /// </summary>
            public void TransferToReceived()
            {
                byte[] b = new byte[offset];
                System.Array.Copy(buffer, b, b.Length);
                offset = 0;
                _received.AddRange(b);
            }

            public bool HasReceived
            {
                get
                {
                    if (_received.Count > 0)
                    { return true; }
                    return false;
                }
            }

            public int RecvLength { get { return _received.Count; } }

            /// <summary>
            /// Removes and returns len bytes from start; callers check RecvLength or TryFind first
            /// so the range exists.
            /// </summary>
            public byte[] Pop(int start, int len)
            {
                var s = _received.GetRange(start, len).ToArray();
                _received.RemoveRange(start, len);
                return s;
            }

            private List<byte> _received = new List<byte>();
        }

        protected TcpClient _client = new TcpClient();
        /// <summary>
        /// Signalled by the BeginConnect callback, which runs on success and on failure, so Open
        /// can stop waiting before OpenTimeout.
        /// </summary>
        protected System.Threading.ManualResetEvent _connectEvent = new ManualResetEvent(false);
        protected ReceiveState _state = new ReceiveState();

        public IoTcp()
        {
            Address = "";
            Port = 0;
        }

        public IoTcp(string address, int port)
        {
            Address = address;
            Port = port;
        }

        ~IoTcp()
        {
            if (this.Connected)
            {
                _client.Close();
            }
        }

        /// <summary>
        /// A new TcpClient is made on each call because a closed one can't connect again. Open
        /// waits at most OpenTimeout ms. If the socket still isn't connected, the client is closed,
        /// Failed is reported and InvalidOperationException is thrown; otherwise Connected is
        /// reported and receiving starts.
        /// </summary>
        public override void Open()
        {
            if (Connected || Connecting)
            {
                return;
            }
            try
            {
                _client = new TcpClient();
                Connecting = true;

                SetConnectStatus(ConnectStatus.Connecting);

                _connectEvent.Reset();
                _client.BeginConnect(Address, Port, (ar) =>
                {
                    _connectEvent.Set();
                }, _client);
                _connectEvent.WaitOne(OpenTimeout, false);

                if (Connected)
                {
                    SetConnectStatus(ConnectStatus.Connected, "Connected");
                    OpLog(string.Format("{0}:{1} opened", Address, Port));

                    // 开启异步读线程BeginReceive
                    BeginReceive();
                    OpLog("Begin receiving");
                }
                else
                {
                    _client.Close();
                    SetConnectStatus(ConnectStatus.Failed, "Cannot connect remote PC");
                    throw new System.InvalidOperationException("Cannot connect remote PC.");
                }
            }
            catch (Exception ex)
            {
                ELog(string.Format("[{0}:{1}]{2}", Address, Port, ex.ToString()));
                throw ex;
            }
            finally
            {
                Connecting = false;
            }
        }

        private void BeginReceive()
        {
            // Reset drops bytes left from an earlier connection before the first receive.
            this._state.Reset();
            this._state.client = this._client;
            this._client.Client.BeginReceive(_state.buffer, _state.offset, _state.buffer.Length, SocketFlags.None
                , new AsyncCallback(ReceiveCallback), this._state);
        }

        /// <summary>
        /// Wraps an already-connected client and starts receiving at once; Address stays empty, so
        /// ToString shows the remote endpoint.
        /// </summary>
        public static IoTcp InvokeTcpClient(TcpClient client)
        {
            IoTcp ioTcp = new IoTcp();
            ioTcp._client = client;
            ioTcp.BeginReceive();
            return ioTcp;
        }

        public override void Close()
        {
            base.Close();

            // Connecting is included so a Close issued while Open is waiting also closes the
            // pending client.
            if (Connected || Connecting)
            {
                _client.Close();
                SetConnectStatus(ConnectStatus.Disconnected);
            }
        }

        public override string ToString()
        {
            // Accepted connections have no Address, so the remote endpoint is shown instead.
            if (string.IsNullOrEmpty(Address))
            {
                return string.Format("{0}", Client?.Client?.RemoteEndPoint);
            }
            return string.Format("{0}:{1}", Address, Port);
        }

        #region Received

        /// <summary>
        /// Runs on an I/O thread for each completed receive. A positive count is moved into the
        /// list under the lock, ReceivedEvent is raised, and the next receive is started. A count
        /// of 0 means the remote side closed; that case, an already closed socket and a failing
        /// socket each end the chain and report Disconnected.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            ReceiveState state = ar.AsyncState as ReceiveState;
            TcpClient client = state.client;
            try
            {
                if (client.Client != null && client.Client.Connected)
                {
                    int n = client.Client.EndReceive(ar);
                    if (n > 0)
                    {
                        state.offset += n;

                        // 将此次数据转移
                        lock (_IOLockObject)
                        {
                            state.TransferToReceived();
                        }
                        // Raised after the bytes are in the list, so handlers can already read
                        // them.
                        NotifyDataReceived();

                        // remember to begin async reading
                        client.Client.BeginReceive(state.buffer, state.offset, state.buffer.Length - state.offset, SocketFlags.None
                            , new AsyncCallback(ReceiveCallback), state);
                    }
                    else
                    {
                        // server stop response
                        client.Close();
                        SetConnectStatus(ConnectStatus.Disconnected, "Closed by remote.");
                    }
                }
                else
                {
                    // client had closed
                    SetConnectStatus(ConnectStatus.Disconnected, "Closed by user.");
                }
            }
            catch (Exception ex)
            {
                // client force close

                SetConnectStatus(ConnectStatus.Disconnected, ex.ToString());
            }
        }

        public override bool HasReceived
        {
            get
            {
                return Connected && _state.HasReceived;
            }
        }

        #endregion

        #region Read

        public override byte[] ReadExisting()
        {
            if (!Connected)
            {
                return null;
            }
            lock (_IOLockObject)
            {
                var existingLen = this._state.RecvLength;
                if (existingLen > 0)
                {
                    return this._state.Pop(0, existingLen);
                }
                return null;
            }
        }

        /// <summary>
        /// Waits until at least count bytes are buffered and then pops exactly count, so it never
        /// returns a short count. It throws TimeoutException when timeout passes first (a negative
        /// timeout waits while connected) and InvalidOperationException if the connection drops.
        /// With count 4 and 2 bytes buffered, it sleeps in 10 ms steps until 2 more arrive.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count, int timeout)
        {
            if (!Connected)
            {
                if (AutoOpen)
                {
                    Open();
                }
                else { throw new InvalidOperationException("Connection is not opened."); }
            }

            {
                DateTime start = DateTime.Now;
                bool read = false;
                while (Connected &&
                       (timeout < 0 || (DateTime.Now - start).TotalMilliseconds < timeout))
                {
                    if (_state.RecvLength >= count)
                    {
                        // read
                        byte[] b = null;
                        lock (_IOLockObject)
                        {
                            b = _state.Pop(0, count);
                        }
                        Array.Copy(b, 0, buffer, offset, count);
                        read = true;
                        break;
                    }
                    Thread.Sleep(10);
                }

                if (!Connected)
                {
                    throw new InvalidOperationException("Connection is closed.");
                }
                if (!read)
                {
                    throw new TimeoutException();
                }
                LastReceivedTime = DateTime.Now;
                DtLog(string.Format("[R<--]({0}){1}", buffer.Length, Encoding.GetString(buffer)));
                return count;
            }
        }

        /// <summary>
        /// Scans the buffered bytes for the encoded NewLine, pops the line together with its
        /// terminator, and decodes only the part before it: with NewLine "\r\n" and "OK\r\nNEXT"
        /// buffered, it returns "OK" and leaves "NEXT". The timeout is checked after each scan, so
        /// timeout 0 still makes one attempt, and a negative timeout waits while connected.
        /// </summary>
        public override string ReadLine(int timeout)
        {
            if (!Connected)
            {
                if (AutoOpen)
                {
                    Open();
                }
                else { throw new InvalidOperationException("Connection is not opened."); }
            }

            {
                // Encoding the terminator with the same Encoding keeps the byte search consistent
                // with the decoding below.
                var newLineBytes = Encoding.GetBytes(NewLine);
                var start = DateTime.Now;
                string line = null;

                while (Connected)
                {
                    if (_state.HasReceived)
                    {
                        lock (_IOLockObject)
                        {
                            var iNewLine = _state.TryFind(0, newLineBytes);
                            if (iNewLine >= 0)
                            {
                                byte[] nb = _state.Pop(0, iNewLine + newLineBytes.Length);
                                line = Encoding.GetString(nb, 0, iNewLine);
                                break;
                            }
                        }
                    }

                    if (timeout >= 0)
                    {
                        if ((DateTime.Now - start).TotalMilliseconds > timeout)
                        {
                            break;
                        }
                    }

                    Thread.Sleep(10);
                }

                if (!Connected)
                {
                    throw new InvalidOperationException("Connection is closed.");
                }
                if (line == null)
                {
                    throw new TimeoutException();
                }
                LastReceivedTime = DateTime.Now;
                DtLog(string.Format("[RL<--]({0}){1}", line.Length, line));
                return line;
            }
        }
        #endregion

        #region Write

        /// <summary>
        /// The stream's WriteTimeout is in milliseconds, and the bytes are sent unchanged.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count, int timeout)
        {
            if (!Connected)
            {
                if (AutoOpen)
                {
                    Open();
                }
                else { throw new InvalidOperationException("Connection is not opened."); }
            }

            {
                NetworkStream ns = _client.GetStream();
                ns.WriteTimeout = timeout;
                ns.Write(buffer, offset, count);
                DtLog(string.Format("[W-->]({0}){1}", buffer.Length, Encoding.GetString(buffer)));
            }
        }

        public override void WriteLine(string text, int timeout)
        {
            if (!Connected)
            {
                if (AutoOpen)
                {
                    Open();
                }
                else { throw new InvalidOperationException("Connection is not opened."); }
            }

            {
                NetworkStream ns = _client.GetStream();
                ns.WriteTimeout = timeout;
                // Text and NewLine are encoded together and sent in one write.
                var line = Encoding.GetBytes(text + NewLine);
                ns.Write(line, 0, line.Length);
                DtLog(string.Format("[WL-->]({0}){1}", text.Length, text));
            }
        }

        #endregion
    }
}
