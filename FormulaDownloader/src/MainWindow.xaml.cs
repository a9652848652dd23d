/*
 * Main window code-behind that binds its XAML to itself and exposes the shared state, settings,
 * formula library and formula manager as properties, each forwarding to AppStatus.AppStat. It also
 * carries the property-change helpers, stamps the version into the title once loaded, and opens
 * the settings dialog modally, saving settings after it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FormulaDownloader.Formula;

namespace FormulaDownloader
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        // 当有属性更改时触发
        public event PropertyChangedEventHandler PropertyChanged;
        // 通知有属性更改的函数
        protected void NotifyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        // 通知有属性更改的函数，传入多个字符串Key进行通知
        protected void NotifyChanged(IEnumerable<string> names)
        {
            if (this.PropertyChanged != null)
            {
                foreach (var name in names)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        // 对属性赋值
        protected void SetValue<T>(ref T val, T newvalue, string name)
        {
            // Two nulls count as unchanged and notify nothing; otherwise a change in null-ness or
            // a false Equals assigns the value and raises PropertyChanged for name, so setting 3
            // over 3 is silent while 3 over 4 notifies.
            if (val == null && newvalue == null)
                return;
            if (val == null || newvalue == null || !val.Equals(newvalue)) // 可能为null的对象用此句判断相等性
            {
                val = newvalue;
                NotifyChanged(name);
            }
        }
        // 对属性赋值，传入多个字符串Key进行通知
        protected void SetValue<T>(ref T val, T newvalue, IEnumerable<string> names)
        {
            if (val == null && newvalue == null)
                return;
            if (val == null || newvalue == null || !val.Equals(newvalue)) // 可能为null的对象用此句判断相等性
            {
                val = newvalue;
                NotifyChanged(names);
            }
        }

        public AppStatus AppStat
        {
            get { return AppStatus.AppStat; }
        }

        public UserSettings Settings
        {
            get { return AppStat.Settings; }
        }

        public FormulaLibrary FormLib
        {
            get { return AppStat.FormLib; }
        }

        public FormulaManager FormMgr
        {
            get { return AppStat.FormMgr; }
        }

        public MainWindow()
        {
            InitializeComponent();

            // Binding against the window itself lets the XAML reach AppStat, Settings, FormLib and
            // FormMgr directly.
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A title of Downloader with version 1.2 becomes Downloader_V1.2.
            this.Title = this.Title + "_V" + AppStat.CurrentVersion;

            this.AppStat.Log.ClearBuffer();
        }

        private void Window_Closed(object sender, EventArgs e)
        {

        }

        private void ImgBtnSetting_Click(object sender, RoutedEventArgs e)
        {
            var win = new SettingWindow();
            win.Owner = this;
            // ShowDialog blocks until the settings window closes, so the save below runs only once
            // the user is done; a failed save is swallowed and never reported.
            win.ShowDialog();

            // 退出时也写入设置
            try { this.Settings.Save(); }
            catch { }
        }
    }
}
