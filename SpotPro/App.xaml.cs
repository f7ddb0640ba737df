/*
 * Starts the WPF application and holds the state it needs at shutdown. The constructor turns off
 * Telerik UI automation, activates SciChart and sets the Telerik theme. It also builds a Settings
 * object without loading registry settings and takes the UI culture from the saved display
 * language, all before XAML loads. OnStartup refuses a second instance by way of a named mutex,
 * installs handlers that log unhandled exceptions, applies the saved theme and runs the
 * Bootstrapper, keeping its container. OnExit stops and disposes the IO server if the container
 * holds one, disposes the container and saves the settings.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api.IO;
using DalneTec.UI.Wpf;
using DalneTec.UI.Wpf.Themes;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.Views;
using Unity;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls;
using Application = System.Windows.Application;

namespace SpotPro
{
    public partial class App : Application
    {
        /// <summary>
        /// Set only when the bootstrapper runs without error, so it stays null for a duplicate
        /// instance or a failed start; OnExit relies on that null.
        /// </summary>
        IUnityContainer _container;
        /// <summary>
        /// Kept in a static field so the mutex object stays referenced for as long as the process
        /// runs.
        /// </summary>
        static Mutex _mutex;
        /// <summary>
        /// Serves both as the mutex name and as the name shown in the already-running message.
        /// </summary>
        private const string ApplicationName = "Spot Pro";
        /// <summary>
        /// A different instance from the Settings(true) the Bootstrapper registers in the
        /// container; this is the one OnExit saves.
        /// </summary>
        Settings _settings;

        public App()
        {
            try
            {
                AutomationManager.AutomationMode = AutomationMode.Disabled;
                SciChartActivation.Activate();
                StyleManager.ApplicationTheme = new Windows8Theme();
                // Passing false skips LoadRegistrySettings in the Settings constructor.
                _settings = new Settings(false);

                // Has the shift key been pressed?  If so, reset display settings to avoid confusion
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // Runs before the culture is read below, so a reset display language already
                    // applies to this launch.
                    _settings.ResetDisplaySettings();
                }
                // An unknown culture name makes GetCultureInfo throw, and the catch below then
                // shows the exception window and shuts down.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(_settings.DisplaySettings.DisplayLanguage);

                // Without this override, WPF elements default to en-US formatting whatever the
                // thread culture is.
                FrameworkElement.LanguageProperty.OverrideMetadata(
                         typeof(FrameworkElement),
                         new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name)));
                InitializeComponent();
            }
            catch (Exception e)
            {
                ErrorLogService.Fatal(GetType(), "Fatal application exception", e,".ctor");
                ExceptionWindowViewModel vm = new ExceptionWindowViewModel(e);
                ExceptionWindow win = new ExceptionWindow { DataContext = vm };
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                win.ShowDialog();
                Shutdown();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
	        // Checked before base.OnStartup and the bootstrapper, so a second copy starts no
	        // services.
	        if (IsApplicationAlreadyRunning())
            {
                RadWindow.Alert(string.Format(DalneTec.UI.Wpf.Resources.StringResources.Application_AppRunning, ApplicationName));
	            // The return skips bootstrapping, so _container stays null and OnExit has no IO
	            // server to stop.
	            Application.Current.Shutdown();
	            return;
	        }
            base.OnStartup(e);
            SetupUnhandledExceptionHandling();

            ThemeController.ApplyThemeStyle(_settings.DisplaySettings.Theme);

            // Declared outside the try so the catch can dispose a container that was created
            // before the failure.
            Bootstrapper bootstrapper = null;

            try
            {
                bootstrapper = new Bootstrapper();
                // Run registers the services and shows MainWindow; errors that
                // ConfigureServiceLocator or InitializeShell log and rethrow are caught here.
                bootstrapper.Run();
                _container = bootstrapper.Container;

            }
            catch (Exception ex)
            {
                ErrorLogService.Fatal(this.GetType(), "Unable to load application bootstrapper", ex, "OnStartup");
                ExceptionWindowViewModel vm = new ExceptionWindowViewModel(ex);
                ExceptionWindow win = new ExceptionWindow { DataContext = vm };
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                win.ShowDialog();
                if (bootstrapper?.Container != null)
                {
                    bootstrapper.Container.Dispose();
                }
                Shutdown();
            }
        }

        private void SetupUnhandledExceptionHandling()
        {
            // Only logged, because an AppDomain unhandled exception cannot be marked handled.
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                ErrorLogService.Error(this.GetType(), "AppDomain.CurrentDomain.UnhandledException", (Exception)e.ExceptionObject,"SetupUnhandledExceptionHandling");

            DispatcherUnhandledException += (s, e) =>
            {
                ErrorLogService.Error(this.GetType(), "Application.Current.DispatcherUnhandledException", e.Exception,"SetupUnhandledExceptionHandling");
                // Marking it handled keeps the application running after an exception on the UI
                // thread.
                e.Handled = true;
            };

            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                ErrorLogService.Error(this.GetType(), "TaskScheduler.UnobservedTaskException", e.Exception,"SetupUnhandledExceptionHandling");
                // Marks the exception observed so that task-exception escalation does not end the
                // process.
                e.SetObserved();
            };
        }

        private bool IsApplicationAlreadyRunning()
        {
            bool createdNew;
	        // createdNew is false when a mutex with this name already exists in the session,
	        // meaning another copy is running.
	        _mutex = new Mutex(true, ApplicationName, out createdNew);
	        return !createdNew;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            //If the IOServer is active, shut it down
            if (_container?.IsRegistered<IOServer>() == true)
            {
                // Stop is followed by polling IsRunning every 100 ms on this thread, so Dispose is
                // only reached once the server reports that it has stopped.
                var IOServer = _container.Resolve<IOServer>();
                IOServer.Stop();
                while (IOServer.IsRunning)
                {
                    System.Threading.Thread.Sleep(100);
                }

                IOServer.Dispose();
            }

            // Disposed after the IO server has been stopped and disposed above.
            _container?.Dispose();
            _settings?.SaveNewSettingsConfiguration();
            base.OnExit(e);
        }
    }
}
