/*
 * Code-behind for a general-settings panel: it offers a fixed language list and a fixed list of
 * text encoding names for the XAML to bind to, plus the same property-change helpers the other
 * views use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarvaNor;
using System.ComponentModel;

namespace FormulaDownloader
{
    /// <summary>
    /// UcGeneralSettings.xaml 的交互逻辑
    /// </summary>
    public partial class UcGeneralSettings : UserControl, INotifyPropertyChanged
    {
        #region 与界面进行绑定的属性

        /// <summary>
        /// The localized names are read from LangHelper once, when the control is constructed, and
        /// stored as plain strings, so a later language switch does not relabel an already open
        /// panel; the keys are "", "en" and "zh-cn".
        /// </summary>
        public KeyNameItem[] Languages { get; } = new KeyNameItem[]
        {
            new KeyNameItem() { Key = "", Name = LangHelper.GetString("txtLangDefault")},
            new KeyNameItem() { Key = "en", Name = LangHelper.GetString("txtLangEnglish")},
            new KeyNameItem() { Key = "zh-cn", Name = LangHelper.GetString("txtLangChineseS")},
        };

        /// <summary>
        /// Exactly three encoding names are offered, in this order.
        /// </summary>
        public string[] EncodingNames { get; } = new string[]
        {
            "ASCII",
            "GBK",
            "UTF-8",
        };

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        protected void NotifyChanged(IEnumerable<string> names)
        {
            if (this.PropertyChanged != null)
            {
                foreach (var name in names)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        protected void SetValue<T>(ref T val, T newvalue, string name)
        {
            // Two nulls count as unchanged; otherwise any difference assigns the value and
            // notifies, so replacing "en" with "zh-cn" raises one PropertyChanged for name.
            if (val == null && newvalue == null)
                return;
            if (val == null || newvalue == null || !val.Equals(newvalue)) // 可能为null的对象用此句判断相等性
            {
                val = newvalue;
                NotifyChanged(name);
            }
        }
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

        public UcGeneralSettings()
        {
            InitializeComponent();
        }
    }
}
