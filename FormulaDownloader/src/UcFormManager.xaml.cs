/*
 * Working-formula panel: the user pulls formulas in from the library picker, edits, scales and
 * deletes them, exports and imports the working list as CSV or Excel, and writes it to or reads it
 * from the device. Every action goes through the shared FormulaManager and FormulaLibrary held by
 * AppStatus.AppStat, and most changes are saved right after. Device reads and writes run on their
 * own thread while the host window is disabled; errors and re-enabling come back to the UI thread
 * through the SynchronizationContext captured on load, so UserControl_Loaded must run before
 * either button is used.
 */
using FormulaDownloader.Formula;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using GarvaNor;

namespace FormulaDownloader
{
    /// <summary>
    /// UcFormManager.xaml 的交互逻辑
    /// </summary>
    public partial class UcFormManager : UserControl, INotifyPropertyChanged
    {
        // 主线程的线程同步
        private SynchronizationContext _mainHandler;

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
            // Same comparison as the single-name overload, but one changed value raises a
            // notification for every name in names.
            if (val == null && newvalue == null)
                return;
            if (val == null || newvalue == null || !val.Equals(newvalue)) // 可能为null的对象用此句判断相等性
            {
                val = newvalue;
                NotifyChanged(names);
            }
        }

        /// <summary>
        /// These forwarding properties read the shared static instance on each access rather than
        /// caching it.
        /// </summary>
        public AppStatus AppStat
        {
            get { return AppStatus.AppStat; }
        }

        public UserSettings Settings
        {
            get { return AppStat.Settings; }
        }

        public FormulaManager FormMgr
        {
            get { return AppStat.FormMgr; }
        }

        public FormulaLibrary FormLib
        {
            get { return AppStat.FormLib; }
        }

        public UcFormManager()
        {
            InitializeComponent();
            // The control binds to itself so its XAML can reach FormMgr and FormLib through these
            // properties.
            this.DataContext = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Captured on the UI thread so the device worker threads can post dialogs and
            // re-enable the window back onto it.
            this._mainHandler = SynchronizationContext.Current;
        }

