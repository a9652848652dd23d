/*
 * Holds the scale's version and its M01, M02 and M03 settings, keeps them as XML through
 * ProfileBase, and exchanges them with the scale over SICS lines. ReadFromDevice, WriteToDevice
 * and SyncVersion each hand a lambda to Communicate. Communicate builds and opens the link from
 * the shared AppStatus, probes it, runs the lambda, updates the shared progress bar and log, and
 * closes the link. The lambdas go through QuerySetting, WriteSetting or QueryVersion, which all
 * call WriteRead and throw when the reply is not the command's acknowledgement. Exceptions from
 * any step are logged and then rethrown to the caller.
 */
using System;

using GarvaNor;

namespace FormulaDownloader.Scale
{
    /// <summary>
    /// The scale's setup: its software version (I3), weighing mode (M01), environment (M02) and
    /// auto zero (M03). Read from and written to the scale, and kept between runs.
    /// </summary>
    public class ScaleSetup : ProfileBase
    {
        #region data property

        private AppStatus AppStat
        {
            get
            {
                return AppStatus.AppStat;
            }
        }

        private UserSettings Settings
        {
            get
            {
                return AppStat.Settings;
            }
        }

        LogHelper Log
        {
            get { return AppStat.Log; }
        }
        #endregion

        #region storage
        public static string FilePath
        {
            get
            {
                return ".\\";
            }
        }

        public static string FileName
        {
            get
            {
                return "ScaleSetup.conf";
            }
        }

        public void Save()
        {
            // The path is relative, so the file is resolved against the process's current
            // directory, which need not be the executable's folder.
            Save(FilePath + "\\" + FileName);
        }

        public static ScaleSetup Load()
        {
            // A missing file yields a new ScaleSetup with an empty Version and all three settings
            // 0; a file that XmlSerializer cannot read throws.
            return Load<ScaleSetup>(FilePath + "\\" + FileName);
        }
        #endregion

        private string _version = "";
        /// <summary>
        /// Public and read/write, so XmlSerializer stores it and MemberWiseCopyFrom copies it; the
        /// same holds for the three settings below.
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { SetValue(ref _version, value, "Version"); }
        }

        private int _weighingMode;
        public int WeighingMode
        {
            get { return _weighingMode; }
            set { SetValue(ref _weighingMode, value, "WeighingMode"); }
        }

        private int _environment;
        public int Environment
        {
            get { return _environment; }
            set { SetValue(ref _environment, value, "Environment"); }
        }

        private int _autoZero;
        public int AutoZero
        {
            get { return _autoZero; }
            set { SetValue(ref _autoZero, value, "AutoZero"); }
        }

        #region exchange
        /// <summary>
        /// Sends line and takes the reply to command; anything but an acknowledgement throws with
        /// the reply's text.
        /// </summary>
        private SicsResponseInfo WriteRead(IoBase conn, string line, string command, int timeout)
        {
            string reply = conn.WriteReadMeaningfulLine(line, new[] { command, "ES" }, timeout);
            var rsp = SicsResponseInfo.TryParseSicsResponse(reply);
            // A blank reply parses to null, so rsp?.Command is null and the exception is thrown
            // before rsp.Action is read. "M01 A 2" passes, while "ES" or "M19 4000.0 g" (no A)
            // throws "ans: ES" or "ans: M19 4000.0 g".
            if (rsp?.Command != command || rsp.Action != SicsResponseInfo.EAction.action_ok)
            {
                throw new Exception("ans: " + reply);
            }
            return rsp;
        }

        /// <summary>
        /// "I3" is answered with I3 A "version".
        /// </summary>
        public string QueryVersion(IoBase conn, int timeout)
        {
            // From I3 A "1.00.0" the parser strips the quotes, giving 1.00.0; a reply with no
            // parameter gives an empty string.
            return WriteRead(conn, "I3", "I3", timeout).GetParamOrDefault(0);
        }

        /// <summary>
        /// "M01" is answered with M01 A value.
        /// </summary>
        public int QuerySetting(IoBase conn, string command, int timeout)
        {
            // From "M01 A 2" this gives 2; an acknowledgement without a value gives "", which
            // int.Parse rejects with a FormatException.
            return int.Parse(WriteRead(conn, command, command, timeout).GetParamOrDefault(0));
        }

