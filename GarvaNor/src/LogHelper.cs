/*
 * Formats log lines and sends each one to in-memory text in LogInfo, to the console and to a daily
 * file, with a property to switch each output. AddLog, also reached through the D, N, W and E
 * shortcuts, builds the line and passes it under one lock to OutputLogToString and
 * OutputLogToFile. ClearLogFiles deletes dated files older than LogFileAliveDays, and ClearBuffer
 * empties LogInfo. Property setters go through the base class's SetValue.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace GarvaNor
{
    public class LogHelper : NotifyPropertyChanged
    {
        /// <summary>
        /// Taken by AddLog and ClearBuffer, so that adding a line to LogInfo and writing it to the
        /// file happen as one step for each line.
        /// </summary>
        private readonly object _logLock = new object();

        public delegate void OnLogDG(string log);
        public enum ELogType
        {
            Debug,
            Info,
            Warn,
            Error,
        }

        public bool HasTimeStamp
        {
            get { return _hasTimeStamp; }
            set { this.SetValue(ref _hasTimeStamp, value, "HasTimeStamp"); }
        }
        private bool _hasTimeStamp = true;

        public bool CanOutputToFile
        {
            get { return _canOutputToFile; }
            set { this.SetValue(ref _canOutputToFile, value, "CanOutputToFile"); }
        }
        private bool _canOutputToFile = true;

        public bool CanOutputToString
        {
            get { return _canOutputToString; }
            set { this.SetValue(ref _canOutputToString, value, "CanOutputToString"); }
        }
        private bool _canOutputToString = true;

        private bool _canOutputToConsole = false;
        public bool CanOutputToConsole
        {
            get { return _canOutputToConsole; }
            set { this.SetValue(ref _canOutputToConsole, value, "CanOutputToConsole"); }
        }
        public string LogInfo
        {
            get { return _logInfo; }
            set { this.SetValue(ref _logInfo, value, "LogInfo"); }
        }
        private string _logInfo;

        public int StrLogMaxSize
        {
            get { return _strLogMaxSize; }
            set { this.SetValue(ref _strLogMaxSize, value, "StrLogMaxSize"); }
        }
        /// <summary>
        /// The size limit of LogInfo in characters; OutputLogToString applies it.
        /// </summary>
        private int _strLogMaxSize = 16384;

        public string LogFilePath
        {
            get { return _logFilePath; }
            set { this.SetValue(ref _logFilePath, value, "LogFilePath"); }
        }
        /// <summary>
        /// A relative path, so it is resolved against the current directory each time a line is
        /// written.
        /// </summary>
        private string _logFilePath = ".\\log";

        public string LogFileNameDateFormat
        {
            get { return _logFileNameDateFormat; }
            set { this.SetValue(ref _logFileNameDateFormat, value, "LogFileNameDateFormat"); }
        }
        /// <summary>
        /// ClearLogFiles also uses this format to read dates back from file names, so changing it
        /// leaves older files unrecognised.
        /// </summary>
        private string _logFileNameDateFormat = "yyyyMMdd";

        /// <summary>
        /// "log", "txt"
        /// </summary>
        public string LogFileExt
        {
            get { return _logFileExt; }
            set { this.SetValue(ref _logFileExt, value, "LogFileExt"); }
        }
        private string _logFileExt = "log";

        public int LogFileAliveDays
        {
            get { return _logFileAliveDays; }
            set { this.SetValue(ref _logFileAliveDays, value, "LogFileAliveDays"); }
        }
        private int _logFileAliveDays = 35;


        public void AddLog(ELogType type, string tag, string text)
        {

            string time = DateTime.Now.ToString("HH:mm:ss.fff");
            string s1 = "[";
            // Only the file copy carries the process id, zero-padded to 6 digits, so lines from
            // several processes writing the same daily file can be told apart.
            string s2 = "[PID:" + Process.GetCurrentProcess().Id.ToString("D6") + " | ";

            StringBuilder sb = new StringBuilder();
            if (HasTimeStamp)
            {
                sb.Append(time + " | ");
            }
            sb.Append(string.Format("{0}]", type));
            // A null tag leaves out the whole tab-and-parentheses part.
            if (tag != null)
            {
                sb.Append("\t(" + tag + ")");
            }
            sb.Append("\t");
            sb.Append(text);
            
            // With a time stamp, type Info, tag "Main" and text "ok", LogInfo gets "[12:00:00.000
            // | Info]\t(Main)\tok". The file gets the same line, with "[PID:001234 | " in place of
            // the leading "[".
            lock (_logLock)
            {
                OutputLogToString(s1 + sb.ToString());
                OutputLogToFile(s2 + sb.ToString());
            }
        }

        public void D(string tag, string text)
        {
            AddLog(ELogType.Debug, tag, text);
        }

        public void N(string tag, string text)
        {
            AddLog(ELogType.Info, tag, text);
        }

        public void W(string tag, string text)
        {
            AddLog(ELogType.Warn, tag, text);
        }

        public void E(string tag, string text)
        {
            AddLog(ELogType.Error, tag, text);
        }

        public void OutputLogToString(string log)
        {
            if (CanOutputToConsole)
            {
                System.Console.WriteLine(log);
            }

            if (CanOutputToString)
            {
                // Each line is added to LogInfo followed by CR LF.
                log = LogInfo + log + "\r\n";
                // Over the limit, the older half of the text is dropped, which can cut a line in
                // the middle: with the default 16384, text of 16400 characters keeps its last
                // 8200.
                if (log.Length > StrLogMaxSize)
                {
                    //丟掉對半size長度
                    log = log.Substring(log.Length / 2);
                }
                LogInfo = log;
            }
        }

        public void OutputLogToFile(string log)
        {
            if (CanOutputToFile)
            {
                // One file per day: the folder, a backslash, today's date in
                // LogFileNameDateFormat, a dot and LogFileExt.
                string filePathName = LogFilePath + "\\" + DateTime.Now.ToString(LogFileNameDateFormat) + "." + LogFileExt;
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(LogFilePath);
                try
                {
                    // Append opens the file or creates it. FileShare.ReadWrite lets other handles,
                    // such as another process logging to the same file, keep it open at the same
                    // time.
                    using (FileStream stream = new FileStream(filePathName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        byte[] ba = System.Text.Encoding.UTF8.GetBytes(log + "\r\n");
                        stream.Write(ba, 0, ba.Length);
                        stream.Close();
                    }
                }
                catch (Exception ex)
                {
                    // A failed write is reported only to the string and console outputs, not back
                    // to the file.
                    OutputLogToString("Write log file (" + filePathName + ") failed: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// 清除log資料夾中已過期的log檔
        /// </summary>
        public void ClearLogFiles()
        {
            DateTime now = DateTime.Now;
                       
            if (!Directory.Exists(LogFilePath))
            {
                return;
            }

            string[] filenames = Directory.GetFiles(LogFilePath, "*." + LogFileExt);
            foreach (string filename in filenames)
            {
                DateTime fileDay;
                // Files whose name is not exactly a date in LogFileNameDateFormat are skipped.
                if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(filename), LogFileNameDateFormat, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out fileDay))
                {
                    // Only whole dates are compared. With 35 days, a file dated 36 days ago is
                    // deleted and one dated 35 days ago is kept.
                    if (fileDay.Date.AddDays(LogFileAliveDays) < now.Date)
                    {
                        // The note goes through N into today's file, which this loop never
                        // deletes.
                        N(this.GetType().Name, "Clear log file: " + filename);
                        File.Delete(filename);
                    }
                }
            }
        }

        /// <summary>
        /// 清除log暫存
        /// </summary>
        public void ClearBuffer()
        {
            // Under the same lock as AddLog, so a log written meanwhile cannot bring the old text
            // back.
            lock (_logLock)
            {
                LogInfo = "";
            }
        }
    }
}
