/*
 * Main window that starts hidden and turns close requests into hiding.
 */
using System.ComponentModel;
using NLog;

namespace AutoHotKeyMelnoDex.Views
{
    public partial class MainWindowView
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly bool _isExit;

        public MainWindowView()
        {
            logger.Info("MainWindow is called");

            InitializeComponent();
            Hide();
            Closing += MainWindow_Closing;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            logger.Info("MainWindow_Closing called");

            // _isExit starts false and is only read here, so every close is cancelled and the
            // window is hidden, not destroyed.
            if (_isExit == false)
            {
                e.Cancel = true;
                Hide();
                logger.Info("MainWindow_Closing Hide");
            }
        }
    }
}
