/*
 * Holds application-wide state in one static instance, AppStat: the user settings, a LogHelper,
 * the running assembly's version and COM port option lists read through from ComSettings. LoadAll
 * swaps in settings read from file, and SaveAll writes them back. Init sets the log folder to
 * .\logs and calls ClearLogFiles before logging starts.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using GarvaNor;

namespace Customized {
    public class AppStatus : NotifyPropertyChanged {

        public static AppStatus AppStat { get; } = new AppStatus();

        private UserSettings _userSettings = new UserSettings();

        public UserSettings Settings {
            get => _userSettings;
            set => SetValue(ref _userSettings, value, "Settings");
        }

        public void LoadAll() {
            try {
                // On any failure the catch leaves Settings as it was, which at first is a new
                // UserSettings with its defaults.
                Settings = UserSettings.Load();
            }
            catch {
                // 使用缺省值
            }
        }
        public void Init() {
            Log.LogFilePath = ".\\logs";
            Log.ClearLogFiles();
        }
        public void SaveAll() {
            // A failed save is logged.
            try { Settings?.Save(); } catch (Exception ex) { Log.E("SaveAll", ex.ToString()); }
        }

        public LogHelper Log { get; set; } = new LogHelper();
        public string CurrentVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Read anew on each access; NotifyComPortsChanged raises the change for ComPorts so bound
        /// views read it again.
        /// </summary>
        public string[] ComPorts => ComSettings.ComPorts;

        public void NotifyComPortsChanged() {
            NotifyChanged("ComPorts");
        }

        public int[] ComBaudrates => ComSettings.Baudrates;

        public Parity[] ComParities => ComSettings.Parities;

        public int[] ComDataBitses => ComSettings.DataBitses;

        public StopBits[] ComStopBitses => ComSettings.StopBitses;
    }

}
