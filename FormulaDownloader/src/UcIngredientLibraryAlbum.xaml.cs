/*
 * Code-behind for an ingredient library view. Typing in the filter box passes the text to the
 * bound library's Filter, the clear button empties the box so filtering runs again, and grid
 * selection is copied onto each ingredient's IsSelected flag.
 */
using FormulaDownloader.Formula;
using System.Windows;
using System.Windows.Controls;

namespace FormulaDownloader
{
	/// <summary>
	/// UcIngredientLibraryAlbum.xaml 的互動邏輯
	/// </summary>
	public partial class UcIngredientLibraryAlbum : UserControl
	{
		public UcIngredientLibraryAlbum()
		{
			InitializeComponent();
		}

		private void TbFilter_TextChanged(object sender, TextChangedEventArgs e)
		{
			IngredientLibrary library = this.DataContext as IngredientLibrary;
			if (library != null)
			{
				library.Filter(TbFilter.Text);
			}
		}

		private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Items entering the selection are flagged and items leaving it are unflagged, so the
			// flags track what the grid shows as selected.
			foreach (LongIngredient ing in e.AddedItems)
			{
				ing.Ingredient.IsSelected = true;
			}
			foreach (LongIngredient ing in e.RemovedItems)
			{
				ing.Ingredient.IsSelected = false;
			}
		}

		private void ImgBtnClearFilter_Click(object sender, RoutedEventArgs e)
		{
			TbFilter.Text = "";
		}
		
	}
}
