using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace FormulaDownloader
{
    /// <summary>
    /// Interaction logic for CommWindow.xaml
    /// </summary>
    public partial class CommWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged成员
        /// <summary>
        /// 定义PropertyChanged成员，完成属性变化声明
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region NotifyChanged方法组
        /// <summary>
        /// 引发指定属性变化的通知
        /// </summary>
        /// <param name="name">属性名</param>
        protected void NotifyChanged(string name)
        {
            // With no subscribers nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// 引发多个属性变化的通知
        /// </summary>
        /// <param name="names">属性名系列</param>
        protected void NotifyChanged(IEnumerable<string> names)
        {
            if (PropertyChanged != null)
                foreach (var name in names)
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// 为引用的变量赋新的不同的值，并通知指定属性变化
        /// </summary>
        /// <typeparam name="T">引用的变量类型</typeparam>
        /// <param name="val">引用的变量</param>
        /// <param name="newvalue">新值</param>
        /// <param name="name">属性名</param>
        protected void SetValue<T>(ref T val, T newvalue, string name)
        {
            // Skips when both values are null; otherwise assigns and notifies only if the old
            // value is null or not Equals the new one, so setting an equal value raises no event.
            if ((val != null) || (newvalue != null))
                if ((val == null) || ! val.Equals(newvalue))
                {
                    val = newvalue;
                    NotifyChanged(name);
                }
        }

        /// <summary>
        /// 为引用的变量赋新的不同的值，并通知多个属性变化
        /// </summary>
        /// <typeparam name="T">引用的变量类型</typeparam>
        /// <param name="val">引用的变量</param>
        /// <param name="newvalue">新值</param>
        /// <param name="names">属性名系列</param>
        protected void SetValue<T>(ref T val, T newvalue, IEnumerable<string> names)
        {
            // Same rule as the single-name overload; every name in names is notified once per
            // actual change.
            if ((val != null) || (newvalue != null))
                if ((val == null) || ! val.Equals(newvalue))
                {
                    val = newvalue;
                    NotifyChanged(names);
                }
        }
        #endregion

        #region 数据成员
        /// <summary>
        /// 全局应用状态信息对象引用
        /// </summary>
        public AppStatus AppStat { get { return AppStatus.AppStat; } }

        /// <summary>
        /// 用户参数对象引用
        /// </summary>
        public UserSettings Settings { get { return AppStat.Settings; } }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public CommWindow()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window, so AppStat and Settings are
            // reachable by path.
            DataContext = this;
        }

        /// <summary>
        /// 关闭按钮响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 日志区内容变化响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scrolls the log box to its end on every text change so the newest line stays
            // visible.
            var tb = e.Source as TextBox;
            if (tb != null)
                tb.ScrollToEnd();
        }
    }
}
