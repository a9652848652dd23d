/*
 * A second formula detail view code-behind; like the first, it only loads its XAML layout and has
 * no logic.
 */
using FormulaDownloader.Formula;
using System.Windows;
using System.Windows.Controls;

namespace FormulaDownloader
{
    /// <summary>
    /// UcFormulaDetailSimple.xaml 的交互逻辑
    /// </summary>
    public partial class UcFormulaDetailSimple : UserControl
    {
        public UcFormulaDetailSimple()
        {
            InitializeComponent();
        }
    }
}
