/*
 * Lets the user create or modify one formula in a dialog. The window binds to itself and exposes
 * the shared application libraries, the edited Formula and the selected ingredient, and it keeps
 * the ingredient grid within FormulaInfo.IngredientMax. The caller must set DoModify and Formula
 * before showing the window, because Window_Loaded reads both. Ingredients come in either as rows
 * typed into the grid or through IngredientSelectWindow, which merges the picks without code
 * duplicates and trims any overflow. OK runs CorrectItems and then validation, and closes with a
 * true DialogResult only when every check passes; otherwise the window stays open and shows an
 * error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GarvaNor;

using Formula = FormulaDownloader.Formula;

namespace FormulaDownloader
{
    /// <summary>
    /// Interaction logic for FormulaEditorWindow.xaml
    /// </summary>
    public partial class FormulaEditorWindow : Window, INotifyPropertyChanged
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
            // When both values are null nothing happens. Otherwise the field is replaced and the
            // notification is raised only if the old value is null or its Equals rejects the new
            // one. For example, null to an object notifies, but an object to an Equals-equal
            // object does not.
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
            // Follows the same null and Equals rules as the single-name overload, but one change
            // raises an event for each listed name.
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
        public AppStatus AppStat { get { return AppStatus.AppStat;} }

        /// <summary>
        /// 用户参数对象引用
        /// </summary>
        public UserSettings Settings { get { return AppStat.Settings; } }

        /// <summary>
        /// 配方库对象引用
        /// </summary>
        public Formula.FormulaLibrary FormLib { get { return AppStat.FormLib; } }

        /// <summary>
        /// 原料库对象引用
        /// </summary>
        public Formula.IngredientLibrary IngreLib { get { return AppStat.IngreLib; } }

        /// <summary>
        /// 标识当前操作纯修改还是新增配方
        /// </summary>
        public bool DoModify { get; set; }

        private Formula.FormulaInfo _formula;
        /// <summary>
        /// 编辑的配方对象引用
        /// </summary>
        public Formula.FormulaInfo Formula 
        { 
            get { return _formula; } 
            // Goes through SetValue, so bindings are told only when a different FormulaInfo is
            // assigned; edits made inside the same object raise nothing here.
            set { SetValue(ref _formula, value, "Formula"); }
        }

        private Formula.IngredientInfo _selectedIngredient;
        /// <summary>
        /// 选择的原料对象引用
        /// </summary>
        public Formula.IngredientInfo SelectedIngredient
        {
            get { return _selectedIngredient; }
            // BtnOK_Click assigns the ingredient that fails Verify here, which raises a change
            // notification for it.
            set { SetValue(ref _selectedIngredient, value, "SelectedIngredient"); }
        }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public FormulaEditorWindow()
        {
            InitializeComponent();
            // Binding to the window itself gives bindings direct access to Formula,
            // SelectedIngredient and the library properties.
            DataContext = this;
        }

        /// <summary>
        /// 窗口加载响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps whatever title the label already had and adds the localized new or modify text
            // after it in parentheses.
            LblTitle.Content = string.Format("{0} ({1})", LblTitle.Content, DoModify ? LangHelper.GetString("txtModify") : LangHelper.GetString("txtNew"));
            TbCode.Focus();
            // A formula that already holds the maximum number of ingredients opens with the grid's
            // new-row placeholder turned off.
            if (Formula.Ingredients.Count >= FormulaDownloader.Formula.FormulaInfo.IngredientMax)
                DgIngredients.CanUserAddRows = false;
        }

        /// <summary>
        /// 确定按钮响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // CorrectItems runs before any check, so validation sees the corrected data, and
            // whatever it changes is kept even if a check below fails.
            Formula.CorrectItems();
            try
            {
                // An empty code or name throws straight to the catch below, which shows the
                // localized message and leaves the dialog open.
                if (string.IsNullOrEmpty(Formula.Code))
                    throw new Exception(LangHelper.GetString("txtCodeCanNotEmpty"));
                if (string.IsNullOrEmpty(Formula.Name))
                    throw new Exception(LangHelper.GetString("txtNameCanNotEmpty"));
                // Ingredients are checked in list order, and the first one whose Verify throws
                // ends the loop.
                foreach (var ingre in Formula.Ingredients)
                {
                    try 
                    { 
                        ingre.Verify(); 
                    }
                    catch (Exception ex)
                    {
                        // Makes the failing ingredient SelectedIngredient before the exception is
                        // rethrown to the outer handler.
                        SelectedIngredient = ingre;
                        throw ex;
                    }
                }
                // Reached only when the code, the name and every ingredient pass; setting
                // DialogResult closes the dialog with a true result.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MsgWindow.ShowError(this, ex.Message);
            }
        }

        /// <summary>
        /// 取消按钮响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A false result closes the dialog without running CorrectItems or any validation.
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

        /// <summary>
        /// 添加原料按钮响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAddIngredient_Click(object sender, RoutedEventArgs e)
        {
            var wndSelectIngredient = new IngredientSelectWindow 
            { 
                Owner = Window.GetWindow(this) 
            };
            var ret = wndSelectIngredient.ShowDialog();
            // ShowDialog returns a nullable bool, so only an explicit true goes on; false or null
            // leaves the formula untouched.
            if (ret == true)
            {
                int dupCount = 0;
                int ignoreCount = 0;
                var selectedIngredients = wndSelectIngredient.IngreLib.SelectedIngredients;
                // Keeps the picks whose code matches no existing ingredient according to
                // IsTheSameCode, and builds each one with CopyFrom on a fresh IngredientInfo.
                var noDupIngreAdd = selectedIngredients.Where(f => ! Formula.Ingredients.Exists(f2 => f2.IsTheSameCode(f.Code))).
                    Select(f => new Formula.IngredientInfo().CopyFrom(f)).ToList();
                // For example, 5 picks of which 2 codes are already present give 3 new entries and
                // a dupCount of 2.
                dupCount = selectedIngredients.Count - noDupIngreAdd.Count;
                // ToList makes a new list that holds the same ingredient objects, so clearing
                // IsSelected below also changes the formula's existing entries.
                var ingredients = Formula.Ingredients.ToList(); //软拷贝
                foreach (var item in ingredients)
                    item.IsSelected = false;
                // For example, 3 new plus 9 existing against a limit of 10 gives an ignoreCount of
                // 2, so only the first new entry is kept. If the existing entries already exceed
                // the limit, ignoreCount is capped at the number of new entries and none are
                // added.
                if (noDupIngreAdd.Count + ingredients.Count > FormulaDownloader.Formula.FormulaInfo.IngredientMax)
                {
                    ignoreCount = noDupIngreAdd.Count + ingredients.Count - FormulaDownloader.Formula.FormulaInfo.IngredientMax;
                    if (ignoreCount > noDupIngreAdd.Count)
                        ignoreCount = noDupIngreAdd.Count;
                    // GetRange keeps the first entries in selection order and drops the tail.
                    noDupIngreAdd = noDupIngreAdd.GetRange(0, noDupIngreAdd.Count - ignoreCount);
                }  //根据规则进行修整
                ingredients.AddRange(noDupIngreAdd); //新加入的原料也软拷贝
                // After this loop only the ingredients just added are marked IsSelected.
                foreach (var item in noDupIngreAdd)
                    item.IsSelected = true;
                // Assigns a new list instead of changing the old one, so Formula gets a new
                // Ingredients reference.
                Formula.Ingredients = ingredients; //保存的是软拷贝的引用
                // Activity is counted for every picked ingredient, including duplicates and those
                // trimmed by the limit, and then saved with a single Save call.
                foreach (var f in selectedIngredients)
                    IngreLib.IncreaseActivity(f); //活跃度计数
                IngreLib.Save(); //保存活跃度计数的变化
                // Reaching the limit through the picker also turns off manual row adding.
                if (Formula.Ingredients.Count >= FormulaDownloader.Formula.FormulaInfo.IngredientMax)
                    DgIngredients.CanUserAddRows = false;
                // The format arguments are, in order, the added, duplicated and ignored counts.
                MsgWindow.ShowInfo(Window.GetWindow(this), string.Format(LangHelper.GetString("txtAddedNDuplicatedNIgnoreN"), noDupIngreAdd.Count, dupCount, ignoreCount));
            }
        }

        /// <summary>
        /// 配方原料选择列表DataGrid加入一行响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgIngredients_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var grid = sender as DataGrid;
            var view = grid.Items as IEditableCollectionView;
            // Once the grid holds 11 or more items while a row is being added, the pending new row
            // is committed and adding is switched off.
            if (grid.Items.Count >= 11 && view.IsAddingNew)
            {
                view.CommitNew();
                grid.CanUserAddRows = false;
            }
            // Every row load raises the formula's ingredient change notification, whether the row
            // comes from the list or from the placeholder.
            Formula.NotifyIngredientsChanged();
        }

        /// <summary>
        /// 配方原料选择列表DataGrid移除一行响应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgIngredients_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            var grid = sender as DataGrid;
            // When rows are removed and the count drops below the limit, the placeholder for
            // manual adding comes back.
            if (grid.Items.Count < FormulaDownloader.Formula.FormulaInfo.IngredientMax)
                grid.CanUserAddRows = true;
            Formula.NotifyIngredientsChanged();
        }
    }
}
