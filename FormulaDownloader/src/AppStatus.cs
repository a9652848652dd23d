/*
 * Holds one shared application state object that gathers the user settings, the log, the formula
 * and ingredient libraries, the scale objects and the current operation mode. LoadAll replaces
 * each part with data read from its own store, and Init then sets up logging and adds a language
 * resource, reading Settings.DisplayLanguage, so it should run after LoadAll to honour a saved
 * language. The operation mode is one EStatus value, and every Is... flag is a view over it.
 * BuildConnection turns the port type chosen in the settings into either a serial or a TCP
 * connection object.
 */
using GarvaNor;

using System;
using System.IO.Ports;
using System.Windows.Media;
using System.Windows;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using FormulaDownloader.Formula;
using FormulaDownloader.Scale;
using System.Reflection;

namespace FormulaDownloader
{
    public class AppStatus : NotifyPropertyChanged
    {
        /// <summary>
        /// Single shared instance; UserSettings also reaches it through this property.
        /// </summary>
        public static AppStatus AppStat { get; } = new AppStatus();

        public enum EStatus
        {
            Idle = 0,
            FormulaReading,
            FormulaWriting,
            RemoteDisplay,
            Calibrating,
            SetupReading,
            SetupWriting,
            VersionSyncing
        }

        // --------------------

        private UserSettings _userSettings = new UserSettings();
        public UserSettings Settings
        {
            get { return _userSettings; }
            set { SetValue(ref _userSettings, value, "Settings"); }
        }

        public LogHelper Log { get; set; } = new LogHelper();

        public static string FormsFilePathName { get { return "Formulas.xml"; } }

        /// <summary>
        /// Each part loads on its own: a part whose file cannot be read is logged and keeps its
        /// constructed defaults, and the other parts still load.
        /// </summary>
        public void LoadAll()
        {
            TryLoad(() => Settings = UserSettings.Load());
            TryLoad(() => FormLib = FormulaLibrary.Load());
            TryLoad(() => FormMgr = FormulaManager.Load());
            TryLoad(() => ScaleSet = ScaleSetup.Load());
            TryLoad(() => IngreLib = IngredientLibrary.Load());
        }

        /// <summary>
        /// On failure the assignment inside the action never runs, so the property keeps its
        /// current value; every failure is logged under the "LoadAll" tag.
        /// </summary>
        private void TryLoad(Action load)
        {
            try
            {
                load();
            }
            catch (Exception ex)
            {
                Log.E("LoadAll", ex.ToString());
            }
        }

        public void Init()
        {
            // Relative path, so logs go under the process's current working directory.
            Log.LogFilePath = @".\logs";
            Log.ClearLogFiles();

            // An empty language means follow the system: the language-name file and then the
            // culture-name file are each added only if present, so both can be added, with the
            // culture file added last.
            if (string.IsNullOrEmpty(Settings.DisplayLanguage))
            {
                string file = @"Langs\" + LangHelper.SystemLanguageName + ".xaml";
                if (File.Exists(file))
                    LangHelper.Add(file);

                file = @"Langs\" + LangHelper.SystemCultureName + ".xaml";
                if (File.Exists(file))
                    LangHelper.Add(file);
            }
            else
            {
                // An explicitly chosen language is added without an existence check; a failure is
                // only logged at debug level and Init carries on.
                string file = @"Langs\" + Settings.DisplayLanguage + ".xaml";
                try
                {
                    LangHelper.Add(file);
                }
                catch (Exception ex)
                {
                    Log.D("AppStatus", "Load lang file failed: file=" + file + ", err=" + ex.ToString());
                }
            }
        }

        public void SaveAll()
        {
            try
            {
                // Only the scale setup is written here; the null-conditional call skips it if
                // ScaleSet has been set to null.
                ScaleSet?.Save();
            }
            catch (Exception ex)
            {
                Log.E("SaveAll", ex.ToString());
            }
        }

