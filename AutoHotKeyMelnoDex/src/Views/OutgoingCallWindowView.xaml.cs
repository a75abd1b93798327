/*
 * Pop-up for an outgoing call that shows the target's user name and number near the bottom right
 * of the work area. It offers a hang-up button wired to CallManagerUserActions and a plain close
 * button.
 */
using System;
using System.Windows;
using AutoHotKeyMelnoDex.ViewModels;
using NLog;

namespace AutoHotKeyMelnoDex.Views
{
    public partial class OutgoingCallWindowView : ICloseable
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Unlike the incoming window, the number is not checked, so a null or empty value just
        /// leaves its label blank.
        /// </summary>
        public OutgoingCallWindowView(String username, String phoneNumber)
        {
            InitializeComponent();

            // Will attempt to start on next visible screen area's bottom right
            Left = SystemParameters.WorkArea.Width - Width;
            Top = SystemParameters.WorkArea.Height - Height;

            labelUsername.Content = username;
            labelPhoneNumber.Content = phoneNumber;

            logger.Debug("Outgoing call window started");
        }
        
        private async void buttonOutgoingHangup_Click(object sender, RoutedEventArgs e) => await CallManagerUserActions.SendUserHangupAsync();

        private void buttonClose_Click(object sender, RoutedEventArgs e) => Close();

        void ICloseable.Close()
        {
            this.Close();
        }
    }
}
