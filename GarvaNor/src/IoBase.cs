/*
 * Shared base for line- and byte-oriented I/O channels, with serial and TCP subclasses supplying
 * Open, Read, ReadLine, Write and WriteLine. On top of those primitives it adds default timeouts
 * and request/response helpers that write a line and wait for a matching reply. It also runs a
 * background reopen loop driven by AutoOpen and a background thread that raises ReceivedLineEvent
 * for each incoming line. Status changes and traffic go out through three optional log delegates
 * and ConnectEvent. _WriteReadLockObject serializes write-then-read exchanges across threads,
 * while _IOLockObject is there for subclasses to guard their receive buffers.
 */
using System;
using System.Linq;
using System.Text;

namespace GarvaNor
{
    public abstract class IoBase
    {
        /// <summary>
        /// Reported through ConnectEvent; only Connected makes SetConnectStatus set Connected to
        /// true, and every other value sets it to false.
        /// </summary>
        public enum ConnectStatus
        {
            Connecting,
            Connected,
            Disconnected,
            Failed,
        }

        public delegate void OnLogDG(string message);

        public abstract bool Connecting { get; protected set; }
        public abstract bool Connected { get; protected set; }
        public abstract void Open();
        public abstract bool HasReceived { get; }
        public abstract byte[] ReadExisting();
        public abstract int Read(byte[] buffer, int offset, int count, int timeout);
        public abstract string ReadLine(int timeout);
        public abstract void Write(byte[] buffer, int offset, int count, int timeout);
        public abstract void WriteLine(string text, int timeout);
        /// <summary>
        /// True while the OpenAsync thread is alive, and it makes a second OpenAsync return false.
        /// </summary>
        public bool AsyncConnecting { get; protected set; }
        public int OpenTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public int ReadTimeout { get; set; }
        public string NewLine { get; set; }
        /// <summary>
        /// Selects how the answer-array WriteReadMeaningfulLine matches: substring when true, and
        /// prefix followed by whitespace or end of line when false.
        /// </summary>
        public bool RoughlyCompare { get; set; }
        public Encoding Encoding { get; set; }
        public bool AutoOpen { get; set; }
        public int AutoReOpenInterval { get; set; }
        public System.Threading.Thread AsyncReceivingThread { get; protected set; }
        public bool AsyncReceiving { get; protected set; }
        /// <summary>
        /// Per-attempt read timeout in ms used by the polling loops; a small value lets abort
        /// events and StopAsyncReceiving take effect quickly.
        /// </summary>
        public int AsyncReceivingLoopTime { get; set; }
        public DateTime LastReceivedTime { get; protected set; }

        public OnLogDG OperationLogProc { get; set; }
        public OnLogDG DataLogProc { get; set; }
        public OnLogDG ErrorLogProc { get; set; }

        public void SetLogProc(OnLogDG opLog, OnLogDG dtLog, OnLogDG eLog)
        {
            OperationLogProc = opLog;
            DataLogProc = dtLog;
            ErrorLogProc = eLog;
        }

        public IoBase()
        {
            // This virtual call reaches the subclass setter; IoTcp's setter ignores it because its
            // Connected comes from the socket.
            Connected = false;

            // All timeouts are in milliseconds.
            OpenTimeout = 5000;
            WriteTimeout = 500;
            ReadTimeout = 1000;
            NewLine = "\r\n";
            Encoding = System.Text.Encoding.Default;
            AutoOpen = false;
            AutoReOpenInterval = 5000; // AutoOpen每次间隔这个时间再开一次
            AsyncReceivingLoopTime = 1;
        }

        /// <summary>
        /// Close is virtual, so the finalizer also runs the subclass Close.
        /// </summary>
        ~IoBase() { Close(); }

