/*
 * Shows a small dialog near the lower right of the work area that, as soon as it is built, sends a
 * hangup request to the URL read from the registry and then shows itself. The request runs in the
 * background, and its outcome reaches HangupCallBack, which only logs it.
 */
using System.Threading.Tasks;
using System.Windows;
using AutoHotKeyLibrary;
using AutoHotKeyMelnoDex.Properties;
using AutoHotKeyMelnoDex.ViewModels;
using H.NotifyIcon;
using NLog;

namespace AutoHotKeyMelnoDex.Views
{
    public partial class HangupDialogWindowView : ICloseable
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public HangupDialogWindowView()
        {
            InitializeComponent();

            // Will attempt to start on next visible screen area's bottom right
            Left = SystemParameters.WorkArea.Width - Width;
            // Places the window against the corner: a 1080-high work area and a 200-high window
            // give Top 880.
            Top = SystemParameters.WorkArea.Height - Height;
            
            TaskCallCompletedCallBack callBack = HangupCallBack;
            var uri = RegistrySettings.GetMandatoryRegistryHangupUrl();
            // The constructor goes on to show the window without waiting for this request; the
            // result comes back through callBack.
            Task task = Helpers.SendUserRequestAsync(uri, Properties.Resources.Hangup, callBack);

            TimerWindowViewModel viewModel = new TimerWindowViewModel(this, 2000);
            
            Show();
        }

        /// <summary>
        /// Logs only the success flag; message is not written.
        /// </summary>
        private void HangupCallBack(bool isHangupSuccessful, string message)
        {
            logger.Debug($"Hangup result is: {isHangupSuccessful}");
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e) => Close();

        void ICloseable.Close()
        {
            this.Close();
        }
    }
}