        /// <summary>
        /// Taken from the executing assembly's version attribute.
        /// </summary>
        public string CurrentVersion { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// Read from ComSettings on every get, so bindings see a changed port list only after
        /// NotifyComPortListChanged raises the change for this property.
        /// </summary>
        public string[] ComPortList { get { return ComSettings.ComPorts; } }
        public void NotifyComPortListChanged() { NotifyChanged(nameof(ComPortList)); }
        public int[] ComBaudList { get { return ComSettings.Baudrates; } }
        public Parity[] ParityList { get { return ComSettings.Parities; } }
        public int[] DataBitsList { get { return ComSettings.DataBitses; } }
        public StopBits[] StopBitsList { get { return ComSettings.StopBitses; } }

        /// <summary>
        /// Each part starts as a freshly constructed default so it is non-null before LoadAll;
        /// ScaleDsp and ScaleClb are not loaded by LoadAll and keep these defaults unless assigned
        /// elsewhere.
        /// </summary>
        private FormulaLibrary _formLib = new FormulaLibrary();
        private IngredientLibrary _ingreLib = new IngredientLibrary();
        private FormulaManager _formMgr = new FormulaManager();
        private ScaleDisplay _scaleDsp = new ScaleDisplay();
        private ScaleCalibration _scaleClb = new ScaleCalibration();
        private ScaleSetup _scaleSet = new ScaleSetup();

        public FormulaLibrary FormLib
        {
            get { return _formLib; }
            set { SetValue(ref _formLib, value, "FormLib"); }
        }
        public IngredientLibrary IngreLib
        {
            get { return _ingreLib; }
            set { SetValue(ref _ingreLib, value, "IngreLib"); }
        }
        public FormulaManager FormMgr
        {
            get { return _formMgr; }
            set { SetValue(ref _formMgr, value, "FormMgr"); }
        }
        public ScaleDisplay ScaleDsp
        {
            get { return _scaleDsp; }
            set { SetValue(ref _scaleDsp, value, "ScaleDsp"); }
        }
        public ScaleCalibration ScaleClb
        {
            get { return _scaleClb; }
            set { SetValue(ref _scaleClb, value, "ScaleClb"); }
        }
        public ScaleSetup ScaleSet
        {
            get { return _scaleSet; }
            set { SetValue(ref _scaleSet, value, "ScaleSet"); }
        }

        // operating status:
        #region Operating Status
        private EStatus _status = EStatus.Idle;
        /// <summary>
        /// The extra names passed to SetValue are each derived property that reads Status; a new
        /// EStatus member with its own flag must be added to this list too.
        /// </summary>
        public EStatus Status
        {
            get { return _status; }
            set
            {
                SetValue(ref _status, value, "Status", "IsIdle",
                    "IsFormulaReading", "IsFormulaWriting", "IsOperating",
                    "IsCalibrating", "CalibratingVisible", "NotCalibratingVisible",
                    "IsSetupReading", "IsSetupWriting",
                    "IsRemoteDisplaying",
                    "IsVersionSyncing");
            }
        }

        public bool IsIdle { get { return Status == EStatus.Idle; } }

        /// <summary>
        /// Setting any of these flags to false sets Idle whatever the current mode is, e.g.
        /// IsFormulaReading = false while Calibrating also ends calibration.
        /// </summary>
        public bool IsFormulaReading
        {
            get { return Status == EStatus.FormulaReading; }
            set { Status = value ? EStatus.FormulaReading : EStatus.Idle; }
        }
        public bool IsFormulaWriting
        {
            get { return Status == EStatus.FormulaWriting; }
            set { Status = value ? EStatus.FormulaWriting : EStatus.Idle; }
        }
        /// <summary>
        /// True for every mode except Idle.
        /// </summary>
        public bool IsOperating { get { return Status != EStatus.Idle; } }

        private double _operatingProgress = 0;
        public double OperatingProgress
        {
            get { return _operatingProgress; }
            set
            {
                // OperatingProgressDesc is named too because it is computed from this value.
                SetValue(ref _operatingProgress,
                    value,
                    "OperatingProgress",
                    "OperatingProgressDesc");
            }
        }
        /// <summary>
        /// Rounds up, so 42.1 shows as "43%" and only exactly 0 shows "0%".
        /// </summary>
        public string OperatingProgressDesc { get { return $"{Math.Ceiling(OperatingProgress)}%"; } }

        private Brush _operatingProgressForeground = Brushes.Lime;
        public Brush OperatingProgressForeground
        {
            get { return _operatingProgressForeground; }
            set { SetValue(ref _operatingProgressForeground, value, "OperatingProgressForeground"); }
        }

        public bool IsCalibrating
        {
            get { return Status == EStatus.Calibrating; }
            set { Status = value ? EStatus.Calibrating : EStatus.Idle; }
        }
        /// <summary>
        /// Hidden rather than Collapsed, so the element keeps its layout space while invisible.
        /// </summary>
        public Visibility CalibratingVisible { get { return IsCalibrating ? Visibility.Visible : Visibility.Hidden; } }
        public Visibility NotCalibratingVisible { get { return IsCalibrating ? Visibility.Hidden : Visibility.Visible; } }

        public bool IsSetupReading
        {
            get { return Status == EStatus.SetupReading; }
            set { Status = value ? EStatus.SetupReading : EStatus.Idle; }
        }
        public bool IsSetupWriting
        {
            get { return Status == EStatus.SetupWriting; }
            set { Status = value ? EStatus.SetupWriting : EStatus.Idle; }
        }

        public bool IsVersionSyncing
        {
            get { return Status == EStatus.VersionSyncing; }
            set { Status = value ? EStatus.VersionSyncing : EStatus.Idle; }
        }

        public bool IsRemoteDisplaying
        {
            get { return Status == EStatus.RemoteDisplay; }
            set { Status = value ? EStatus.RemoteDisplay : EStatus.Idle; }
        }
        #endregion    // Operating Status

        /// <summary>
        /// Returned as object because the two port types share no type here; any PortType value
        /// other than Com or Net falls back to the serial settings.
        /// </summary>
        public object ConnectionParams
        {
            get
            {
                switch (Settings.PortType)
                {
                    case UserSettings.ECommPort.Com: return Settings.ComPort;
                    case UserSettings.ECommPort.Net: return Settings.NetPort;
                }

                return Settings.ComPort;
            }
        }

        /// <summary>
        /// Callers must handle a null result, which comes back when the required port name or
        /// address is empty, or when the chosen settings object is neither ComSettings nor
        /// NetSettings.
        /// </summary>
        public IoBase BuildConnection()
        {
            object settings = ConnectionParams;

            ComSettings com = settings as ComSettings;
            if (com != null)
            {
                // Both missing-value cases log a localized message text from LangHelper.
                if (string.IsNullOrEmpty(com.PortName))
                {
                    Log.E("BuildConnection", LangHelper.GetString("txtPleaseSelectComPort"));
                    return null;
                }

                // Serial parameters are passed through as stored, without further checks here.
                return new IoCom(com.PortName, com.Baudrate, com.DataBits, com.Parity, com.StopBits);
            }

            NetSettings net = settings as NetSettings;
            if (net != null)
            {
                if (string.IsNullOrEmpty(net.Address))
                {
                    Log.E("BuildConnection", LangHelper.GetString("txtPleaseEnterNetAddress"));
                    return null;
                }

                return new IoTcp(net.Address, net.Port);
            }

            return null;
        }
    }
}
