using System.Windows;
using AutoHotKeyLibrary;
using AutoHotKeyMelnoDex.Views;
using Autofac;
using NLog;

namespace AutoHotKeyMelnoDex
{
    /// <summary>
    /// Starts to the tray: the settings, the container, the pipe service and the call manager.
    /// The program ends only when told to, through the pipe.
    /// </summary>
    public partial class App : Application
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private MainWindowView _mainWindow;

        public static IContainer AutofacContainer { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            logger.Info("Application is starting");

            RegistrySettings.CheckForConfigurationSettings();

            AutofacContainer = IoCBuilder.Container();
            AutofacContainer.Resolve<ServiceHostAutoHotKey>().Open();

            // The window stays hidden, so its tray icon is created here rather than when it loads.
            _mainWindow = new MainWindowView();
            _mainWindow.AutoHotKeyMelnoDex.ForceCreate(false);

            ICallManager callManager = AutofacContainer.Resolve<CallManager>();
            _ = callManager.StartCallManagerAsync();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            logger.Info("Application is exiting");

            AutofacContainer.Resolve<CallManager>().StopCallManager();
            AutofacContainer.Resolve<ServiceHostAutoHotKey>().Close();
            _mainWindow.AutoHotKeyMelnoDex.Dispose();

            base.OnExit(e);
        }
    }
}
