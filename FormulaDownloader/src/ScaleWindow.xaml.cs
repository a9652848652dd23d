using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using FormulaDownloader.Formula;
using GarvaNor;

namespace FormulaDownloader
{
    /// <summary>
    /// Interaction logic for ScaleWindow.xaml
    /// </summary>
    public partial class ScaleWindow : Window, INotifyPropertyChanged
    {
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// to notify UI property changed
        /// </summary>
        /// <param name="name">property name</param>
        protected void NotifyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// to notify UI properties changed
        /// </summary>
        /// <param name="names">property name list</param>
        protected void NotifyChanged(IEnumerable<String> names)
        {
            if (PropertyChanged != null)
            {
                foreach (var name in names)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }
        /// <summary>
        /// generic function to set property value
        /// </summary>
        /// <typeparam name="T">property type</typeparam>
        /// <param name="val">current value</param>
        /// <param name="newvalue">new value</param>
        /// <param name="name">property name</param>
        protected void SetValue<T>(ref T val, T newvalue, String name)
        {
            if ((val != null) || (newvalue != null))
            {
                if ((val == null) || (!val.Equals(newvalue)))
                {
                    val = newvalue;
                    NotifyChanged(name);
                }
            }
        }
        /// <summary>
        /// generic function to set property value
        /// </summary>
        /// <typeparam name="T">property type</typeparam>
        /// <param name="val">current value</param>
        /// <param name="newvalue">new value</param>
        /// <param name="names">property name list</param>
        protected void SetValue<T>(ref T val, T newvalue, IEnumerable<String> names)
        {
            if ((val != null) || (newvalue != null))
            {
                if ((val == null) || (!val.Equals(newvalue)))
                {
                    val = newvalue;
                    NotifyChanged(names);
                }
            }
        }
        #endregion
        public AppStatus AppStat { get { return AppStatus.AppStat; } }
        public UserSettings Settings { get { return AppStat.Settings; } }

        /// <summary>
        /// Starts at 0, so pressing OK without entering a value is rejected below.
        /// </summary>
        double _volume = 0;
        /// <summary>
        /// Bound to a TextBox as a double. Text that does not parse fails conversion and leaves the
        /// last valid Volume in place.
        /// </summary>
        public double Volume { get { return _volume; } set { SetValue(ref _volume, value, "Volume"); } }
        /// <summary>
        /// constructor
        /// </summary>
        public ScaleWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// BtnOK_Click
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Zero and negative volumes are refused. The dialog stays open so the value can be
            // corrected.
            if (Volume <= 0)
            {
                MsgWindow.ShowInfo(this, LangHelper.GetString("txtVolumeTooLow"));
                return;
            }
            // The caller reads Volume after a true result; it is positive at that point.
            this.DialogResult = true;
        }

        /// <summary>
        /// Cancel
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false closes the dialog, and the caller ignores Volume.
            this.DialogResult = false;
        }
    }
}
