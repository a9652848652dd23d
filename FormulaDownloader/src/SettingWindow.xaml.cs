using System.Windows;

namespace FormulaDownloader
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// The settings controls inherit this window as DataContext and bind to Settings.
        /// </summary>
        public UserSettings Settings
        {
            get { return AppStatus.AppStat.Settings; }
        }

        public SettingWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
