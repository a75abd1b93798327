namespace AutoHotKeyMelnoDex
{
	using System;
	using System.ServiceModel;
	using System.Windows;
	using AutoHotKeyLibrary;
	using AutoHotKeyMelnoDex.Views;
	using Autofac;
	using NLog;

	/// <summary>
	/// The pipe service. Requests arrive on a service thread and run on the program's dispatcher,
	/// which owns the windows.
	/// </summary>
	[ServiceBehavior(UseSynchronizationContext = false)]
	public class IPCAutoHotKeyManager : IAutoHotKeyContract
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Returns false for a name with no window or action behind it.
		/// </summary>
		public bool StartWindowByName(string windowName)
		{
			logger.Info("StartWindowByName: " + windowName);

			switch (windowName)
			{
				case ChannelNames.ContactListView:
					Application.Current.Dispatcher.Invoke(() =>
					{
						if (Helpers.IsWindowOpen<ContactsWindowView>())
						{
							Helpers.SetContactsWindowFocus();
						}
						else
						{
							new ContactsWindowView().Show();
						}
					});
					return true;

				case ChannelNames.UpdateContactsWindowTitle:
					Application.Current.Dispatcher.Invoke(Helpers.UpdateContactsTitle);
					return true;

				case ChannelNames.HangupDialogView:
					Application.Current.Dispatcher.Invoke(() => new HangupDialogWindowView());
					return true;

				case ChannelNames.AboutView:
					Application.Current.Dispatcher.Invoke(() => new AboutWindow().Show());
					return true;

				case ChannelNames.StopCallManagerProcess:
					App.AutofacContainer.Resolve<CallManager>().StopCallManager();
					return true;

				case ChannelNames.ExitAutoHotKeyMelnoDexApplication:
					return ExitAutoHotKeyMelnoDexApplication();

				default:
					return false;
			}
		}

		public bool StartCallDialog(string phoneNumebr)
		{
			logger.Info("StartCallDialog: " + phoneNumebr);

			return Application.Current.Dispatcher.Invoke(() => Helpers.SendUserCallAsync(phoneNumebr, null)).Result;
		}

		/// <summary>
		/// The shutdown is queued, so this request is answered before the service closes.
		/// </summary>
		public bool ExitAutoHotKeyMelnoDexApplication()
		{
			logger.Info("ExitAutoHotKeyMelnoDexApplication");

			Application.Current.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
			return true;
		}
	}
}
