using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using GarvaNor;
using FormulaDownloader.Formula;

namespace FormulaDownloader
{
    /// <summary>
    /// Interaction logic for IngredientEditorWindow.xaml
    /// </summary>
    public partial class IngredientEditorWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until the caller assigns it. OK calls CorrectItems on it and the bindings read Code
        /// and Name from it, so it must be set before the window is shown.
        /// </summary>
        IngredientLibItemInfo _ingredient = null;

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
            // Two nulls count as no change. Otherwise the old value's Equals decides, so
            // reassigning the same instance raises no notification.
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
        /// <summary>
        /// Every window reads the same static AppStatus.AppStat, so these properties are shared
        /// state, not per-window copies.
        /// </summary>
        public AppStatus AppStat { get { return AppStatus.AppStat; } }
        public UserSettings Settings { get { return AppStat.Settings; } }

        public IngredientLibrary IngreLib { get { return AppStat.IngreLib; } }

        /// <summary>
        /// constructor for new ingredient
        /// </summary>
        public IngredientEditorWindow()
        {
            InitializeComponent();
            // The XAML binds to paths like Ingredient.Code, which resolve against this window.
            // Ingredient has to raise a change when it is assigned after this line.
            this.DataContext = this;
        }

        /// <summary>
        /// ingredient information to be modified
        /// </summary>
        public IngredientLibItemInfo Ingredient { get { return _ingredient; } set { SetValue(ref _ingredient, value, "Ingredient"); } }

        /// <summary>
        /// true to modify a ingredient
        /// </summary>
        public bool DoModify { get; set; }

        /// <summary>
        /// loaded
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This appends to whatever the label already shows, for example "Ingredient (New)".
            // DoModify must be set before the window loads, because it is read only here.
            this.LblTitle.Content = String.Format("{0} ({1})", this.LblTitle.Content, DoModify ? LangHelper.GetString("txtModify") : LangHelper.GetString("txtNew"));
            this.TbCode.Focus();
        }

        /// <summary>
        /// OK
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // This runs before the checks, so they test Code and Name as CorrectItems leaves them.
            Ingredient.CorrectItems();
            try
            {
                // Each failed check throws so that its text reaches the error box. DialogResult
                // stays unset and the dialog stays open. A whitespace-only code is not empty and
                // passes.
                if (String.IsNullOrEmpty(Ingredient.Code))
                {
                    throw new Exception(LangHelper.GetString("txtCodeCanNotEmpty"));
                }
                if (String.IsNullOrEmpty(Ingredient.Name))
                {
                    throw new Exception(LangHelper.GetString("txtNameCanNotEmpty"));
                }
                // Setting DialogResult closes a window opened with ShowDialog, and the caller
                // receives true.
                DialogResult = true;
            }
            catch (Exception exp)
            {
                MsgWindow.ShowError(this, exp.Message);
            }
        }

        /// <summary>
        /// cancel
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// title mouse down to move
        /// </summary>
        private void LblTitle_MouseMove(object sender, MouseEventArgs e)
        {
            // The window has no title bar, so the label serves as the drag handle. DragMove needs
            // the left button held down, which is why it is checked first.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
