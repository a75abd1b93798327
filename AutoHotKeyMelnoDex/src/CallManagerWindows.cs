/*
 * Runs each popup window on its own background STA thread with its own dispatcher loop. When the
 * window closes, that loop shuts down and the thread ends. Incoming and outgoing windows are
 * limited to one each, because creation is skipped while the property is set. Close methods
 * marshal Close onto the window's thread and then clear the reference. Server status windows have
 * no such guard.
 */
namespace AutoHotKeyMelnoDex
{
    using AutoHotKeyMelnoDex.Views;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using NLog;

    /// <summary>
    /// Window managment clas. used by CallManager.cs
    /// </summary>
    internal class CallManagerWindows
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Assigned on the new window thread, and creation does not wait, so right after
		/// CreateServerStatusWindow returns the field may still hold the previous window.
		/// </summary>
		private ServerStatusWindowView serverStatusWindow;

		public IncomingCallWindowView IncomingCallWindow { get; set; }

		public OutgoingCallWindowView OutgoingCallWindow { get; set; }

		public void CreateIncomingCallWindow(string phoneUsername, string phoneNumber)
		{
			// The property is cleared only by CloseIncomingCallWindow, so after the user closes
			// the window by hand, new incoming calls are still skipped.
			if (IncomingCallWindow != null)
			{
				logger.Info("Incoming call in progress...");
				return;
			}

			// Blocks the caller until the property is assigned on the window thread.
			var windowCreated = new ManualResetEventSlim();
			var thread = new Thread(() =>
			{
				IncomingCallWindow = new IncomingCallWindowView(phoneUsername, phoneNumber);
				windowCreated.Set();
				IncomingCallWindow.Show();
				// Closing the window shuts down its dispatcher, which makes Dispatcher.Run return
				// and ends the thread.
				IncomingCallWindow.Closed += (sender1, e1) => IncomingCallWindow.Dispatcher.InvokeShutdown();
				Dispatcher.Run();
			});

			// WPF windows need an STA thread; background threads do not keep the process alive
			// after the main thread exits.
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			// The window is recorded before returning, so a second call event or a close sees it.
			windowCreated.Wait();
		}

		public void CreateOutgoingCallWindow(string phoneUsername, string phoneNumber)
		{
			if (OutgoingCallWindow != null)
			{
				logger.Info("Outgoing call in progress...");
				return;
			}

			var windowCreated = new ManualResetEventSlim();
			var thread = new Thread(() =>
			{
				OutgoingCallWindow = new OutgoingCallWindowView(phoneUsername, phoneNumber);
				windowCreated.Set();

				OutgoingCallWindow.Show();
				OutgoingCallWindow.Closed += (sender1, e1) => OutgoingCallWindow.Dispatcher.InvokeShutdown();
				Dispatcher.Run();
			});

			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			windowCreated.Wait();
		}

		/// <summary>
		/// Each call starts a new thread and window, even if one is already shown.
		/// </summary>
		public void CreateServerStatusWindow(string message, bool isRemoteServerConnected)
		{
			var thread = new Thread(() =>
			{
				serverStatusWindow = new ServerStatusWindowView( message, isRemoteServerConnected);

				serverStatusWindow.Show();
				// The closed window's own dispatcher, as the field may already hold a later window.
				serverStatusWindow.Closed += (sender1, e1) => ((Window)sender1).Dispatcher.InvokeShutdown();
				Dispatcher.Run();
			});

			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		public void CloseServerStatusWindow()
		{
			CloseWindowSafe(serverStatusWindow);
			serverStatusWindow = null;
		}

		public void CloseIncomingCallWindow()
		{
			if (IncomingCallWindow != null)
			{
				logger.Info("Closing incoming call window");
				CloseWindowSafe(IncomingCallWindow);
				IncomingCallWindow = null;
			}
		}

		public void CloseOutgoingCallWindow()
		{
			if (OutgoingCallWindow != null)
			{
				logger.Info("Closing outgoing call window");
				CloseWindowSafe(OutgoingCallWindow);
				OutgoingCallWindow = null;
			}
		}

		/// <summary>
		/// Close must run on the window's own thread: a caller already on that thread closes
		/// directly, and any other caller blocks on a synchronous Invoke until the close finishes.
		/// </summary>
		public void CloseWindowSafe(Window window)
		{
			if (window.Dispatcher.CheckAccess())
			{
				window.Close();
			}
			else
			{
				window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(window.Close));
			}
		}
	}
}
