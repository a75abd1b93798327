using System;
using System.Windows;
using AutoHotKeyMelnoDex.ViewModels;
using NLog;

namespace AutoHotKeyMelnoDex.Views
{
    public partial class ServerStatusWindowView : ICloseable
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shows the server's status. The window that reports a restored connection closes by
        /// itself; the one that reports a failure stays until it is closed.
        /// </summary>
        public ServerStatusWindowView(String message, bool isRemoteServerConnected)
        {
            InitializeComponent();

            // Will attempt to start on next visible screen area's bottom right
            Left = SystemParameters.WorkArea.Width - Width;
            Top = SystemParameters.WorkArea.Height - Height;

            textMessage.Text = message;

            if (isRemoteServerConnected)
            {
                TimerWindowViewModel viewModel = new TimerWindowViewModel(this, 2000);
            }

            logger.Debug("Server status window started: " + message);
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e) => Close();

        void ICloseable.Close()
        {
            this.Close();
        }
    }
}
