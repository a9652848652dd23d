using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using GarvaNor;
using FormulaDownloader.Formula;

namespace FormulaDownloader
{
    /// <summary>
    /// Interaction logic for IngredientimportWindow.xaml
    /// </summary>
    public partial class IngredientimportWindow : Window, INotifyPropertyChanged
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

        IngredientLibrary _ingreLib = new IngredientLibrary();
        public IngredientLibrary IngreLib { get { return _ingreLib; } set { SetValue(ref _ingreLib, value, "IngreLib"); } }

        /// <summary>
        /// constructor from library
        /// </summary>
        /// <param name="ingredient">ingredients to import from</param>
        public IngredientimportWindow(List<IngredientLibItemInfo> ingredient)
        {
            InitializeComponent();


            // The caller's list becomes the library's ingredient set. There is no merge with the
            // shared library here.
            IngreLib.Ingredient = ingredient;
            // This must follow the assignment above so the long list reflects the supplied
            // ingredients.
            IngreLib.BuildLongIngredient();
            this.DataContext = this;
        }


        /// <summary>
        /// Window Loaded
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.UcIngredients.TbFilter.Focus();
            // Every row starts selected, so importing everything takes one click. The user
            // deselects rows to exclude them.
            UcIngredients.DgRecords.SelectAll();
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
            // With no selection at all, Import returns without asking.
            if (this.IngreLib.SelectedLongIngredient == null)
            {
                return;
            }
            // The count fills {0} in the localized text; for example, 12 selected rows give a
            // prompt about 12 items. Answering Cancel keeps the dialog open so the selection can
            // be changed.
            if (!MsgWindow.ShowConfirm(this, String.Format(LangHelper.GetString("txtSureToImportN"), IngreLib.SelectedIngredients.Count)))
            {
                return;
            }
            DialogResult = true;
        }
    }
}