        public static EIOType TryParseIOType(string port)
        {
            if (string.IsNullOrWhiteSpace(port))
            {
                return EIOType.Unknow;
            }

            var reg_com = new System.Text.RegularExpressions.Regex("^com[0-9]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            if (reg_com.IsMatch(port))
            {
                return EIOType.Com;
            }

            return EIOType.Net;
        }

        #region Event

        public event EventHandler<IOConnectEventArgs> ConnectEvent;
        public event EventHandler<IOReceivedLineEventArgs> ReceivedLineEvent;
        public event EventHandler ReceivedEvent;

        #endregion

        #region Protected

        protected object _IOLockObject = new object();
        protected object _WriteReadLockObject = new object();

        protected void SetConnectStatus(ConnectStatus status)
        {
            SetConnectStatus(status, null);
        }

        /// <summary>
        /// Connected is set before the event is raised so handlers see the new state;
        /// LastReceivedTime is refreshed on connect so it never holds a time from before the
        /// connection.
        /// </summary>
        protected void SetConnectStatus(ConnectStatus status, string message)
        {
            if (status == ConnectStatus.Connected)
            {
                Connected = true;
                LastReceivedTime = DateTime.Now;
            }
            else
            { Connected = false; }

            if (message != null)
            { OpLog("Connect status: " + status.ToString() + ", " + message); }
            else
            { OpLog("Connect status: " + status.ToString()); }

            // Handler exceptions are logged and swallowed so they never escape into Open, Close or
            // a receive callback that called this.
            try
            {
                if (ConnectEvent != null)
                {
                    ConnectEvent(this, new IOConnectEventArgs(status, message));
                }
            }
            catch (Exception ex) { ELog("ConnectEvent: " + ex.ToString()); }
        }

        protected void OpLog(string message)
        {
            // The delegate is copied first so a concurrent reset to null between the test and the
            // call can't throw NullReferenceException.
            var args = OperationLogProc;
            if (args != null)
            {
                args(message);
            }
        }
        protected void DtLog(string message)
        {
            var args = DataLogProc;
            if (args != null)
            {
                args(message);
            }
        }
        protected void ELog(string message)
        {
            var args = ErrorLogProc;
            if (args != null)
            {
                args(message);
            }
        }

        /// <summary>
        /// Raised on whichever thread read the line, normally the StartAsyncReceivingLine thread;
        /// handler exceptions go to the error log.
        /// </summary>
        protected void NewLineReceived(string text)
        {
            try
            {
                if (ReceivedLineEvent != null)
                {
                    ReceivedLineEvent(this, new IOReceivedLineEventArgs(text));
                }
            }
            catch (Exception ex)
            { ELog("ReceivedLineEvent: " + ex.ToString()); }
        }

        /// <summary>
        /// Subclasses call this on their receive thread, from the serial DataReceived event or the
        /// TCP receive callback.
        /// </summary>
        protected void NotifyDataReceived()
        {
            try
            {
                if (ReceivedEvent != null)
                {
                    ReceivedEvent(this, new EventArgs());
                }
            }
            catch (Exception ex)
            { ELog("ReceivedEvent: " + ex.ToString()); }
        }

        #endregion

        #region Read Write

        public string WriteReadLine(string text)
        {
            return WriteReadLine(text, ReadTimeout);
        }
        /// <summary>
        /// Holding the lock across both calls keeps another thread's exchange from writing in
        /// between, so the line read is the reply to this text.
        /// </summary>
        public string WriteReadLine(string text, int readTimeout)
        {
            lock (_WriteReadLockObject)
            {
                WriteLine(text);
                return ReadLine(readTimeout);
            }
        }
        public string WriteReadLine(string text, int readTimeout, System.Threading.EventWaitHandle abortEvent)
        {
            lock (_WriteReadLockObject)
            {
                WriteLine(text);
                return ReadLine(readTimeout, abortEvent);
            }
        }

        public string WriteReadMeaningfulLine(string text, string ansFamily)
        {
            return WriteReadMeaningfulLine(text, ansFamily, ReadTimeout);
        }
        public string WriteReadMeaningfulLine(string text, string ansFamily, int readTimeout)
        {
            return WriteReadMeaningfulLine(text, ansFamily, readTimeout, null);
        }
        /// <summary>
        /// Writes text, then reads lines until one contains ansFamily, discarding the others; a
        /// null ansFamily returns the first line. readTimeout caps the whole exchange rather than
        /// each line, and a negative value waits without limit.
        /// </summary>
        public string WriteReadMeaningfulLine(string text, string ansFamily, int readTimeout, System.Threading.EventWaitHandle abortEvent)
        {
            lock (_WriteReadLockObject)
            {
                WriteLine(text);
                var timeStart = DateTime.Now;
                while (true)
                {
                    var waitms = readTimeout;
                    if (readTimeout >= 0)
                    {
                        // Remaining budget: with readTimeout 1000 and 700 ms already spent, the
                        // next read gets 300 ms. At 0 or less the exchange times out.
                        waitms = (int)(readTimeout - (DateTime.Now - timeStart).TotalMilliseconds);
                        if (waitms <= 0)
                        {
                            throw new TimeoutException();
                        }
                    }

                    // An inner timeout is swallowed so the loop re-checks the overall deadline and
                    // throws its own TimeoutException; an IOAbortException from the abort event is
                    // not caught and ends the call.
                    try
                    {
                        string line = ReadLine(waitms, abortEvent);
                        if (ansFamily == null)
                        { return line; }
                        if (line.IndexOf(ansFamily) >= 0)
                        { return line; }
                    }
                    catch (TimeoutException)
                    { }
                }
            }
        }

        public string WriteReadMeaningfulLine(string text, string[] ansFamily)
        {
            return WriteReadMeaningfulLine(text, ansFamily, ReadTimeout);
        }
        public string WriteReadMeaningfulLine(string text, string[] ansFamily, int readTimeout)
        {
            return WriteReadMeaningfulLine(text, ansFamily, readTimeout, null);
        }
        /// <summary>
        /// Same exchange as the single-answer overload, but a line is accepted when it matches any
        /// entry of ansFamily, with entries tried in order.
        /// </summary>
        public string WriteReadMeaningfulLine(string text, string[] ansFamily, int readTimeout, System.Threading.EventWaitHandle abortEvent)
        {
            lock (_WriteReadLockObject)
            {
                WriteLine(text);
                var timeStart = DateTime.Now;
                while (true)
                {
                    var waitms = readTimeout;
                    if (readTimeout >= 0)
                    {
                        waitms = (int)(readTimeout - (DateTime.Now - timeStart).TotalMilliseconds);
                        if (waitms <= 0)
                        {
                            throw new TimeoutException();
                        }
                    }

                    try
                    {
                        string line = ReadLine(waitms, abortEvent);
                        if (ansFamily == null)
                        { return line; }
                        foreach (string ans in ansFamily)
                        {
                            if (RoughlyCompare)
                            {
                                if (line.IndexOf(ans) >= 0)
                                { return line; }
                            }
                            else
                            {
                                // In exact mode the answer must be a prefix followed by whitespace
                                // or the end of the line. With "OK", both "OK" and "OK 12" match
                                // but "OKAY" does not.
                                if (line.StartsWith(ans))
                                {
                                    bool equal = true;
                                    if (line.Length > ans.Length)
                                    {
                                        equal = char.IsWhiteSpace(line[ans.Length]);
                                    }
                                    if (equal)
                                    { return line; }
                                }
                            }
                        }
                    }
                    catch (TimeoutException)
                    { }
                }
            }
        }

        #endregion

        #region Open

        /// <summary>
        /// Starts a background thread that calls Open and, while AutoOpen is set, tries again every
        /// AutoReOpenInterval ms. It returns false without starting a thread when already connected
        /// or when one is already running.
        /// </summary>
        public virtual bool OpenAsync()
        {
            if (Connected || AsyncConnecting)
            {
                return false;
            }

            // Set before the thread starts, so a second call right after this one already sees it.
            AsyncConnecting = true;
            var thread = new System.Threading.Thread(delegate ()
            {
                try
                {
                    do
                    {
                        if (!Connected)
                        {
                            try
                            {
                                // Open reports its own failures through SetConnectStatus and the
                                // error log, so the exception is dropped here and the next retry
                                // follows.
                                Open();
                            }
                            catch { }
                        }

                        var start = DateTime.Now;
                        // Sleeping in 100 ms steps and re-checking AutoOpen each time lets Close
                        // end this thread within about 100 ms instead of a full interval. Later
                        // passes call Open only when the link has dropped, so this loop also
                        // restores lost connections.
                        while (AutoOpen)
                        {
                            System.Threading.Thread.Sleep(100);

                            if ((DateTime.Now - start).TotalMilliseconds >= AutoReOpenInterval)
                            { break; }
                        }
                    } while (AutoOpen);
                }
                catch
                { }
                finally
                {
                    AsyncConnecting = false;
                }
            });
            thread.Start();
            return true;
        }

        #endregion

        #region Close

        /// <summary>
        /// Clearing both flags stops the OpenAsync retry loop, stops subclass reads and writes from
        /// reopening on their own, and lets the receive thread exit. Subclasses close the actual
        /// link after calling this.
        /// </summary>
        public virtual void Close()
        {
            AutoOpen = false;
            AsyncReceiving = false;
        }

        #endregion

        #region Read

        /// <summary>
        /// A short read becomes InvalidOperationException rather than a 0 or -1 return.
        /// </summary>
        public virtual byte ReadByte(int timeout)
        {
            byte[] buffer = new byte[1];
            if (Read(buffer, 0, 1, timeout) < 1)
            {
                throw new InvalidOperationException();
            }
            return buffer[0];
        }

        public byte ReadByte()
        {
            return ReadByte(ReadTimeout);
        }

        public virtual string ReadLine()
        {
            return ReadLine(ReadTimeout);
        }

        /// <summary>
        /// Polls ReadLine with the short AsyncReceivingLoopTime so abortEvent is checked between
        /// attempts and can end the wait with IOAbortException. Each inner timeout is retried until
        /// the total passes timeout, when the last TimeoutException is rethrown; with timeout 500,
        /// the first inner timeout after 500 ms is thrown. A negative timeout retries forever.
        /// </summary>
        public virtual string ReadLine(int timeout, System.Threading.EventWaitHandle abortEvent)
        {
            var timeStart = DateTime.Now;
            string line;
            while (true)
            {
                try
                {
                    if (abortEvent != null && abortEvent.WaitOne(0))
                    { throw new IOAbortException(); }

                    line = ReadLine(AsyncReceivingLoopTime);
                    break;
                }
                catch (TimeoutException ex)
                {
                    if (timeout != -1 && timeout >= 0)
                    {
                        if ((DateTime.Now - timeStart).TotalMilliseconds >= timeout)
                        { throw ex; }
                    }
                }
            }
            return line;
        }

        #endregion

        #region Write

        public virtual void Write(byte[] buffer, int offset, int count)
        {
            Write(buffer, offset, count, WriteTimeout);
        }
        /// <summary>
        /// A null text sends nothing, not even the line ending.
        /// </summary>
        public virtual void WriteLine(string text)
        {
            if (text == null)
            { return; }
            WriteLine(text, WriteTimeout);
        }
        public void Write(string text, int timeout)
        {
            // The text is encoded with Encoding, and no line ending is added.
            byte[] buffer = this.Encoding.GetBytes(text);
            Write(buffer, 0, buffer.Length, timeout);
        }
        public void Write(string text)
        {
            Write(text, WriteTimeout);
        }

        #endregion

        #region Async Received

        /// <summary>
        /// Runs a thread that reads lines with AsyncReceivingLoopTime timeouts and raises
        /// ReceivedLineEvent for each line; a call while it is already running does nothing.
        /// </summary>
        public void StartAsyncReceivingLine()
        {
            if (AsyncReceiving)
            { return; }

            // The flag is set before the thread runs, so a second start or a stop made right after
            // this call already sees it.
            AsyncReceiving = true;
            AsyncReceivingThread = new System.Threading.Thread(delegate ()
            {
                try
                {
                    string line = null;
                    while (true)
                    {
                        try
                        {
                            line = ReadLine(AsyncReceivingLoopTime);
                        }
                        catch (TimeoutException)
                        { line = null; }
                        catch (Exception ex)
                        {
                            // Other errors, such as reading while not connected, are logged, and
                            // the loop tries again on the next pass.
                            line = null;
                            ELog("AsyncReceiving: " + ex.ToString());
                        }
                        // The stop flag is checked after the read, so a line that arrives while
                        // StopAsyncReceiving runs is dropped rather than raised.
                        if (!AsyncReceiving)
                        {
                            break;
                        }
                        if (line != null)
                        {
                            NewLineReceived(line);
                        }
                    }
                }
                finally
                {
                    // Cleared however the thread ends, so a later start creates a new thread.
                    AsyncReceiving = false;
                }
            });
            AsyncReceivingThread.Start();
        }

        public void StartAsyncReceivingLine(int loopTime)
        {
            AsyncReceivingLoopTime = loopTime;
            StartAsyncReceivingLine();
        }

        /// <summary>
        /// Clears the flag, then waits up to the loop time plus 1000 ms for the thread to notice
        /// (1001 ms with the default of 1). With a loop time of 0 or less, the thread is aborted
        /// instead.
        /// </summary>
        public void StopAsyncReceiving()
        {
            if (AsyncReceiving)
            {
                AsyncReceiving = false;
                if (AsyncReceivingThread != null && AsyncReceivingThread.IsAlive)
                {
                    if (AsyncReceivingLoopTime > 0)
                    {
                        AsyncReceivingThread.Join(AsyncReceivingLoopTime + 1000);
                    }
                    else
                    {
                        AsyncReceivingThread.Abort();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Discards pending input by reading single bytes with a 10 ms timeout until a read returns
        /// 0 or throws. Exceptions are swallowed because once the input is empty, a subclass read
        /// ends the loop by throwing TimeoutException.
        /// </summary>
        public virtual void ClearRXBuffer()
        {
            try
            {
                byte[] buffer = new byte[1];
                while (Read(buffer, 0, 1, 10) != 0) ;
            }
            catch
            { }
        }
    }

}