        /// <summary>
        /// Replaces the current selection with the formulas picked in the library picker, bumps
        /// each picked formula's activity in the library, and saves both the manager and the
        /// library.
        /// </summary>
        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            FormulaSelectWindow win = new FormulaSelectWindow();
            win.Owner = Window.GetWindow(this);
            if (win.ShowDialog() == true)
            {
                try
                {
                    int countAdd = 0;
                    FormMgr.ClearAllSelected();
                    countAdd = FormMgr.Add(win.FormLib.SelectedFormulas);
                    foreach (var item in win.FormLib.SelectedFormulas)
                    {
                        this.FormLib.IncreaseActivity(item);
                    }
                    FormMgr.Save();
                    FormLib.Save();

                    // Add's return is compared to the number picked: picking 5 with Add returning
                    // 3 reports 3 added and 2 duplicated, while a full match reports only the
                    // count added.
                    if (countAdd == win.FormLib.SelectedFormulas.Count)
                        MsgWindow.ShowInfo(Window.GetWindow(this), string.Format(LangHelper.GetString("txtAddedN"), win.FormLib.SelectedFormulas.Count));
                    else
                        MsgWindow.ShowInfo(Window.GetWindow(this), string.Format(LangHelper.GetString("txtAddedNDuplicatedN"), countAdd, win.FormLib.SelectedFormulas.Count - countAdd));
                }
                catch (Exception ex)
                {
                    MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
                }
            }
        }

        /// <summary>
        /// Edits a deep copy of the selected formula, so cancelling leaves the original untouched;
        /// the copy is written back through FormMgr.Update only when the editor is confirmed.
        /// </summary>
        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            if (FormMgr.SelectedFormula == null)
                return;
            FormMgr.SingleSelect(FormMgr.SelectedFormula); // 这是为了保证数据最新，避免SelectFormula的内容在不知情的情况下发生变化

            FormulaInfo copyFormula = ProfileBase.DeepCopy<FormulaInfo>(FormMgr.SelectedFormula as FormulaInfo);
            bool notSaved = true;
            // If Update or Save throws, the error is shown and the editor reopens on the same
            // copy, keeping the user's edits; the loop ends on a successful save or when the
            // editor is cancelled.
            while (notSaved)
            {
                FormulaEditorWindow win = new FormulaEditorWindow();
                win.Owner = Window.GetWindow(this);
                win.Formula = copyFormula;
                win.DoModify = true;
                if (win.ShowDialog() == true)
                {
                    try
                    {
                        FormMgr.Update(FormMgr.SelectedFormula, copyFormula);
                        FormMgr.Save();
                        notSaved = false;
                    }
                    catch (Exception ex)
                    {
                        MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
                    }
                }
                else
                {
                    notSaved = false;
                }
            }
        }

        /// <summary>
        /// Opens the scale dialog prefilled with the selected formula's volume and, if confirmed,
        /// scales that formula to the new volume in place; errors from ScaleTo are shown rather
        /// than thrown.
        /// </summary>
        private void BtnScale_Click(object sender, RoutedEventArgs e)
        {
            if (FormMgr.SelectedFormula == null)
                return;

            ScaleWindow win = new ScaleWindow();
            win.Volume = FormMgr.SelectedFormula.Volume;
            if (win.ShowDialog() == true)
            {
                try
                {
                    FormMgr.SelectedFormula.ScaleTo(win.Volume);
                }
                catch (Exception ex)
                {
                    MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
                }
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (FormMgr.SelectedFormula == null)
                return;
            // The prompt shows how many formulas are selected, and the removal below covers all of
            // them, not just SelectedFormula.
            if (!MsgWindow.ShowConfirm(Window.GetWindow(this), string.Format(LangHelper.GetString("txtSureToDeleteFormulaN"), FormMgr.SelectedFormulas.Count)))
                return;
            try
            {
                foreach (var formula in FormMgr.SelectedFormulas)
                {
                    FormMgr.Remove(formula);
                }
                // One save after all removals; an exception from any Remove skips the save and is
                // shown to the user.
                FormMgr.Save();
            }
            catch (Exception ex)
            {
                MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
            }
        }

        /// <summary>
        /// Kept between runs of BtnWrite_Click and BtnRead_Click; it is opened with Show, not
        /// ShowDialog, so it stays open beside the disabled host window.
        /// </summary>
        private CommWindow CommWindow { get; set; }
        /// <summary>
        /// Writes the working formulas to the device on a new thread. The busy check, writing flag,
        /// disabled host window and cleared log are all set on the UI thread before the thread
        /// starts, so no second operation can be launched from the host window while it is
        /// disabled.
        /// </summary>
        private void BtnWrite_Click(object sender, RoutedEventArgs e)
        {
            if (!AppStat.IsIdle)
            {
                MsgWindow.ShowInfo(Window.GetWindow(this), LangHelper.GetString("txtBusyPleaseWait"));
                return;
            }

            Window parent = Window.GetWindow(this);
            AppStat.IsFormulaWriting = true;
            parent.IsEnabled = false;
            AppStat.Log.ClearBuffer();
            // As in the read path, a communication window still open from an earlier run is
            // closed first.
            if (this.CommWindow?.IsVisible == true)
                this.CommWindow.Close();
            this.CommWindow = new CommWindow();
            this.CommWindow.Owner = parent;
            this.CommWindow.Show();

            // A new Thread is a foreground thread by default, so the process stays alive until the
            // write ends.
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    AppStat.OperatingProgress = 0;
                    FormMgr.WriteToDevice();
                }
                catch (Exception ex)
                {
                    // Error dialogs are posted to the UI thread because MsgWindow gets the host
                    // window as owner, and WPF objects can only be touched from the thread that
                    // created them.
                    this._mainHandler.Post(new SendOrPostCallback((a) =>
                    {
                        MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
                    }), null);
                }
                finally
                {
                    // finally runs on success and failure alike: the writing flag is cleared here
                    // on the worker thread, while re-enabling the host window is posted to the UI
                    // thread that owns it.
                    AppStat.IsFormulaWriting = false;
                    this._mainHandler.Post(new SendOrPostCallback((arg) =>
                    {
                        parent.IsEnabled = true;
                    }), null);
                }
            }));
            t.Start();
        }

        /// <summary>
        /// Mirrors BtnWrite_Click step for step, with the reading flag and FormMgr.ReadFromDevice
        /// in place of the writing ones.
        /// </summary>
        private void BtnRead_Click(object sender, RoutedEventArgs e)
        {
            if (!AppStat.IsIdle)
            {
                MsgWindow.ShowInfo(Window.GetWindow(this), LangHelper.GetString("txtBusyPleaseWait"));
                return;
            }

            Window parent = Window.GetWindow(this);
            AppStat.IsFormulaReading = true;
            parent.IsEnabled = false;
            AppStat.Log.ClearBuffer();
            if (this.CommWindow?.IsVisible == true)
                this.CommWindow.Close();
            this.CommWindow = new CommWindow();
            this.CommWindow.Owner = parent;
            this.CommWindow.Show();

            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    AppStat.OperatingProgress = 0;
                    FormMgr.ReadFromDevice();
                }
                catch (Exception ex)
                {
                    this._mainHandler.Post(new SendOrPostCallback((a) =>
                    {
                        MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
                    }), null);
                }
                finally
                {
                    AppStat.IsFormulaReading = false;
                    this._mainHandler.Post(new SendOrPostCallback((arg) =>
                    {
                        parent.IsEnabled = true;
                    }), null);
                }
            }));
            t.Start();
        }

        /// <summary>
        /// Copies the grid's selection changes onto each FormulaInfo's IsSelected flag, so the
        /// formulas themselves record which rows are selected; only the rows in AddedItems and
        /// RemovedItems are touched.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (FormulaInfo formula in e.AddedItems)
            {
                formula.IsSelected = true;
            }
            foreach (FormulaInfo formula in e.RemovedItems)
            {
                formula.IsSelected = false;
            }
        }

        /// <summary>
        /// Exports every formula in the working list, not only the selected ones, after converting
        /// them to FormulaExport rows and then a DataTable.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileDialog dlg = new SaveFileDialog();
                // The suggested name ends in a 14-digit local timestamp to the second, in
                // yyyyMMddHHmmss order.
                dlg.FileName = "WorkingFormulas_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                // The two localized filter strings are joined with a bar into one Filter value.
                dlg.Filter = LangHelper.GetString("txtXlsFilter") + "|" + LangHelper.GetString("txtCsvFilter");
                if (dlg.ShowDialog() == true)
                {
                    List<FormulaExport> exports = FormulaExport.ToExports(FormMgr.Formulas);
                    var table = DataTableExtension.FromList(exports);
                    var ext = System.IO.Path.GetExtension(dlg.FileName);
                    // The format is picked by extension, in any case. An unknown one leaves an
                    // existing file as it is.
                    switch (ext.ToLower())
                    {
                        case ".csv":
                            CsvExporter.Export(table, dlg.FileName, "UTF-8");
                            break;
                        // Both .xls and .xlsx go to ExcelExporter with the sheet name
                        // WorkingFormulas, the same sheet that import reads.
                        case ".xls":
                        case ".xlsx":
                            // Any existing workbook at the chosen path is removed before the
                            // export writes it.
                            File.Delete(dlg.FileName);
                            ExcelExporter.Export(table, dlg.FileName, "WorkingFormulas");
                            break;
                        default:
                            throw new Exception(LangHelper.GetString("txtUnknowFileFormat"));
                    }

                    MsgWindow.ShowInfo(Window.GetWindow(this), string.Format(LangHelper.GetString("txtNFormulaExport"), FormMgr.Formulas.Count));
                }
            }
            catch (Exception ex)
            {
                MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
            }
        }

        /// <summary>
        /// Reads a CSV or Excel file into FormulaExport rows, turns them into formulas, and lets
        /// the user choose which to take in FormulaImportWindow before merging them into the
        /// working list.
        /// </summary>
        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileDialog dlg = new OpenFileDialog();
                dlg.Filter = LangHelper.GetString("txtSupportedFileFilter") ?? "";
                DataTable table = null;
                if (dlg.ShowDialog() == true)
                {
                    var ext = System.IO.Path.GetExtension(dlg.FileName);
                    switch (ext.ToLower())
                    {
                        case ".csv":
                            table = CsvExporter.ImportAsString(dlg.FileName);
                            break;
                        case ".xls":
                        case ".xlsx":
                            table = ExcelExporter.Import(dlg.FileName, "WorkingFormulas");
                            break;
                        default:
                            throw new Exception(LangHelper.GetString("txtUnknowFileFormat"));
                    }
                    // table is always set here, since every other extension throws before this
                    // line.
                    var importFormulas = FormulaExport.ToFormulas(table.ToObjectList<FormulaExport>());

                    FormulaImportWindow win = new FormulaImportWindow(importFormulas);
                    win.Owner = Window.GetWindow(this);
                    if (win.ShowDialog() == true)
                    {
                        // 更新已经存在的项
                        var tobeRemove = win.FormLib.SelectedFormulas;
                        // Merge by code: working formulas whose code matches a chosen import are
                        // dropped, the rest are kept and deselected, and the chosen imports are
                        // appended selected. Working A, B, C with chosen B2 (same code as B) and D
                        // becomes A, C, B2, D, with only B2 and D selected.
                        var left = FormMgr.Formulas.Where(f => !tobeRemove.Exists(f2 => f2.IsTheSameCode(f.Code))).ToList();
                        foreach (var myFormula in left) myFormula.IsSelected = false;
                        left.AddRange(tobeRemove);
                        foreach (var myFormula in tobeRemove) myFormula.IsSelected = true;
                        // The whole list is replaced and saved only when the import window is
                        // confirmed; cancelling leaves the working list as it was.
                        this.FormMgr.Formulas = left;
                        this.FormMgr.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
            }
        }
    }
}
