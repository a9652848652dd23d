/*
 * Lets the user choose a formula from a separate copy of the application's formula library, and
 * closes with a true result once a long formula is current. The constructor fills its own
 * FormulaLibrary with DeepCopyFrom on AppStat.FormLib, builds the long-formula view, and only then
 * sets DataContext. Selection state is held on that instance rather than on AppStat.FormLib.
 * Unlike the import dialog, it preselects no rows and asks for no confirmation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GarvaNor;

using Formula = FormulaDownloader.Formula;

namespace FormulaDownloader
{
    /// <summary>
    /// Interaction logic for FormulaSelectWindow.xaml
    /// </summary>
    public partial class FormulaSelectWindow : Window, INotifyPropertyChanged
    {
        #region 数据成员
        /// <summary>
        /// A fresh instance instead of the shared AppStat.FormLib, so browsing and selecting here
        /// work on this window's own library.
        /// </summary>
        private Formula.FormulaLibrary _formLib = new Formula.FormulaLibrary();
        /// <summary>
        /// 用于选择配方窗口的选择显示
        /// </summary>
        public Formula.FormulaLibrary FormLib 
        { 
            get { return _formLib; } 
            // Replacing the whole library notifies bindings only when SetValue sees a different
            // instance.
            set { SetValue(ref _formLib, value, "FormLib"); } 
        }

        /// <summary>
        /// 应用程序状态对象引用
        /// </summary>
        public AppStatus AppStat { get { return AppStatus.AppStat; } }

        /// <summary>
        /// 应用程序参数设置对象引用
        /// </summary>
        public UserSettings Settings { get { return AppStat.Settings; } }
        #endregion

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
            // When both values are null nothing happens. Otherwise the field changes and one
            // notification fires if the old value is null or not Equals to the new one.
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
            // Same rules as the overload above, but one event is raised for each listed name.
            if ((val != null) || (newvalue != null))
                if ((val == null) || ! val.Equals(newvalue))
                {
                    val = newvalue;
                    NotifyChanged(names);
                }
        }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public FormulaSelectWindow()
        {
            InitializeComponent();
            // DeepCopyFrom runs before BuildLongFormulas, so the long-formula view is built from
            // the copied data.
            FormLib.DeepCopyFrom(AppStat.FormLib);
            FormLib.BuildLongFormulas();
            // DataContext is set last, so the first binding pass already sees the filled copy.
            DataContext = this;
        }

        /// <summary>
        /// 窗口加载处理事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the filter box gets focus, and no rows are selected in advance.
            UcForms.TbFilter.Focus();
        }

        /// <summary>
        /// 选择按钮响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Without a current long formula the click is ignored and the dialog stays open.
            if (FormLib.SelectedLongFormula == null)
                return;
            DialogResult = true;
        }

        /// <summary>
        /// 取消按钮响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A false result closes the dialog whatever is currently selected.
            DialogResult = false;
        }

        /// <summary>
        /// 标题区鼠标移动响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LblTitle_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging the title label with the left button held moves the window.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
