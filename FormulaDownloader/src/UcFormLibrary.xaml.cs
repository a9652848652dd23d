/*
 * Drives the formula library page: add, edit, delete, export and import, all working on the
 * FormulaLibrary held by the shared AppStatus.AppStat instance. Add and edit open
 * FormulaEditorWindow in a loop that reopens the dialog after a failed save until the save
 * succeeds or the user cancels. Every change ends with Save. Export and import pass through a
 * DataTable of FormulaExport rows, written or read as CSV or as an Excel sheet named FormulaLib.
 * Import merges by code, so an existing formula is replaced by the chosen import that shares its
 * code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FormulaDownloader.Formula;
using Microsoft.Win32;
using GarvaNor;

namespace FormulaDownloader
{
    /// <summary>
    /// UcFormLibrary.xaml 的互動邏輯
    /// </summary>
    public partial class UcFormLibrary : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 屬性通知更新訊號
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 通知更新屬性
        /// </summary>
        /// <param name="name">屬性名稱</param>
        protected void NotifyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// 通知更新屬性
        /// </summary>
        /// <param name="names">屬性名稱列表</param>
        protected void NotifyChanged(IEnumerable<String> names)
        {
            if (PropertyChanged != null)
            {
                foreach (String name in names)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        /// <summary>
        /// 設定值並在變更時通知更新
        /// </summary>
        /// <typeparam name="T">值型別</typeparam>
        /// <param name="val">值參照</param>
        /// <param name="newvalue">新值</param>
        /// <param name="name">屬性名稱</param>
        protected void SetValue<T>(ref T val, T newvalue, String name)
        {

            // A change is raised only when the value differs. Both null is no change, a null old
            // value is always a change, and otherwise val.Equals decides.
            if (val != null || newvalue != null)
            {
                if (val == null || !val.Equals(newvalue))
                {
                    val = newvalue;
                    NotifyChanged(name);
                }
            }
        }

        /// <summary>
        /// 設定值並在變更時通知更新
        /// </summary>
        /// <typeparam name="T">值型別</typeparam>
        /// <param name="val">值參照</param>
        /// <param name="newvalue">新值</param>
        /// <param name="names">屬性名稱列表</param>
        protected void SetValue<T>(ref T val, T newvalue, IEnumerable<String> names)
        {

            if (val != null || newvalue != null)
            {
                if (val == null || !val.Equals(newvalue))
                {
                    val = newvalue;
                    NotifyChanged(names);
                }
            }
        }
        /// <summary>
        /// Each read goes back to the static AppStatus.AppStat, so Settings and FormLib are the
        /// same shared objects that the rest of the program uses through it.
        /// </summary>
        public AppStatus AppStat
        {
            get { return AppStatus.AppStat; }
        }
        public UserSettings Settings
        {
            get { return AppStat.Settings; }
        }
        public FormulaLibrary FormLib
        {
            get { return AppStat.FormLib; }
        }
        public UcFormLibrary()
        {
            InitializeComponent();
            // The long-formula list is built before DataContext is set, so the first binding pass
            // against this control runs after the build.
            FormLib.BuildLongFormulas();
            this.DataContext = this;
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // One FormulaInfo is reused across retries, so after a failed save the reopened editor
            // still shows what the user entered.
            FormulaInfo frm = new FormulaInfo();
            while (true)
            {
                FormulaEditorWindow dlg = new FormulaEditorWindow()
                {
                    Owner = Window.GetWindow(this),
                    Formula = frm
                };
                // ShowDialog returns a nullable bool, and only an explicit true counts as OK. A
                // cancel or close ends the loop without touching the library.
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        FormLib.Add(frm);
                        FormLib.Save();
                        break;
                    }
                    catch (Exception ex)
                    {
                        // An entry added but not saved is taken out again, so a retry adds it
                        // once and a cancel leaves the library as it was.
                        FormLib.Remove(frm);
                        MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
                        continue;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a current row with a formula exists. The null-conditional
            // also covers a null SelectedLongFormula.
            if (FormLib.SelectedLongFormula?.Formula == null)
            {
                return;
            }
            FormLib.SingleSelect(FormLib.SelectedLongFormula.Formula);
            // The editor works on a deep copy, so a cancel leaves the stored formula unchanged.
            // The copy takes the original's place only through Update.
            FormulaInfo frm = ProfileBase.DeepCopy(FormLib.SelectedLongFormula.Formula);
            while (true)
            {
                FormulaEditorWindow dlg = new FormulaEditorWindow()
                {
                    Owner = Window.GetWindow(this),
                    Formula = frm,
                    DoModify = true
                };
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        // SelectedLongFormula is read again here, after the dialog closes, to name
                        // the entry that the edited copy replaces.
                        FormLib.Update(FormLib.SelectedLongFormula.Formula, frm);
                        FormLib.Save();
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Unlike adding, nothing is rolled back on failure. The dialog reopens on
                        // the same copy, and the next OK repeats Update with it.
                        MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
                        continue;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (FormLib.SelectedLongFormula?.Formula == null)
            {
                return;
            }
            // The guard above checks only the current row, but the count shown here and the
            // entries removed below come from SelectedFormulas, which can hold several formulas.
            if (!MsgWindow.ShowConfirm(Window.GetWindow(this), string.Format(LangHelper.GetString("txtSureToDeleteFormulaN"), FormLib.SelectedFormulas.Count)))
            {
                return;
            }
            try
            {
                foreach (var formInfo in FormLib.SelectedFormulas)
                {
                    FormLib.Remove(formInfo);
                }
                // Save runs once, after all removals. If a removal or the save throws, the
                // remaining removals are skipped and the error is shown.
                FormLib.Save();
            }
            catch (Exception ex)
            {
                MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileDialog dlg = new SaveFileDialog();
                // The suggested name carries a 14-digit timestamp, from year to second, so
                // repeated exports do not propose the same file name.
                dlg.FileName = "FormulaLib_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                // The two filter entries are joined with a |. The Excel entry comes first, so it
                // is the file type the dialog starts with.
                dlg.Filter = LangHelper.GetString("txtXlsFilter") + "|" + LangHelper.GetString("txtCsvFilter");
                if (dlg.ShowDialog() == true)
                {
                    // Every formula in the library is exported, not only the selected ones, and
                    // the count reported afterwards is that same total.
                    DataTable dt = FormulaExport.ToExports(FormLib.Formulas).FromList();
                    // The extension is matched in any case. Any other extension ends up in the
                    // unknown-format error and leaves an existing file as it is.
                    switch (Path.GetExtension(dlg.FileName).ToLower())
                    {
                        case ".csv":
                            CsvExporter.Export(dt, dlg.FileName, "UTF-8");
                            break;
                        case ".xls":
                        case ".xlsx":
                            // A workbook the user chose to overwrite is removed first so the
                            // exporter starts from nothing. File.Delete does not throw when the
                            // file is absent.
                            File.Delete(dlg.FileName);
                            // The sheet name matches the one BtnImport reads, so an exported
                            // workbook can be imported back.
                            ExcelExporter.Export(dt, dlg.FileName, "FormulaLib");
                            break;
                        default:
                            throw new Exception(LangHelper.GetString("txtUnknowFileFormat"));
                    }
                    MsgWindow.ShowInfo(Window.GetWindow(this), string.Format(LangHelper.GetString("txtNFormulaExport"), FormLib.Formulas.Count));
                }
            }
            catch (Exception ex)
            {
                MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
            }
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileDialog dlg = new OpenFileDialog();
                // If the localized filter text is missing, the dialog gets an empty filter instead
                // of null.
                dlg.Filter = LangHelper.GetString("txtSupportedFileFilter") ?? "";
                DataTable dt = null;
                if (dlg.ShowDialog() == true)
                {
                    switch (Path.GetExtension(dlg.FileName).ToLower())
                    {
                        case ".csv":
                            dt = CsvExporter.ImportAsString(dlg.FileName);
                            break;
                        case ".xls":
                        case ".xlsx":
                            dt = ExcelExporter.Import(dlg.FileName, "FormulaLib");
                            break;
                        default:
                            throw new Exception(LangHelper.GetString("txtUnknowFileFormat"));
                    }
                    // Whichever reader filled the table, its rows are mapped to FormulaExport
                    // objects and then to formulas, which the import window shows for the user to
                    // choose from.
                    FormulaImportWindow frm = new FormulaImportWindow(FormulaExport.ToFormulas(dt.ToObjectList<FormulaExport>())) { 
                        Owner = Window.GetWindow(this)
                    };
                    if (frm.ShowDialog() == true)
                    {
                        // Merge: keep each existing formula whose code matches no chosen import
                        // and deselect it, then append the chosen imports and mark them selected.
                        // For a library of A, B, C, importing B2 (same code as B) and D gives A,
                        // C, B2, D, with only B2 and D selected.
                        List<FormulaInfo> selected = frm.FormLib.SelectedFormulas;
                        List<FormulaInfo> unselect = FormLib.Formulas.Where(f => !selected.Exists(f2 => f2.IsTheSameCode(f.Code))).ToList();
                        foreach (var item in unselect)
                        {
                            item.IsSelected = false;
                        }
                        unselect.AddRange(selected);
                        foreach (var item in selected)
                        {
                            item.IsSelected = true;
                        }
                        // The merged list replaces the library's list, then the long-formula list
                        // is rebuilt from it before saving.
                        FormLib.Formulas = unselect;
                        FormLib.BuildLongFormulas();
                        FormLib.Save();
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
