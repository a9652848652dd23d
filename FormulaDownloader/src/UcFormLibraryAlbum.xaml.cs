/*
 * Code-behind for a formula list that works on whatever FormulaLibrary is its DataContext. Filter
 * text is passed to Filter, and the clear button empties the box, which raises TextChanged and
 * filters with an empty string. Rows added to or removed from the grid selection set or clear each
 * formula's IsSelected flag, so a multi-row selection is tracked one row at a time.
 */
using System.Windows.Controls;
using FormulaDownloader.Formula;

namespace FormulaDownloader
{
    /// <summary>
    /// UcFormLibraryAlbum.xaml 的互動邏輯
    /// </summary>
    public partial class UcFormLibraryAlbum : UserControl
    {
        public UcFormLibraryAlbum()
        {
            InitializeComponent();
        }

        private void TbFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataContext is FormulaLibrary formLib)
            {
                formLib.Filter(TbFilter.Text);
            }
        }

        private void ImgBtnClearFilter_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TbFilter.Text = "";
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (LongFormula longform in e.AddedItems)
            {
                longform.Formula.IsSelected = true;
            }
            foreach (LongFormula longform in e.RemovedItems)
            {
                longform.Formula.IsSelected = false;
            }
        }
    }
}
