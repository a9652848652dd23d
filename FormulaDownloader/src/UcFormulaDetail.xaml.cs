/*
 * Formula detail view code-behind that only loads its XAML layout, adding no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace FormulaDownloader
{
    /// <summary>
    /// UcFormulaDetail.xaml 的交互逻辑
    /// </summary>
    public partial class UcFormulaDetail : UserControl
    {
        public UcFormulaDetail()
        {
            InitializeComponent();
        }
    }
}
