/*
 * Pop-up for an incoming call that shows the caller's name and number near the bottom right of the
 * work area and lets the user answer or hang up through CallManagerUserActions. Construction fails
 * with an ArgumentException, before any UI is built, when the number is null or empty.
 */
using System;
using System.Windows;
using AutoHotKeyMelnoDex.ViewModels;
using NLog;

namespace AutoHotKeyMelnoDex.Views
{
    public partial class IncomingCallWindowView : ICloseable
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public IncomingCallWindowView(String callingUsername, String phoneNumber)
        {
            // Checked before InitializeComponent, so a bad number throws before the window's
            // controls exist; a null or empty username is still accepted.
            if (String.IsNullOrEmpty(phoneNumber))
            {
                const string message = "Incoming phone number can not be empty";
                throw new ArgumentException(message);
            }

            InitializeComponent();

            // Will attempt to start on next visible screen area's bottom right
            Left = SystemParameters.WorkArea.Width - Width;
            Top = SystemParameters.WorkArea.Height - Height;

            labelUsername.Content = callingUsername;
            labelPhoneNumber.Content = phoneNumber;

            logger.Debug("Incoming call window started");
        }

        /// <summary>
        /// Event handlers must return void, so async void is used; an exception from the awaited
        /// call surfaces on the dispatcher instead of being returned to a caller.
        /// </summary>
        private async void buttonIncomingAnswer_Click(object sender, RoutedEventArgs e) => await CallManagerUserActions.SendUserAnswerAsync();

        private async void buttonIncomingHangup_Click(object sender, RoutedEventArgs e) => await CallManagerUserActions.SendUserHangupAsync();

        private void buttonClose_Click(object sender, RoutedEventArgs e) => Close();

        void ICloseable.Close()
        {
            this.Close();
        }
    }
}
