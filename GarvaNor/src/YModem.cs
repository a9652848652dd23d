/*
 * Sends one or more streams to a device over a serial or TCP connection using YMODEM batch
 * transfer with 1024-byte blocks and a CRC-16. DoDownload drives the session: for each file it
 * waits for the receiver's 'C', then sends block 0 with name, size and address, the numbered data
 * blocks and an EOT, and after the last file it sends an all-zero block 0. PacketComm handles each
 * send-and-wait step, retrying on timeouts and NAKs up to MaxRetries, while BuildPacket, CalcCRC16
 * and ToCRCBytes frame the bytes. The connection is bound through Invoke, OpenCom or OpenNet, and
 * the timing and size properties feed progress and speed figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace GarvaNor
{
    /// <summary>
    /// YModem 实现.
    /// </summary>
    public class YModem
    {
        #region 定义
        /// <summary>
        /// 通訊結果.
        /// </summary>
        public enum EComResult
        {
            /// <summary>
            /// 成功.
            /// </summary>
            OK,

            /// <summary>
            /// 設備中斷.
            /// </summary>
            DeviceAbort,

            /// <summary>
            /// 超時.
            /// </summary>
            Timeout,

            /// <summary>
            /// 不期望的應答.
            /// </summary>
            UnexpectedAnswer,

            /// <summary>
            /// 超過最大重試.
            /// </summary>
            ExceedMaxRetry,

            /// <summary>
            /// 不支持的請求.
            /// </summary>
            UnsupportedRequest,

            /// <summary>
            /// 客戶終止.
            /// </summary>
            UserTerminate,

            /// <summary>
            /// 請求從頭重來.
            /// </summary>
            Restart,

            /// <summary>
            /// 文件損壞.
            /// </summary>
            FileIsDamaged,

            Other,

        }

        /// <summary>
        /// Called after each acknowledged data block with the bytes sent so far and the total of
        /// all streams.
        /// </summary>
        public delegate void ProgressDG(long doneSize, long totalSize);
        /// <summary>
        /// Receives readable status and error lines; every use checks it for null first.
        /// </summary>
        public delegate void AddLogDG(string message);
        #endregion

        #region 屬性
        /// <summary>
        /// 連接.
        /// </summary>
        protected IoBase _conn;

        /// <summary>
        /// 總重試次數.
        /// </summary>
        public int TotalRetries { get; protected set; }

        /// <summary>
        /// 總大小.
        /// </summary>
        public Int64 TotalSize { get; protected set; }

        /// <summary>
        /// 當前已成功發送的長度.
        /// </summary>
        public Int64 DoneSize { get; protected set; }

        /// <summary>
        /// 開始時間.
        /// </summary>
        public DateTime StartTime { get; protected set; }

        /// <summary>
        /// 已耗費時間.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get
            {
                // Uses local wall-clock time, so it means something only after DoDownload has set
                // StartTime.
                return DateTime.Now - StartTime;
            }
        }

        /// <summary>
        /// 剩餘時間.
        /// </summary>
        public TimeSpan RemainingTime
        {
            get
            {
                // 剩餘字節數.
                Int64 reSize = TotalSize - DoneSize;
                if (reSize < 0)
                {
                    reSize = 0;
                }
                // 剩余耗时
                double sec = 0;
                if (AverageBPS > 0)
                {
                    // Bytes divided by bits per second, times 8, gives seconds: 10000 bytes left
                    // at 8000 bit/s is 10 s, and with no speed yet the estimate is zero.
                    sec = reSize / AverageBPS * 8;
                }
                // The int cast drops fractions of a second.
                return new TimeSpan(0, 0, (int)sec);
            }
        }

        /// <summary>
        /// 位元每秒.
        /// </summary>
        public double BPS { get; protected set; }

        /// <summary>
        /// 千位元每秒.
        /// </summary>
        public double KBPS
        {
            get
            {
                // Divides by 1024, not 1000.
                return this.BPS / 1024;
            }
        }

        /// <summary>
        /// 平均位元每秒.
        /// </summary>
        public double AverageBPS
        {
            get
            {
                if (ElapsedTime.TotalSeconds > 0)
                {
                    // Counts only payload bytes credited to DoneSize, e.g. 2048 bytes over 2 s
                    // give 8192 bit/s, which AverageKBPS reports as 8.
                    return this.DoneSize * 8 / ElapsedTime.TotalSeconds;
                }

                return 0;
            }
        }

        /// <summary>
        /// 平均千位元每秒.
        /// </summary>
        public double AverageKBPS
        {
            get
            {
                return AverageBPS / 1024;
            }
        }

        /// <summary>
        /// 最大重試次數.
        /// </summary>
        public int MaxRetries { get; set; } = 10;

        #endregion

        #region 方法
        /// <summary>
        /// 绑定连接对象.
        /// </summary>
        /// <param name="conn"></param>
        public void Invoke(IoBase conn)
        {
            // Binds a connection without opening it; OpenCom and OpenNet then leave it untouched,
            // since they act only when no connection is bound.
            _conn = conn;
        }

        /// <summary>
        /// 打开COM.
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudrate"></param>
        public void OpenCom(string portName, int baudrate)
        {
            if (_conn == null)
            {
                // Line settings are fixed at 8 data bits, no parity and one stop bit; only the
                // port name and baud rate come from the caller.
                IoCom iocom = new IoCom() { PortName = portName, Baudrate = baudrate, Parity = Parity.None, DataBits = 8, StopBits = StopBits.One };
                _conn = iocom;

                _conn.Open();
            }
        }

        /// <summary>
        /// 打开TCP/IP连接.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="port"></param>
        public void OpenNet(string address, int port)
        {
            if (_conn == null)
            {
                IoTcp conn = new IoTcp() { Address = address, Port = port };
                _conn = conn;

                _conn.Open();
            }
        }

        /// <summary>
        /// 關閉連接.
        /// </summary>
        public void Close()
        {
            if (_conn.Connected)
            {
                _conn.Close();
            }

            // Clearing the field lets a later OpenCom or OpenNet create a new connection.
            _conn = null;
        }

        /// <summary>
        /// 丟弃接收緩衝區中的所有字節.
        /// </summary>
        protected virtual void DiscardInBuffer()
        {
            // DoDownload calls this before waiting for each file's first 'C', so bytes left over
            // from an earlier exchange are not read as a request.
            if (_conn.Connected)
            {
                _conn.ClearRXBuffer();
            }
        }

        /// <summary>
        /// DoDownload sets this to false at its start; setting it to true makes DoDownload's wait
        /// and send loops return UserTerminate at their next check, after the current read or block
        /// exchange finishes.
        /// </summary>
        public bool Aborted
        {
            set;
            get;
        }

        /// <summary>
        /// 数据传输交互.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="timeout"></param>
        /// <param name="addLogDG"></param>
        /// <returns></returns>
        protected EComResult PacketComm(byte[] data, int timeout, AddLogDG addLogDG)
        {
            // retry counts failures within this one exchange, while TotalRetries keeps a running
            // count across exchanges and is not reset anywhere in this class.
            int retry = 0;
            int b = 0;
            // resend starts true so the first pass writes data; with null data the method only
            // waits for a reply.
            bool resend = true;
            try
            {
                while (true)
                {
                    // ClearRXBuffer is called on every pass, before the write and the wait, so the
                    // byte read next belongs to this exchange.
                    _conn.ClearRXBuffer();

                    if (resend && (data != null))
                    {
                        resend = false;
                        _conn.Write(data, 0, data.Length);
                    }

                    // wait for ACK byte
                    this._conn.ReadTimeout = timeout;

                    try
                    {
                        // Each wait uses the same timeout, so with only timeouts the exchange
                        // gives up after MaxRetries waits, e.g. 10 waits of 10 s from DoDownload.
                        b = this._conn.ReadByte();
                    }
                    catch (Exception ex) when (ex is InvalidOperationException || ex is IOException)
                    {
                        // 用戶手動終止
                        if (addLogDG != null)
                        {
                            addLogDG(GlobalVar.userTerminatedCommunicationString);
                        }
                        // An InvalidOperationException or IOException from the read is reported as
                        // the user ending the session.
                        return EComResult.UserTerminate;
                    }
                    catch (TimeoutException)
                    {
                        // A timeout makes the next pass write the packet again.
                        resend = true;
                        retry++;
                        TotalRetries++;

                        // 超時重試.
                        if (retry < this.MaxRetries)
                        {
                            if (addLogDG != null)
                            {
                                addLogDG("Retry because of timeout");
                            }
                            continue;
                        }
                        else
                        {
                            if (addLogDG != null)
                            {
                                addLogDG(GlobalVar.timeoutOccurredString);
                            }
                            return EComResult.Timeout;
                        }
                    }

                    // 是否ACK.
                    if (b == 0x06)
                    {
                        // 正確的應答
                        return EComResult.OK;
                    }
                    // 不是ACK
                    else
                    {
                        // 是否NAK.
                        if (b == 0x15)
                        {
                            // NAK,需要重試
                            resend = true;
                            // NAK means the block was rejected, so it is resent; with MaxRetries
                            // 10 the tenth NAK ends the exchange with ExceedMaxRetry.
                            retry++;
                            TotalRetries++;

                            if (retry < this.MaxRetries)
                            {
                                if (addLogDG != null)
                                {
                                    addLogDG("Retry because of NAK");
                                }
                                continue;
                            }
                            else
                            {
                                if (addLogDG != null)
                                {
                                    addLogDG(GlobalVar.maxRetryCountReachedString);
                                }
                                return EComResult.ExceedMaxRetry;
                            }
                        }
                        // 是否CAN
                        else if (b == 0x18)
                        {
                            // Client Abort
                            _conn.ReadTimeout = 2000;
                            // After CAN the device may send a reason; one CRLF-terminated line is
                            // read with a 2-second limit for the log, and a failed read only
                            // changes the message.
                            _conn.NewLine = "\r\n";
                            try
                            {
                                string rs = _conn.ReadLine();
                                if (addLogDG != null)
                                {
                                    addLogDG(string.Format("Device cancelled the dialog. {0}", rs));
                                }
                            }
                            catch
                            {
                                if (addLogDG != null)
                                {
                                    addLogDG("Device cancelled the dialog.");
                                }
                            }

                            return EComResult.DeviceAbort;
                        }
                        // 'C'請求
                        else if (b == 0x43)
                        {
                            // 該連線上來就跳出一個Dummy C來...
                            // 有可能是設備側預先緩衝好最大字元所導致的異常情況.

                            // This is not a Packet Action Request, just ignore it, and retry.

                            retry++;
                            // A stray 'C' leaves resend false, so the packet is not written again;
                            // the loop just waits for another byte, and too many of these return
                            // Restart.
                            TotalRetries++;

                            if (retry < this.MaxRetries)
                            {
                                if (addLogDG != null)
                                {
                                    addLogDG("Ignore dummy 'C'");
                                }
                                continue;
                            }
                            else
                            {
                                if (addLogDG != null)
                                {
                                    addLogDG(GlobalVar.maxRetryCountReachedString);
                                }
                                return EComResult.Restart;
                            }
                        }
                        // 其他请求
                        else
                        {
                            // Any other byte resends the packet; after MaxRetries failures the
                            // loop breaks out to the UnexpectedAnswer report below.
                            resend = true;
                            retry++;
                            TotalRetries++;

                            if (retry >= this.MaxRetries)
                            {
                                break;
                            }
                            else
                            {
                                if (addLogDG != null)
                                {
                                    addLogDG(string.Format("Retry because of Unknow char: [{0}]", b));
                                }
                            }
                        }
                    }
                }

                // A zero byte is logged as null instead of being cast to a character.
                if (b == 0)
                {
                    if (addLogDG != null)
                    {
                        addLogDG(string.Format("Unexpected answer(null[{0}])", b));
                    }
                }
                else
                {
                    if (addLogDG != null)
                    {
                        addLogDG(string.Format("Unexpected answer({0}[{1}])", (char)b, b));
                    }
                }
                return EComResult.UnexpectedAnswer;
            }
            catch (Exception ex)
            {
                if (addLogDG != null)
                {
                    addLogDG(ex.Message);
                }
                // Any other exception, including one from Write, is reported as UserTerminate.
                return EComResult.UserTerminate;
            }
        }

        /// <summary>
        /// Reverses in place by swapping from both ends; the middle byte of an odd-length array
        /// stays put.
        /// </summary>
        public static void ReverseBytesArray(byte[] arr)
        {
            for (int i = 0; i < arr.Length / 2; i++)
            {
                byte tmp = arr[i];
                arr[i] = arr[arr.Length - i - 1];
                arr[arr.Length - i - 1] = tmp;
            }
        }

        private byte[] ToCRCBytes(ushort val)
        {
            byte[] result = BitConverter.GetBytes(val);
            // Puts the high byte first whatever the machine's byte order, e.g. 0x1234 becomes 0x12
            // 0x34, the order YMODEM sends the CRC in.
            if (BitConverter.IsLittleEndian) { ReverseBytesArray(result); }
            return result;
        }

        /// <summary>
        /// Bitwise CRC-16 with polynomial 0x1021 (4129) and initial value 0, the CRC-16/XMODEM
        /// variant: each byte is XORed into the high byte, then eight steps shift the register left
        /// most significant bit first.
        /// </summary>
        private ushort CalcCRC16(byte[] buf, int offset, int count)
        {
            ushort crc = 0;
            for (int i = 0; i < count; i++)
            {
                crc = (ushort)(crc ^ (buf[i + offset] << 8));
                for (int j = 0; j < 8; j++)
                {
                    // 32768 is 0x8000, the bit about to be shifted out.
                    if ((crc & 32768) != 0)
                    {
                        crc = (ushort)((crc << 1) ^ 4129);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            return crc;
        }

        /// <summary>
        /// 傳輸包構造.
        /// </summary>
        /// <param name="packetNo"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        private byte[] BuildPacket(byte packetNo, byte[] content)
        {
            byte packType = 0;     // SOH(128)或STX(1024)
            // Three header bytes plus two CRC bytes: 133 bytes for a 128-byte block, 1029 for a
            // 1024-byte block.
            byte[] sendbuf = new byte[content.Length + 5];               // 發送緩衝
            // The CRC covers only the content, not the header bytes.
            byte[] crc = this.ToCRCBytes(this.CalcCRC16(content, 0, content.Length));    // 计算CRC

            // Determine block type
            if (content.Length == 128)
            {
                // 1 and 2 are the SOH and STX header bytes that tell the receiver the block size.
                packType = 1;
            }
            else if (content.Length == 1024)
            {
                packType = 2;
            }
            else
            {
                // Any other length yields null; every caller here passes a 128- or 1024-byte
                // array.
                return null;
            }

            // Now the sending buffer can be filled
            sendbuf.SetValue(packType, 0);
            sendbuf.SetValue(packetNo, 1);
            // The complement lets the receiver check the block number, e.g. block 1 is followed by
            // 0xFE.
            sendbuf.SetValue((byte)~packetNo, 2);
            content.CopyTo(sendbuf, 3);
            crc.CopyTo(sendbuf, sendbuf.Length - 2);

            return sendbuf;
        }

        /// <summary>
        /// 构建0号数据包.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="fileLength"></param>
        /// <param name="startAddress"></param>
        /// <returns></returns>
        private byte[] BuildZeroPacket(string name, long fileLength, uint startAddress)
        {
            // The block starts zero-filled, so the separators between fields and all unused bytes
            // are 0.
            byte[] content = new byte[128];
            Encoding enc = Encoding.ASCII;

            byte[] pName = enc.GetBytes(name);
            byte[] pLength = enc.GetBytes(string.Format("{0} ", fileLength));
            byte[] pAddress = enc.GetBytes(string.Format("{0} ", startAddress));

            // 如果内容超长.
            int rest = 1 + pLength.Length + 1 + pAddress.Length;
            // rest covers the NUL after the name, the length text with its space, a second NUL and
            // the address text; a name too long for the remaining room is cut, e.g. length "1000 "
            // and address "0 " give rest 9 and leave 119 bytes for the name.
            if (pName.Length + rest > content.Length)
            {
                pName = pName.Take(content.Length - rest).ToArray();
            }

            pName.CopyTo(content, 0);
            pLength.CopyTo(content, pName.Length + 1);
            // Example: name "a.bin", length 1000 and address 0 give "a.bin", NUL, "1000 ", NUL, "0
            // " and zeros, with the address at offset 12.
            pAddress.CopyTo(content, pName.Length + 1 + pLength.Length + 1);

            return BuildPacket(0, content);
        }

        /// <summary>
        /// 构建结束传输数据包
        /// </summary>
        /// <returns></returns>
        private byte[] BuildEndPacket()
        {
            // A block 0 with no file name tells the receiver that the batch has ended.
            byte[] content = new byte[128];

            return BuildPacket(0, content);
        }

        /// <summary>
        /// 进行下载.
        /// </summary>
        /// <param name="filepathname"></param>
        /// <param name="progressDG"></param>
        /// <param name="addLogDG"></param>
        public EComResult DoDownload(string filepathname, ProgressDG progressDG, AddLogDG addLogDG)
        {
            // Only the file name without its directory goes into block 0, with start address 0.
            string filename = Path.GetFileName(filepathname);
            try
            {
                using (FileStream fs = File.OpenRead(filepathname))
                {
                    return DoDownload(filename, fs, 0, progressDG, addLogDG);
                }
            }
            catch (Exception ex)
            {
                if (addLogDG != null)
                {
                    addLogDG("Error: " + ex.Message);
                }
                // Failures to open or read the file are logged and returned as Other.
                return EComResult.Other;
            }
        }

        /// <summary>
        /// 进行下载.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="stream"></param>
        /// <param name="address">地址</param>
        /// <param name="progressDG"></param>
        /// <param name="addLogDG"></param>
        public EComResult DoDownload(string name, Stream stream, uint address,
            ProgressDG progressDG, AddLogDG addLogDG)
        {
            // Wraps the single stream in one-element arrays for the batch overload.
            return DoDownload(new string[] { name }, new Stream[] { stream }, new uint[]{address},
                progressDG, addLogDG);
        }

        /// <summary>
        /// 进行下载.
        /// </summary>
        /// <param name="names"></param>
        /// <param name="streams"></param>
        /// <param name="addresses">地址</param>
        /// <param name="progressDG"></param>
        /// <param name="addLogDG"></param>
        public EComResult DoDownload(string[] names, Stream[] streams, uint[] addresses,
            ProgressDG progressDG, AddLogDG addLogDG)
        {
            // names, streams and addresses are matched by index and need the same length; at least
            // one entry is needed, since the loop reads index 0 before checking the count.
            try
            {
                this.Aborted = false;

                DoneSize = 0;
                TotalSize = 0;

                // delay is the per-read timeout while waiting on the receiver, comToMs the
                // per-reply timeout inside PacketComm, and serviceToMs (20 s) the overall limit on
                // the waits after block 0 and after the last EOT.
                int delay = 1000;
                int comToMs = 10000;
                int serviceToMs = comToMs * 2;

                // One 1024-byte buffer is reused for every data block, so every data packet is an
                // STX block.
                byte[] buffer = new byte[1024];
                byte[] packet;

                // 表示EOT
                byte[] finishBytes = new byte[] { 0x04 };

                byte packetNo = 0;

                EComResult rs = EComResult.OK;

                // Summing Length requires streams that support it, such as seekable ones; progress
                // then covers the whole batch.
                foreach (Stream sm in streams)
                {
                    TotalSize += sm.Length;
                }

                StartTime = DateTime.Now;

                int idxFile = 0;

                while (true)
                {
                    // 发送0号数据包
                    string name = names[idxFile];
                    Stream stream = streams[idxFile];
                    uint address = addresses[idxFile];
                    // idxFile is advanced here, so the log lines below count files from 1.
                    idxFile++;

                    byte b = 0;

                    this.DiscardInBuffer();

                    if (addLogDG != null)
                    {
                        addLogDG(string.Format("Sending block #{0}/{1}...", idxFile, streams.Length));
                    }
                    if (addLogDG != null)
                    {
                        addLogDG(string.Format("Block #{0} size: {1}", idxFile, stream.Length));
                    }

                    if (addLogDG != null)
                    {
                        addLogDG("Waiting for the connection...");
                    }

                    // This wait has no overall limit: read timeouts are ignored and other bytes
                    // are logged and skipped, so it ends only on 'C', on Aborted, or when a read
                    // throws something else.
                    while (!Aborted)
                    {
                        try
                        {
                            this._conn.ReadTimeout = delay;
                            b = this._conn.ReadByte();
                            if (b == 0x43)
                            {
                                break;
                            }
                            if (addLogDG != null)
                            {
                                addLogDG(string.Format("Receive unrecognised character({0}[{1}]), waiting for next...", (char)b, b));
                            }
                        }
                        catch (TimeoutException)
                        {
                        }
                        catch
                        {
                            if (addLogDG != null)
                            {
                                addLogDG("User stopped the service");
                            }
                            return EComResult.UserTerminate;
                        }
                    }

                    if (Aborted)
                    {
                        return EComResult.UserTerminate;
                    }

                    if (b == 0x43)
                    {
                        if (addLogDG != null)
                        {
                            addLogDG("Send #0 packet...");
                        }
                        // Block 0 goes through PacketComm and must be ACKed; any other outcome
                        // ends the whole batch with UnexpectedAnswer.
                        packet = BuildZeroPacket(name, stream.Length, address);
                        rs = this.PacketComm(packet, comToMs, addLogDG);
                        if (rs != EComResult.OK)
                        {
                            if (addLogDG != null)
                            {
                                addLogDG(string.Format("Unexpected #0 result {0}", rs));
                            }
                            return EComResult.UnexpectedAnswer;
                        }
                    }

                    // 进行数据传输.
                    DateTime dtStarted = DateTime.Now;

                    if (addLogDG != null)
                    {
                        addLogDG("Waiting for the content request...");
                    }

                    // After block 0 the receiver is expected to send another 'C' asking for data;
                    // this wait stops after serviceToMs even though each read times out after
                    // delay.
                    while (!Aborted)
                    {
                        if ((DateTime.Now - dtStarted).TotalMilliseconds > serviceToMs)
                        {
                            return EComResult.Timeout;
                        }
                        try
                        {
                            this._conn.ReadTimeout = delay;
                            b = this._conn.ReadByte();
                            // Any byte ends the wait; it is checked against 'C' below.
                            break;
                        }
                        catch (TimeoutException)
                        {
                        }
                        catch
                        {
                            if (addLogDG != null)
                            {
                                addLogDG("User stopped the service");
                            }
                            return EComResult.UserTerminate;
                        }
                    }
                    if (Aborted)
                    {
                        return EComResult.UserTerminate;
                    }

                    if (b == 0x43)
                    {
                        if (addLogDG != null)
                        {
                            addLogDG("Send content packets...");
                        }
                        // Rewinds the stream, so bytes the caller had already read from it are
                        // sent as well.
                        stream.Seek(0, SeekOrigin.Begin);
                        // Data blocks are numbered from 1 for every file; the byte counter wraps
                        // from 255 to 0, as YMODEM block numbers do.
                        packetNo = 1;

                        // 发送数据.
                        while (!Aborted)
                        {
                            DateTime dtPacket = DateTime.Now;

                            int cnt = stream.Read(buffer, 0, buffer.Length);
                            if (cnt == 0)
                            {
                                // A read of 0 bytes means the stream is exhausted; an empty stream
                                // sends no data blocks, only the EOT.
                                break;
                            }

                            if (cnt < buffer.Length)
                            {
                                // A short last block is padded with byte 26 (0x1A) up to 1024
                                // bytes; DoneSize still counts only the cnt real bytes.
                                for (int i = cnt; i < buffer.Length; i++)
                                {
                                    buffer.SetValue((byte)26, i);
                                }
                            }
                            packet = this.BuildPacket(packetNo, buffer);

                            rs = this.PacketComm(packet, comToMs, addLogDG);
                            if (rs != EComResult.OK)
                            {
                                if (addLogDG != null)
                                {
                                    addLogDG(string.Format("Unexpected #{0} packet result {1}", packetNo, rs));
                                }
                                // Any failed block ends the batch; the exact PacketComm result
                                // goes only to the log.
                                return EComResult.UnexpectedAnswer;
                            }

                            // 计算BPS
                            TimeSpan ts = DateTime.Now - dtPacket;
                            // Speed of this one packet including header and CRC, e.g. 1029 bytes
                            // in 0.1 s give 82320 bit/s.
                            BPS = packet.Length * 8 / ts.TotalSeconds;

                            DoneSize += cnt;
                            // 调用进度
                            if (progressDG != null)
                            {
                                progressDG(DoneSize, TotalSize);
                            }
                            packetNo++;
                        }

                        // 结束传输.
                        rs = this.PacketComm(finishBytes, comToMs, addLogDG);
                        // The EOT is a single byte sent through PacketComm, so it is resent on NAK
                        // or timeout and must end with an ACK.
                        if (rs != EComResult.OK)
                        {
                            if (addLogDG != null)
                            {
                                addLogDG(string.Format("Unexpected EOT result {0}", rs));
                            }
                            return EComResult.UnexpectedAnswer;
                        }
                    }
                    else
                    {
                        if (addLogDG != null)
                        {
                            addLogDG(string.Format("Receive unrecognised character({0}[{1}]), waiting for next...", (char)b, b));
                        }

                        // 终止消息.
                        return EComResult.UnsupportedRequest;
                    }

                    // 发送多个文件,继续.
                    if (idxFile < streams.Length)
                    {
                        // With files left, the outer loop starts over and waits for the receiver's
                        // next 'C' before the next block 0.
                        continue;
                    }

                    // 等待YMODEM EOT.
                    DateTime dtStarted2 = DateTime.Now;
              
                    if (addLogDG != null)
                    {
                        addLogDG("Waiting for the send end packet...");
                    }

                    // Waits up to serviceToMs for the 'C' that asks for the closing block 0.
                    while (!Aborted)
                    {
                        if ((DateTime.Now - dtStarted2).TotalMilliseconds > serviceToMs)
                        {
                            return EComResult.Timeout;
                        }
                        try
                        {
                            this._conn.ReadTimeout = delay;
                            b = this._conn.ReadByte();
                            break;
                        }
                        catch (TimeoutException)
                        {
                        }
                        catch
                        {
                            if (addLogDG != null)
                            {
                                addLogDG("User stopped the service");
                            }
                            return EComResult.UserTerminate;
                        }
                    }
                    if (Aborted)
                    {
                        return EComResult.UserTerminate;
                    }

                    if (b == 0x43)
                    {
                        if (addLogDG != null)
                        {
                            addLogDG("Send end packet...");
                        }
                        packet = BuildEndPacket();
                        // The closing block is written without waiting for an ACK, and success is
                        // returned right after the write.
                        this._conn.Write(packet, 0, packet.Length);

                        // 发送完毕.
                        return EComResult.OK;
                    }
                    else
                    {
                        if (addLogDG != null)
                        {
                            addLogDG(string.Format("Receive unrecognised character({0}[{1}]), waiting for next...", (char)b, b));
                        }

                        // 终止消息.
                        return EComResult.UnsupportedRequest;
                    }
                }
            }
            catch (Exception ex)
            {
                if (addLogDG != null)
                {
                    addLogDG("Error: " + ex.Message);
                }
                // Any exception not handled above, such as an index past a shorter names or
                // addresses array or a stream error, ends the batch as Other.
                return EComResult.Other;
            }
        }
        #endregion

    }
}
