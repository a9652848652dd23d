using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using FormulaDownloader.Formula;

namespace FormulaDownloader
{
    /// <summary>
    /// Interaction logic for IngredientSelectWindow.xaml
    /// </summary>
    public partial class IngredientSelectWindow : Window, INotifyPropertyChanged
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
        /// This window's own instance, so the selection made here is stored on it and not on the
        /// shared library.
        /// </summary>
        IngredientLibrary _ingreLib = new IngredientLibrary();
        public IngredientLibrary IngreLib { get { return _ingreLib; } set { SetValue(ref _ingreLib, value, "IngreLib"); } }

        /// <summary>
        /// constructor
        /// </summary>
        public IngredientSelectWindow()
        {
            InitializeComponent();
            // This fills the local library from the shared one before anything reads it.
            IngreLib.DeepCopyFrom(AppStat.IngreLib);
            // This must come after the fill so that the long list is built from the filled items.
            IngreLib.BuildLongIngredient();
            // This is set last, so the album control's bindings first see the filled, built
            // library.
            this.DataContext = this;
        }

        /// <summary>
        /// Window Loaded
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The filter box gets focus so the user can type a search at once.
            this.UcIngredients.TbFilter.Focus();
        }

        /// <summary>
        /// title mouse down to move
        /// </summary>
        private void LblTitle_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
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
        /// select
        /// </summary>
        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, Select does nothing and the dialog stays open. A true result
            // therefore always comes with a selection.
            if (this.IngreLib.SelectedLongIngredient == null)
            {
                return;
            }
            DialogResult = true;
        }
    }
}
