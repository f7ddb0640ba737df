using DalneTec.Common;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Services
{
    /// <summary>
    /// Manages license and trial mode alert notifications.
    /// Handles displaying desktop alerts for trial expiration and license issues.
    /// </summary>
    public class LicenseAlertService : ILicenseAlertService, IDisposable
    {
        private readonly RadDesktopAlertManager _alertManager;
        private readonly SettingsBase _settings;
        private readonly Func<INoLicenseWindowFactory> _windowFactoryProvider;
        private System.Timers.Timer _alertTimer;
        private RadDesktopAlert _alert;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAlertService"/> class.
        /// </summary>
        /// <param name="alertManager">The desktop alert manager for showing notifications.</param>
        /// <param name="settings">Application settings containing license information.</param>
        /// <param name="windowFactoryProvider">Factory provider for creating license windows.</param>
        public LicenseAlertService(RadDesktopAlertManager alertManager,
                                   SettingsBase settings,
                                   Func<INoLicenseWindowFactory> windowFactoryProvider)
        {
            _alertManager = alertManager ?? throw new ArgumentNullException(nameof(alertManager));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _windowFactoryProvider = windowFactoryProvider ?? throw new ArgumentNullException(nameof(windowFactoryProvider));
        }

        /// <summary>
        /// Initializes the license alert service and starts monitoring.
        /// </summary>
        public void Initialize()
        {
            // The first check runs 5 seconds after start. After that the interval depends on the
            // licence state.
            StartTimer(5000);
        }

        /// <summary>
        /// Closes any currently displayed trial mode alerts.
        /// </summary>
        public void CloseTrialModeAlerts()
        {
            if (_alert != null)
            {
                _alertManager.CloseAlert(_alert, true);
            }
        }

        /// <summary>
        /// Disposes the license alert service and closes all alerts.
        /// </summary>
        public void Dispose()
        {
            StopTimer();
            _alertManager.CloseAllAlerts(true);
        }

        /// <summary>
        /// Starts the alert timer with the specified interval.
        /// </summary>
        /// <param name="interval">Timer interval in milliseconds.</param>
        private void StartTimer(double interval)
        {
            // Recreating the timer, instead of changing its interval, ensures only one timer and
            // one handler are ever active.
            StopTimer();

            _alertTimer = new System.Timers.Timer(interval);
            _alertTimer.Elapsed += AlertTimer_Elapsed;
            _alertTimer.Enabled = true;
        }

        /// <summary>
        /// Stops and disposes the alert timer.
        /// </summary>
        private void StopTimer()
        {
            if (_alertTimer == null)
            {
                return;
            }

            _alertTimer.Enabled = false;
            _alertTimer.Elapsed -= AlertTimer_Elapsed;
            _alertTimer.Dispose();
            _alertTimer = null;
        }

        /// <summary>
        /// Timer event handler for periodic license validation.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void AlertTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // An InvalidLicenseException from unpacking or trial validation sends the flow to
                // the trial fallback.
                HandleLicenseValidation();
            }
            catch (InvalidLicenseException)
            {
                HandleNoLicense();
            }
        }

        /// <summary>
        /// Validates the current license status.
        /// </summary>
        /// <exception cref="InvalidLicenseException">Thrown when license validation fails.</exception>
        private void HandleLicenseValidation()
        {
            var unpacker = new Unpacker(_settings.ProductCode);
            var info = unpacker.Unpack(_settings.MachineSettings.MachineKey,
                                      _settings.LicenseSettings.LicenseKey);

            // Handle trial mode
            if (info.ExpiryDay > 0)
            {
                HandleTrialLicense(info);
            }
            else
            {
                HandleFullLicense();
            }
        }

        /// <summary>
        /// Handles trial license validation and alert display.
        /// </summary>
        /// <param name="info">License information containing trial details.</param>
        private void HandleTrialLicense(LicenseInfo info)
        {
            var store = new TrialStore(info);
            // Validate throws InvalidLicenseException when the trial is no longer valid, which is
            // then handled as having no licence.
            store.Validate();

            ShowDesktopAlert(_settings.ProductCode.ToFriendlyString(), store.DaysRemaining);
            // Show alert once per day
            StartTimer(86400000);
        }

        /// <summary>
        /// Handles full license validation.
        /// </summary>
        private void HandleFullLicense()
        {
            StopTimer();
        }

        /// <summary>
        /// Handles no license or invalid license situations.
        /// </summary>
        private void HandleNoLicense()
        {
            // Check if trial is still available
            try
            {
                // With no usable licence key, a trial tied to the product code alone is tried
                // next.
                var store = new TrialStore(_settings.ProductCode);
                store.Validate();

                ShowDesktopAlert(_settings.ProductCode.ToFriendlyString(), store.DaysRemaining);
                StartTimer(86400000); // 1 day
            }
            catch (InvalidLicenseException)
            {
                // No trial available - show license dialog and shutdown if needed
                StopTimer();

                // Runs synchronously on the UI thread and blocks this timer thread until the
                // dialog closes. Cancel returns false.
                var shouldContinue = RunOnUIThread(ShowNoLicenseWindow);
                if (!shouldContinue)
                {
                    ShutdownApp();
                    return;
                }

                // License window was OK - if we got here, a valid license was activated
                // Try validating the license again (may be a valid trial after migration)
                if (!_settings.ApplicationSettings.IsBasicMode)
                {
                    TryValidateActivatedLicense();
                }

            }
        }

        /// <summary>
        /// Attempts to validate the newly activated license.
        /// Sets trial timer if valid, or shuts down if invalid.
        /// </summary>
        private void TryValidateActivatedLicense()
        {
            try
            {
                var unpacker = new Unpacker(_settings.ProductCode);
                var info = unpacker.Unpack(_settings.MachineSettings.MachineKey,
                                          _settings.LicenseSettings.LicenseKey);

                // A full licence needs no timer, so none is restarted. Only a trial resumes the
                // daily reminder: 8.64e7 ms = 1 day.
                if (info.ExpiryDay > 0)
                {
                    var store = new TrialStore(info);
                    store.Validate();
                    StartTimer(8.64e7); // 1 day
                    // Trial is valid - continue running
                }
            }
            catch (InvalidLicenseException)
            {
                // License is invalid - shutdown to prevent running with no valid license
                if (!_settings.ApplicationSettings.IsBasicMode)
                {
                    ShutdownApp();
                }
            }
        }

        /// <summary>
        /// Shows a desktop alert for trial mode expiration.
        /// </summary>
        /// <param name="solutionName">Name of the solution in trial mode.</param>
        /// <param name="daysRemaining">Number of trial days remaining.</param>
        private void ShowDesktopAlert(string solutionName, int daysRemaining)
        {
            RunOnUIThread(() =>
            {
                _alert = new RadDesktopAlert
                {
                    Background = new SolidColorBrush(Colors.Gray),
                    Header = StringResources.Licensing_Notification,
                    Content = string.Format(StringResources.Licensing_NotificationText, solutionName, daysRemaining),
                    Command = new Prism.Commands.DelegateCommand(ShowNoLicenseWindowCommand),
                    ShowDuration = int.MaxValue,
                    CanAutoClose = true
                };
                // Closes this same new instance before showing it. A previously shown trial alert
                // is not closed by this call.
                _alertManager.CloseAlert(_alert, true);
                _alertManager.ShowAlert(_alert, true);
            });
        }

        /// <summary>
        /// Command handler for showing the no license window.
        /// </summary>
        private void ShowNoLicenseWindowCommand()
        {
            ShowNoLicenseWindow();
        }

        /// <summary>
        /// Shows the no license window dialog.
        /// </summary>
        /// <returns>True if the user clicked OK, false otherwise.</returns>
        private bool ShowNoLicenseWindow()
        {
            var noLicenceWindow = _windowFactoryProvider().Create();
            noLicenceWindow.Owner = System.Windows.Application.Current.MainWindow;

            // ShowDialog returns bool?. Closing the window without a result counts as false.
            return noLicenceWindow.ShowDialog() == true;
        }

        /// <summary>
        /// Executes a function on the UI thread and returns the result.
        /// </summary>
        /// <typeparam name="T">Return type of the function.</typeparam>
        /// <param name="func">Function to execute.</param>
        /// <returns>Result of the function execution.</returns>
        private static T RunOnUIThread<T>(Func<T> func)
        {
            // This is a blocking Invoke, so the calling thread waits for the UI thread to finish
            // the work.
            return System.Windows.Application.Current.Dispatcher.Invoke(func);
        }

        /// <summary>
        /// Executes an action on the UI thread.
        /// </summary>
        /// <param name="action">Action to execute.</param>
        private static void RunOnUIThread(Action action)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Shuts down the application.
        /// </summary>
        private static void ShutdownApp()
        {
            // The null-conditional operators allow this to be called while the application is
            // already tearing down.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                System.Windows.Application.Current?.Shutdown();
            });
        }
    }
}
