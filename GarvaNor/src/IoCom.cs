/*
 * Serial-port channel built on System.IO.Ports.SerialPort. Open creates a new port from the
 * current property values, so changes to PortName, Baudrate and the framing settings take effect
 * on the next Open. Every read and write first checks Connected, then either opens the port when
 * AutoOpen is set or throws InvalidOperationException. Line reads and writes copy NewLine and
 * Encoding onto the port on each call. A non-empty AddressPrefix is put before each written line
 * and stripped from each received line that starts with it.
 */
using System;
using System.Text;

namespace GarvaNor
{
    public class IoCom : IoBase
    {
        public string PortName { get; set; }
        public int Baudrate { get; set; }
        public System.IO.Ports.Parity Parity { get; set; }
        public int DataBits { get; set; }
        public System.IO.Ports.StopBits StopBits { get; set; }
        /// <summary>
        /// Written before each outgoing line and removed from the start of incoming lines; null or
        /// empty turns both off.
        /// </summary>
        public string AddressPrefix { get; set; }

        /// <summary>
        /// Replaced by a fresh instance on every Open.
        /// </summary>
        private System.IO.Ports.SerialPort _Port = new System.IO.Ports.SerialPort();

        /// <summary>
        /// Defaults to 9600 baud, 8 data bits, no parity and one stop bit.
        /// </summary>
        public IoCom()
        {
            Baudrate = 9600;
            Parity = System.IO.Ports.Parity.None;
            DataBits = 8;
            StopBits = System.IO.Ports.StopBits.One;
        }
        public IoCom(string portName)
        {
            PortName = portName;
            Baudrate = 9600;
            Parity = System.IO.Ports.Parity.None;
            DataBits = 8;
            StopBits = System.IO.Ports.StopBits.One;
        }
        public IoCom(string portName, int baudrate)
        {
            PortName = portName;
            Baudrate = baudrate;
            Parity = System.IO.Ports.Parity.None;
            DataBits = 8;
            StopBits = System.IO.Ports.StopBits.One;
        }
        public IoCom(string portName, int baudrate, int dataBits, System.IO.Ports.Parity parity, System.IO.Ports.StopBits stopBits)
        {
            PortName = portName;
            Baudrate = baudrate;
            DataBits = dataBits;
            Parity = parity;
            StopBits = stopBits;
        }

        ~IoCom()
        {
            if (Connected)
            {
                _Port.Close();
            }
        }

        public override bool Connecting { get; protected set; }
        public override bool Connected { get; protected set; }

