using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using GarvaNor;

namespace FormulaDownloader
{
    /// <summary>
    /// Interaction logic for MsgWindow.xaml
    /// </summary>
    public partial class MsgWindow : Window, INotifyPropertyChanged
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
        /// <returns>true if value changed</returns>
        protected bool SetValue<T>(ref T val, T newvalue, String name)
        {
            // Returns true only when the value was stored and a change was raised. Two nulls, or
            // values equal by Equals, return false.
            if ((val != null) || (newvalue != null))
            {
                if ((val == null) || (!val.Equals(newvalue)))
                {
                    val = newvalue;
                    NotifyChanged(name);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// generic function to set property value
        /// </summary>
        /// <typeparam name="T">property type</typeparam>
        /// <param name="val">current value</param>
        /// <param name="newvalue">new value</param>
        /// <param name="names">property name list</param>
        /// <returns>true if value changed</returns>
        protected bool SetValue<T>(ref T val, T newvalue, IEnumerable<String> names)
        {
            if ((val != null) || (newvalue != null))
            {
                if ((val == null) || (!val.Equals(newvalue)))
                {
                    val = newvalue;
                    NotifyChanged(names);
                    return true;
                }
            }
            return false;
        }
        #endregion
        private String _msg = null;
        private String _msgTitle = null;
        private bool _isTwoButton = false;

        public String Msg { get { return _msg; } set { SetValue(ref _msg, value, "Msg"); } }
        public String MsgTitle { get { return _msgTitle; } set { SetValue(ref _msgTitle, value, "MsgTitle"); } }
        /// <summary>
        /// The two visibility properties are derived from this flag. Their names are raised with
        /// it, or the button grids would keep their old visibility.
        /// </summary>
        public bool IsTwoButton { get { return _isTwoButton; } set { SetValue(ref _isTwoButton, value, new String[] { "IsTwoButton", "OneButtonVisible", "TwoButtonVisible" }); } }

        /// <summary>
        /// The two grids share row 2. Exactly one of them is visible at a time, chosen by
        /// IsTwoButton.
        /// </summary>
        public Visibility OneButtonVisible { get { Visibility rt = Visibility.Visible; if (IsTwoButton) { rt = Visibility.Hidden; } return rt; } }
        public Visibility TwoButtonVisible { get { Visibility rt = Visibility.Visible; if (!IsTwoButton) { rt = Visibility.Hidden; } return rt; } }

        /// <summary>
        /// constructor
        /// </summary>
        public MsgWindow()
        {
            InitializeComponent();
            // The initializers in the Show methods run after this constructor, so their property
            // sets update bindings that already exist.
            this.DataContext = this;
        }


        /// <summary>
        /// cancel clicked
        /// </summary>
        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Only reachable in two-button mode, where the cancel button is shown. Escape also
            // triggers it through IsCancel.
            DialogResult = false;
        }

        /// <summary>
        /// OK clicked
        /// </summary>
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Both OK buttons share this handler, so either one closes the window with true.
            DialogResult = true;
        }


        /// <summary>
        /// show a message with ok only
        /// </summary>
        /// <param name="parent">parent window</param>
        /// <param name="title">message window title</param>
        /// <param name="msg">message text</param>
        public static void ShowOneButton(Window parent, String title, String msg)
        {
            // IsTwoButton = false equals the default, so nothing is raised. The visibilities were
            // already computed from false when the bindings were first evaluated.
            MsgWindow win = new MsgWindow() { Owner = parent, MsgTitle = title, Msg = msg, IsTwoButton = false };
            win.ShowDialog();
        }

        /// <summary>
        /// show a message with ok and cancel
        /// </summary>
        /// <param name="parent">parent window</param>
        /// <param name="title">message window title</param>
        /// <param name="msg">message text</param>
        /// <returns>true if pressed ok</returns>
        public static bool ShowTwoButton(Window parent, String title, String msg)
        {
            MsgWindow win = new MsgWindow() { Owner = parent, MsgTitle = title, Msg = msg, IsTwoButton = true };
            // ShowDialog returns a nullable bool. Anything other than an explicit true, including
            // Cancel, counts as not confirmed.
            return (win.ShowDialog() == true);
        }

        /// <summary>
        /// show a error message
        /// </summary>
        /// <param name="parent">parent window</param>
        /// <param name="msg">message text</param>
        public static void ShowError(Window parent, String msg)
        {
            // Titles come from localized strings. Callers pass only the message text, which is
            // shown as given.
            ShowOneButton(parent, LangHelper.GetString("txtMsgError"), msg);
        }
        /// <summary>
        /// show an information message
        /// </summary>
        /// <param name="parent">parent window</param>
        /// <param name="msg">message text</param>
        public static void ShowInfo(Window parent, String msg)
        {
            ShowOneButton(parent, LangHelper.GetString("txtMsgInfo"), msg);
        }
        /// <summary>
        /// show an confirm window
        /// </summary>
        /// <param name="parent">parent window</param>
        /// <param name="msg">message text</param>
        /// <returns>true if pressed ok, false for cancel</returns>
        public static bool ShowConfirm(Window parent, String msg)
        {
            // Returns true only when OK was pressed. Callers should treat false as "do nothing".
            return ShowTwoButton(parent, LangHelper.GetString("txtConfirm"), msg);
        }
    }
}
