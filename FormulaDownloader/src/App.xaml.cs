/*
 * Sets up and tears down the shared application state: on startup it loads saved data and then
 * initializes, and on exit it saves everything back, always through the static AppStatus.AppStat
 * instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace FormulaDownloader
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private AppStatus AppStat
        {
            get { return AppStatus.AppStat; }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppStat.LoadAll();
            AppStat.Init();
            
        }
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            AppStat.SaveAll();
        }
    }
}
