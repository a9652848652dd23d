using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FormulaDownloader
{
    /// <summary>
    /// WelcomeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WelcomeWindow : Window
    {
        private SynchronizationContext _syncContext;
        private Thread _startupThread;

        public WelcomeWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This is captured on Loaded so the timer thread can return to the UI thread.
            this._syncContext = SynchronizationContext.Current;
            // The main window opens by itself after 2 seconds, or at once on a click.
            this._startupThread = new Thread(new ThreadStart(() => {
                Thread.Sleep(2000);
                this._syncContext.Post(new SendOrPostCallback((a) => { GotoMainWindow(); }), null);
            }));
            this._startupThread.Start();
        }

        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Aborting the timer thread stops it from posting; a callback it already posted is
            // ignored by GotoMainWindow.
            this._startupThread?.Abort();
            GotoMainWindow();
        }

        private bool _mainWindowShown;

        private void GotoMainWindow()
        {
            // Both the click and the timer lead here, on the UI thread; the main window opens once.
            if (_mainWindowShown)
                return;
            _mainWindowShown = true;
            MainWindow mainWin = new MainWindow();
            mainWin.Show();
            this.Close();
        }
    }
}
