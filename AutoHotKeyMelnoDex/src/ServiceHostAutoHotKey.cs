/*
 * Opens and closes the named-pipe host that serves IPCAutoHotKeyManager at
 * Utilities.MainEndpointAddressURI. The program opens it at startup and closes it on exit.
 */
namespace AutoHotKeyMelnoDex
{
	using System.ServiceModel;
	using AutoHotKeyLibrary;
	using NLog;

	/// <summary>
	/// Hosts the pipe service that AutoHotKey scripts command, at Utilities.MainEndpointAddressURI.
	/// </summary>
	public class ServiceHostAutoHotKey
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		private ServiceHost _serviceHost;

		public void Open()
		{
			_serviceHost = new ServiceHost(typeof(IPCAutoHotKeyManager));
			_serviceHost.AddServiceEndpoint(typeof(IAutoHotKeyContract), new NetNamedPipeBinding(), Utilities.MainEndpointAddressURI);
			_serviceHost.Open();
			logger.Info("Service host is open: " + Utilities.MainEndpointAddressURI);
		}

		public void Close()
		{
			// The null check lets Close run even when Open was never reached or threw before the
			// host was assigned.
			_serviceHost?.Close();
			logger.Info("Service host is closed");
		}
	}
}
