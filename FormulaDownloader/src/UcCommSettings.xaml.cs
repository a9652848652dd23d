/*
 * Backs a serial-port settings control with the choice lists its view binds to: port names read
 * from GarvaNor.ComSettings, fixed baud rates and data bits, and parity and stop-bit options that
 * pair a System.IO.Ports enum value with a display name. Change notification goes through the
 * NotifyChanged and SetValue helpers. The port list is refreshed by raising a change for ComPorts
 * each time the port drop-down opens, so ports attached after the control was built can appear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FormulaDownloader
{
    /// <summary>
    /// Interaction logic for UcCommSettings.xaml
    /// </summary>
    public partial class UcCommSettings : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 屬性通知更新訊號
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 通知更新屬性
        /// </summary>
        /// <param name="name">屬性名稱</param>
        protected void NotifyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// 通知更新屬性
        /// </summary>
        /// <param name="names">屬性名稱列表</param>
        protected void NotifyChanged(IEnumerable<String> names)
        {
            if (PropertyChanged != null)
            {
                foreach (String name in names)
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        /// <summary>
        /// 設定值並在變更時通知更新
        /// </summary>
        /// <typeparam name="T">值型別</typeparam>
        /// <param name="val">值參照</param>
        /// <param name="newvalue">新值</param>
        /// <param name="name">屬性名稱</param>
        protected void SetValue<T>(ref T val, T newvalue, String name)
        {

            // Nothing happens when both values are null, and a null old value with a non-null new
            // one always counts as a change. For value types this first test is always true, so
            // only Equals decides: val 9600 with newvalue 9600 leaves the field alone and raises
            // nothing.
            if (val != null || newvalue != null)
            {
                if (val == null || !val.Equals(newvalue))
                {
                    val = newvalue;
                    NotifyChanged(name);
                }
            }
        }

        /// <summary>
        /// 設定值並在變更時通知更新
        /// </summary>
        /// <typeparam name="T">值型別</typeparam>
        /// <param name="val">值參照</param>
        /// <param name="newvalue">新值</param>
        /// <param name="names">屬性名稱列表</param>
        protected void SetValue<T>(ref T val, T newvalue, IEnumerable<String> names)
        {

            // Same rule as the single-name overload, but one change raises an event for each name
            // given, in the order the sequence yields them.
            if (val != null || newvalue != null)
            {
                if (val == null || !val.Equals(newvalue))
                {
                    val = newvalue;
                    NotifyChanged(names);
                }
            }
        }

        public string[] ComPorts
        {
            get
            {
                // Read anew on every get, so the list reflects whatever GarvaNor.ComSettings holds
                // at that moment.
                return GarvaNor.ComSettings.ComPorts;
            }
        }

        public int[] Baudrates
        {
            get
            {
                // A new array is built on every read, so editing a returned array has no effect on
                // later reads of these eight rates from 600 to 57600.
                return new int[] { 600, 1200, 2400, 4800, 9600, 19200, 38400, 57600 };
            }
        }
        public int[] DataBitses
        {
            get
            {
                return new int[] { 8, 7 };
            }
        }
        /// <summary>
        /// Initialized once per instance, before the constructor body runs. The display names are
        /// fetched from LangHelper at that moment and are not read again afterwards.
        /// </summary>
        public GarvaNor.KeyNameItem[] Parities { get; } = new GarvaNor.KeyNameItem[] {
            new GarvaNor.KeyNameItem(){ Key=Parity.None, Name=GarvaNor.LangHelper.GetString("txtParityNone") },
            new GarvaNor.KeyNameItem(){ Key=Parity.Odd, Name=GarvaNor.LangHelper.GetString("txtParityOdd")},
            new GarvaNor.KeyNameItem(){ Key=Parity.Even, Name=GarvaNor.LangHelper.GetString("txtParityEven")}
        };
        public GarvaNor.KeyNameItem[] StopBitses { get; } = new GarvaNor.KeyNameItem[] {
            new GarvaNor.KeyNameItem(){ Key=StopBits.One, Name="1" },
            new GarvaNor.KeyNameItem(){ Key=StopBits.Two, Name="2"}
        };

        public UcCommSettings()
        {
            InitializeComponent();
        }

        private void CbComPort_DropDownOpened(object sender, EventArgs e)
        {
            // Raising the change makes a binding on ComPorts call the getter again, so it picks up
            // ports added or removed since the list was last read.
            NotifyChanged(nameof(ComPorts));
        }
    }
}
