/*
 * Drives the ingredient library page the same way the formula page is driven, but on the
 * IngredientLibrary of the shared AppStatus.AppStat instance. New and modify run
 * IngredientEditorWindow in a retry loop that ends on a successful save or a cancel. Delete asks
 * for confirmation with the selection count. Export writes every ingredient as CSV or as an Excel
 * sheet named IngredientLib. Import reads that format back, lets the user pick entries in
 * IngredientimportWindow, and merges them by code before saving.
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
    /// UcIngredientLibrary.xaml 的互動邏輯
    /// </summary>
    public partial class UcIngredientLibrary : UserControl, INotifyPropertyChanged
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

            // No change is raised when both are null. A null old value always counts as changed,
            // and otherwise val.Equals decides, so setting 3 over 3 raises nothing.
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
        /// Re-read on every access from the static AppStatus.AppStat, so IngreLib is the same
        /// library object that other pages reach through it.
        /// </summary>
        public AppStatus AppStat
        {
            get { return AppStatus.AppStat; }
        }
        public UserSettings Settings
        {
            get { return AppStat.Settings; }
        }
        public IngredientLibrary IngreLib
        {
            get { return AppStat.IngreLib; }
        }
        public UcIngredientLibrary()
        {
            InitializeComponent();
            // The long-ingredient list is built before DataContext is set, so bindings resolved on
            // that assignment run after the build.
            IngreLib.BuildLongIngredient();
            this.DataContext = this;
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // The same ingredient object is handed to each reopened editor, so the user's input
            // survives a failed save.
            IngredientLibItemInfo ingredient = new IngredientLibItemInfo();
            while (true)
            {
                IngredientEditorWindow dlg = new IngredientEditorWindow()
                {
                    Owner = Window.GetWindow(this),
                    Ingredient = ingredient
                };
                // Only an explicit true from ShowDialog proceeds. False, from a cancel or close,
                // leaves the loop with the library untouched.
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        IngreLib.Add(ingredient);
                        IngreLib.Save();
                        break;
                    }
                    catch (Exception ex)
                    {
                        // An ingredient added but not saved is taken out again, so a retry adds
                        // it once and a cancel leaves the library as it was.
                        IngreLib.Remove(ingredient);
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
            // Leaves quietly when there is no current row or the row has no ingredient.
            if (IngreLib.SelectedLongIngredient?.Ingredient == null)
            {
                return;
            }
            IngreLib.SingleSelect(IngreLib.SelectedLongIngredient.Ingredient);
            // Edits go to a deep copy, so cancelling the dialog changes nothing in the library.
            // Only Update puts the copy in place of the stored entry.
            IngredientLibItemInfo ingredient = ProfileBase.DeepCopy(IngreLib.SelectedLongIngredient.Ingredient);
            while (true)
            {
                IngredientEditorWindow dlg = new IngredientEditorWindow()
                {
                    Owner = Window.GetWindow(this),
                    Ingredient = ingredient,
                    DoModify = true
                };
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        // The current row is read again after the dialog closes, to name the entry
                        // being replaced.
                        IngreLib.Update(IngreLib.SelectedLongIngredient.Ingredient, ingredient);
                        IngreLib.Save();
                        break;
                    }
                    catch (Exception ex)
                    {
                        // No rollback here. The editor reopens on the same copy, and the next OK
                        // tries Update again with it.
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
            if (IngreLib.SelectedLongIngredient?.Ingredient == null)
            {
                return;
            }
            // The confirmation count and the removal loop use SelectedIngredients, which can hold
            // more entries than the single current row checked above.
            if (!MsgWindow.ShowConfirm(Window.GetWindow(this), string.Format(LangHelper.GetString("txtSureToDeleteIngredientN"), IngreLib.SelectedIngredients.Count)))
            {
                return;
            }
            try
            {
                foreach (var ingr in IngreLib.SelectedIngredients)
                {
                    IngreLib.Remove(ingr);
                }
                // One save after every removal. An exception in either stops the remaining
                // removals and is reported to the user.
                IngreLib.Save();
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
                // A year-to-second timestamp, 14 digits, makes the suggested name differ between
                // exports.
                dlg.FileName = "IngredientLib_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                // The Excel filter is listed first, so the dialog opens on that type.
                dlg.Filter = LangHelper.GetString("txtXlsFilter") + "|" + LangHelper.GetString("txtCsvFilter");
                if (dlg.ShowDialog() == true)
                {
                    // The whole ingredient list is exported regardless of selection, and the
                    // message afterwards reports that same count.
                    DataTable dt = IngredientExport.ToExports(IngreLib.Ingredient).FromList();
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
                            // Writing to a sheet named IngredientLib matches the sheet BtnImport
                            // reads, so an exported workbook imports back.
                            ExcelExporter.Export(dt, dlg.FileName, "IngredientLib");
                            break;
                        default:
                            throw new Exception(LangHelper.GetString("txtUnknowFileFormat"));
                    }
                    MsgWindow.ShowInfo(Window.GetWindow(this), string.Format(LangHelper.GetString("txtNIngredientExport"), IngreLib.Ingredient.Count));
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
                // A missing localized filter falls back to an empty string, so the dialog never
                // gets a null filter.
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
                            dt = ExcelExporter.Import(dlg.FileName, "IngredientLib");
                            break;
                        default:
                            throw new Exception(LangHelper.GetString("txtUnknowFileFormat"));
                    }
                    // The table read from the file is mapped to IngredientExport rows and
                    // converted into ingredients for the import window to list.
                    IngredientimportWindow frm = new IngredientimportWindow(IngredientExport.ToIngredient(dt.ToObjectList<IngredientExport>()))
                    {
                        Owner = Window.GetWindow(this)
                    };
                    if (frm.ShowDialog() == true)
                    {
                        // Merge by code: existing ingredients that no chosen import matches are
                        // kept and deselected, and the chosen imports are appended and selected.
                        // Existing X, Y with chosen Y2 (same code as Y) gives X, Y2, with only Y2
                        // selected.
                        List<IngredientLibItemInfo> selected = frm.IngreLib.SelectedIngredients;
                        List<IngredientLibItemInfo> unselect = IngreLib.Ingredient.Where(f => !selected.Exists(f2 => f2.IsTheSameCode(f.Code))).ToList();
                        foreach (var item in unselect)
                        {
                            item.IsSelected = false;
                        }
                        unselect.AddRange(selected);
                        foreach (var item in selected)
                        {
                            item.IsSelected = true;
                        }
                        // The merged list replaces the library's list, and the long-ingredient
                        // list is rebuilt from it before saving.
                        IngreLib.Ingredient = unselect;
                        IngreLib.BuildLongIngredient();
                        IngreLib.Save();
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