        /// <summary>
        /// "M01 value" is answered with M01 A.
        /// </summary>
        public void WriteSetting(IoBase conn, string command, int value, int timeout)
        {
            // For example, "M02 1" must be answered by "M02 A"; the value is not read back.
            WriteRead(conn, command + " " + value, command, timeout);
        }
        #endregion

        #region operations
        public void ReadFromDevice()
        {
            Communicate((conn, timeout) =>
            {
                Log.N(LogTag, LangHelper.GetString("txtReading") + " M01");
                int weighingMode = QuerySetting(conn, "M01", timeout);
                AppStat.OperatingProgress = 33;
                Log.N(LogTag, LangHelper.GetString("txtReading") + " M02");
                int environment = QuerySetting(conn, "M02", timeout);
                AppStat.OperatingProgress = 66;
                Log.N(LogTag, LangHelper.GetString("txtReading") + " M03");
                int autoZero = QuerySetting(conn, "M03", timeout);

                // Taken only when every value was read.
                WeighingMode = weighingMode;
                Environment = environment;
                AutoZero = autoZero;
            });
        }

        public void WriteToDevice()
        {
            Communicate((conn, timeout) =>
            {
                Log.N(LogTag, LangHelper.GetString("txtWriting") + " M01 " + WeighingMode);
                // An error on M02 or M03 stops the remaining writes, but the earlier values are
                // already on the scale.
                WriteSetting(conn, "M01", WeighingMode, timeout);
                AppStat.OperatingProgress = 33;
                Log.N(LogTag, LangHelper.GetString("txtWriting") + " M02 " + Environment);
                WriteSetting(conn, "M02", Environment, timeout);
                AppStat.OperatingProgress = 66;
                Log.N(LogTag, LangHelper.GetString("txtWriting") + " M03 " + AutoZero);
                WriteSetting(conn, "M03", AutoZero, timeout);
            });
        }

        public void SyncVersion()
        {
            Communicate((conn, timeout) =>
            {
                Log.N(LogTag, LangHelper.GetString("txtReading") + " I3");
                Version = QueryVersion(conn, timeout);
                Log.N(LogTag, Version);
            });
        }

        /// <summary>
        /// Opens the link, checks it with "xxx"/"ES", runs the exchange and closes the link;
        /// exceptions reach the caller.
        /// </summary>
        private void Communicate(Action<IoBase, int> exchange)
        {
            // Without a connection the call returns at once, with no exchange, no exception, no
            // log entry and no change to progress.
            IoBase conn = AppStat.BuildConnection();
            if (conn == null)
            {
                return;
            }

            try
            {
                // Routes the link's debug and error messages into the log under the tag Setup.
                conn.SetLogProc(null, (string msg) => { Log.D("Setup", msg); }, (string msg) => { Log.E("Setup", msg); });

                AppStat.OperatingProgress = 0;
                AppStat.OperatingProgressForeground = System.Windows.Media.Brushes.Lime;
                Log.N(LogTag, string.Format("{0} {1}", LangHelper.GetString("txtBuildCommunication"), AppStat.ConnectionParams));
                conn.Open();

                // For example, a CommTimeoutInSec of 3 gives 3000 ms, used for every exchange in
                // this run.
                int timeout = SecToMs(Settings.CommTimeoutInSec);

                Log.N(LogTag, LangHelper.GetString("txtEnsureComm"));
                // xxx is no command, and its reply is not examined, so only an exception from this
                // call stops the run here.
                conn.WriteReadMeaningfulLine("xxx", "ES", timeout);

                exchange(conn, timeout);

                AppStat.OperatingProgress = 100;
                Log.N(LogTag, LangHelper.GetString("txtDone"));
            }
            catch (Exception e)
            {
                // Progress keeps the last step reached instead of moving to 100.
                AppStat.OperatingProgressForeground = System.Windows.Media.Brushes.Red;
                Log.E(LogTag, e.Message);
                throw;
            }
            finally
            {
                // This also runs when Open itself threw.
                conn.Close();
            }
        }
        #endregion

        private static string LogTag { get; } = "ScaleSetup";
    }
}