        /// <summary>
        /// Reports Connecting, then Connected or Failed, through SetConnectStatus, and failures are
        /// logged and rethrown to the caller. Connecting is cleared in finally so a failed attempt
        /// can be retried.
        /// </summary>
        public override void Open()
        {
            if (Connected || Connecting)
            {
                return;
            }
            try
            {
                {
                    Connecting = true;
                    SetConnectStatus(ConnectStatus.Connecting);
                    _Port = new System.IO.Ports.SerialPort();
                    _Port.PortName = this.PortName;
                    _Port.BaudRate = this.Baudrate;
                    _Port.Parity = this.Parity;
                    _Port.DataBits = this.DataBits;
                    _Port.StopBits = this.StopBits;
                    // Incoming bytes on the new port raise the base ReceivedEvent through
                    // OnDataReceived.
                    _Port.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(OnDataReceived);
                    try
                    {
                        _Port.Open();
                        SetConnectStatus(ConnectStatus.Connected);
                        OpLog(string.Format("{0}:{1} opened", PortName, Baudrate));
                    }
                    catch (Exception ex)
                    {
                        SetConnectStatus(ConnectStatus.Failed, ex.ToString());
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                ELog("Open COM: " + ex.ToString());
                throw ex;
            }
            finally
            {
                Connecting = false;
            }
        }

        public override void Close()
        {
            // base.Close clears AutoOpen first, so later reads and writes throw instead of
            // reopening the port.
            base.Close();

            // Nothing is reported when the port is not open.
            if (!Connected)
                return;
            {
                if (_Port != null)
                {
                    _Port.Close();
                }
                SetConnectStatus(ConnectStatus.Disconnected);
                OpLog(string.Format("{0}:{1} closed", PortName, Baudrate));
            }
        }

        public override string ToString()
        {
            return string.Format("{0}:{1},{2},{3},{4}", PortName, Baudrate, Parity, DataBits, StopBits);
        }

        #region Received

        private void OnDataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            NotifyDataReceived();
        }

        public override bool HasReceived
        {
            get
            {
                return Connected && _Port.BytesToRead > 0;
            }
        }

        #endregion

        /// <summary>
        /// With prefix "#1", "#1OK" becomes "OK", while "OK" and a null line come back unchanged.
        /// The comparison is case-sensitive.
        /// </summary>
        private string TryRemoveAddressPrefix(string line)
        {
            if (AddressPrefix?.Length > 0)
            {
                if (line?.Length >= AddressPrefix?.Length)
                {
                    if (line.Substring(0, AddressPrefix.Length) == AddressPrefix)
                    {
                        return line.Substring(AddressPrefix.Length);
                    }
                }
            }
            return line;
        }

        private string TryAppendAddressPrefix(string line)
        {
            if (AddressPrefix?.Length > 0)
            {
                return AddressPrefix + line;
            }
            return line;
        }

        #region Read

        /// <summary>
        /// Takes everything the port has buffered without waiting; it returns null, never an empty
        /// array, when disconnected or when nothing is pending.
        /// </summary>
        public override byte[] ReadExisting()
        {
            if (!Connected)
            {
                return null;
            }
            {
                var existingLen = this._Port.BytesToRead;
                if (existingLen > 0)
                {
                    byte[] buffer = new byte[existingLen];
                    _Port.Read(buffer, 0, buffer.Length);
                    return buffer;
                }
                return null;
            }
        }

        /// <summary>
        /// Loops until count bytes have arrived, giving each port read only the time left. With
        /// timeout 1000 and 4 of 10 bytes read after 300 ms, the next read waits up to about 700 ms
        /// for the other 6. SerialPort.Read throws TimeoutException when nothing arrives in that
        /// time, and the exception leaves this method; the count is returned when the deadline
        /// passes between reads.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count, int timeout)
        {
            if (!Connected)
            {
                if (AutoOpen)
                {
                    Open();
                }
                else { throw new InvalidOperationException("Port is not opened."); }
            }
            {
                var start = DateTime.Now;
                var actualCount = 0;
                while (count > 0)
                {
                    var msTimeout = timeout - (int)(DateTime.Now - start).TotalMilliseconds;
                    if (msTimeout <= 0)
                    { break; }
                    _Port.ReadTimeout = msTimeout; // 单位是ms   
                    int n = _Port.Read(buffer, offset, count);
                    offset += n;
                    actualCount += n;
                    count -= n;
                    if (n > 0)
                    {
                        LastReceivedTime = DateTime.Now;
                    }
                }
                DtLog(string.Format("[R<--]({0}){1}", buffer.Length, Encoding.GetString(buffer)));
                return actualCount;
            }
        }

        /// <summary>
        /// Blocks until SerialPort.ReadLine sees NewLine or timeout ms pass, when it throws the
        /// TimeoutException that the base polling loops rely on. NewLine and Encoding are copied
        /// onto the port first so changes to those base properties apply.
        /// </summary>
        public override string ReadLine(int timeout)
        {
            if (!Connected)
            {
                if (AutoOpen)
                {
                    Open();
                }
                else { throw new InvalidOperationException("Port is not opened."); }
            }
            {
                this._Port.ReadTimeout = timeout; // 单位是ms
                this._Port.NewLine = this.NewLine;
                this._Port.Encoding = this.Encoding;
                string line = _Port.ReadLine();
                // The prefix is removed before logging and returning, so callers and
                // WriteReadMeaningfulLine see only the payload.
                line = TryRemoveAddressPrefix(line);
                LastReceivedTime = DateTime.Now;
                DtLog(string.Format("[RL<--]({0}){1}", line.Length, line));
                return line;
            }
        }

        #endregion

        #region Write

        /// <summary>
        /// Bytes are written as given, with neither NewLine nor AddressPrefix added.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count, int timeout)
        {
            if (!Connected)
            {
                if (AutoOpen)
                {
                    Open();
                }
                else { throw new InvalidOperationException("Port is not opened."); }
            }
            {
                this._Port.WriteTimeout = timeout; // 单位是ms
                _Port.Write(buffer, offset, count);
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
                else { throw new InvalidOperationException("Port is not opened."); }
            }
            {
                this._Port.WriteTimeout = timeout; // 单位是ms
                this._Port.NewLine = this.NewLine;
                this._Port.Encoding = this.Encoding;
                // The prefix goes before the text and the port appends NewLine; the data log shows
                // the text without the prefix.
                _Port.WriteLine(TryAppendAddressPrefix(text));
                DtLog(string.Format("[WL-->]({0}){1}", text.Length, text));
            }
        }

        #endregion
    }
}
