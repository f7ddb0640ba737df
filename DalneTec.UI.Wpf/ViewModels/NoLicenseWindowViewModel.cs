using DalneTec.Common;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Services;
using Prism.Commands;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Represents the view model for the No License window, providing commands and properties for activating a
    /// license, switching to basic mode, and for closing the application.
    /// </summary>
    /// <remarks>The NoLicenseWindowViewModel coordinates user actions related to license activation and
    /// application exit when no valid license is present. It exposes commands for activation, basic mode, and closing
    /// the window, as well as properties for dialog services and status messages. This view model is intended for use
    /// with MVVM frameworks that support data binding and command binding in WPF applications.</remarks>
    public class NoLicenseWindowViewModel : MessageViewModel
    {
        /// <summary>
        /// Holds the trial state for the current product and provides the number of trial days remaining.
        /// </summary>
        private readonly Common.Settings.TrialStore _trialStore;

        /// <summary>
        /// Manages the timer used to trigger periodic actions on a background thread.
        /// </summary>
        private System.Threading.Timer _exitTimer;

        /// <summary>
        /// The point in time at which the application shuts down if no action is taken.
        /// </summary>
        private readonly DateTime _exitTime;

        /// <summary>
        /// Represents the text displayed about the trial or license status.
        /// </summary>
        private string _trialExpiryText;

        /// <summary>
        /// Initializes a new instance of the NoLicenseWindowViewModel class and sets up the command bindings and the
        /// trial status.
        /// </summary>
        /// <remarks>If a trial is active, the remaining trial days are shown. Otherwise a 5-minute countdown timer is
        /// started that shuts the application down when the allotted time elapses.</remarks>
        public NoLicenseWindowViewModel()
        {
            ActivateNowCommand = new DelegateCommand(OnActivate);
            BasicModeCommand = new DelegateCommand(OnBasicMode);
            CloseCommand = new DelegateCommand(OnClose);

            try
            {
                // ru is already set by the base constructor. Validate throws
                // InvalidLicenseException when no usable trial exists, and that switches to the
                // countdown path with _trialStore left null.
                _trialStore = new Common.Settings.TrialStore(ru.ProductCode);
                _trialStore.Validate();
                TrialExpiryText = string.Format(StringResources.Licensing_TrialMode, _trialStore.DaysRemaining);
                ErrorLogService.Info(GetType(), $"Trial mode active - {_trialStore.DaysRemaining} days remaining", ".ctor");
            }
            catch (Common.Licensing.InvalidLicenseException)
            {
                // Trial mode exhausted / no license: start a 5-minute countdown that
                // will shut the application down automatically if the operator
                // doesn't activate / dismiss in time.
                _exitTimer = new System.Threading.Timer(UpdateTimer, null, 1000, 1000);
                // The timer first fires after one second and then every second. The text starts at
                // 5 minutes 0 seconds to match.
                _exitTime = DateTime.Now + TimeSpan.FromMinutes(5);
                TrialExpiryText = string.Format(StringResources.Licensing_NoLicence, 5, 0);
                ErrorLogService.Warn(GetType(), "No license or trial found - 5-minute countdown started", ".ctor");
            }
        }

        #region Commands

        /// <summary>
        /// Gets the command that opens the license activation dialog.
        /// </summary>
        public ICommand ActivateNowCommand { get; private set; }

        /// <summary>
        /// Gets the command that enables basic mode for the current instance.
        /// </summary>
        public ICommand BasicModeCommand { get; private set; }

        /// <summary>
        /// Gets the command that can be executed to close the currently active item or view.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Gets or sets the dialog service used to display license activation dialogs.
        /// </summary>
        public IDialogService LicenseActivationDialog { get; set; }

        /// <summary>
        /// Gets or sets the dialog service used to display exception windows in the user interface.
        /// </summary>
        public IDialogService ExceptionWindowDialog { get; set; }

        /// <summary>
        /// Gets or sets the service used to manage basic mode operations within the application.
        /// </summary>
        public IBasicModeService BasicModeService { get; set; }

        /// <summary>
        /// Gets or sets the text describing the license status, either the number of trial days remaining or the
        /// time left before the application shuts down.
        /// </summary>
        public string TrialExpiryText
        {
            get
            {
                return _trialExpiryText;
            }
            set
            {
                _trialExpiryText = value;
                RaisePropertyChanged(nameof(TrialExpiryText));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the basic mode option is available for display.
        /// </summary>
        public bool CanShowBasicMode
        {
            // The lifted comparison with null is false, so basic mode is offered only when a trial
            // store exists and has 0 or fewer days left.
            get { return _trialStore?.DaysRemaining <= 0; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Updates the countdown timer and triggers application exit when the timer expires.
        /// </summary>
        /// <param name="state">An optional state object supplied by the timer callback. This parameter is currently unused.</param>
        private void UpdateTimer(object state)
        {
            // Runs on a thread-pool thread, so the shutdown is marshalled to the UI dispatcher.
            if (DateTime.Now > _exitTime)
            {
                // The timer is stopped before dispatching so later ticks do not keep queuing
                // shutdowns.
                StopExitTimer();
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // The 5-minute exit period has expired
                    ErrorLogService.Warn(GetType(), "5-minute countdown expired - shutting down application", nameof(UpdateTimer));

                    Application.Current.Shutdown();
                });
            }
            else
            {
                // For example, 4 minutes 30.6 seconds left shows as 4 and 30, because Seconds
                // truncates.
                TimeSpan ts = _exitTime - DateTime.Now;
                TrialExpiryText = string.Format(StringResources.Licensing_NoLicence, ts.Minutes, ts.Seconds);
            }
        }

        /// <summary>
        /// Stops and disposes the exit timer if it is currently active.
        /// </summary>
        /// <remarks>This method ensures that the exit timer and its related resources are properly
        /// released. It can be safely called multiple times; subsequent calls have no effect if the timer is already
        /// stopped.</remarks>
        private void StopExitTimer()
        {
            if (_exitTimer != null)
            {
                _exitTimer.Dispose();
                _exitTimer = null;
                ErrorLogService.Info(GetType(), "Exit countdown timer stopped", nameof(StopExitTimer));
            }
        }

        /// <summary>
        /// Validates the license key stored in application settings and requests a restart only when a valid license
        /// is present or basic mode is enabled.
        /// </summary>
        /// <remarks>This method unpacks and validates the license key using the machine key and product
        /// code from the application's settings. If the license is valid and either contains features or has a special
        /// number, or basic mode is enabled, a restart is requested. For an invalid license the operation is canceled.
        /// </remarks>
        public void UpdateLicense()
        {
            // With an empty key licInfo stays null, so only basic mode can request the restart.
            Common.Licensing.LicenseInfo licInfo = null;

            string licKey = ru.LicenseSettings.LicenseKey;
            if (!string.IsNullOrWhiteSpace(licKey))
            {
                try
                {
                    licInfo = new Common.Unpacker(ru.ProductCode).Unpack(ru.MachineSettings.MachineKey, licKey);
                }
                catch (Common.Licensing.InvalidLicenseException)
                {
                    ErrorLogService.Warn(GetType(), "Invalid license key provided", nameof(UpdateLicense));
                    return; // Don't restart on invalid license
                }
            }

            // Restart requested when a valid license was found or basic mode is enabled
            if ((licInfo != null && (licInfo.Features > 0 || licInfo.SpecialNumber > 0)) || ru.ApplicationSettings.IsBasicMode)
            {
                OnMessageBoxRequest(StringResources.DisplaySettings_RestartApplication);
            }
        }
        #endregion

        #region Command Logic

        /// <summary>
        /// Executes when the user requests to activate a license.
        /// </summary>
        private void OnActivate()
        {
            LicenseActivationViewModel licenseActivation = null;
            try
            {
                // The countdown keeps running while the activation dialog is open and after a
                // cancel. It stops only once the user confirms. The using block disposes the
                // activation view model on every path.
                using (licenseActivation = new LicenseActivationViewModel())
                {
                    licenseActivation.ExceptionWindowDialog = this.ExceptionWindowDialog;
                    if (LicenseActivationDialog.ShowNewDialog(licenseActivation) == true)
                    {
                        StopExitTimer();
                        var service = new LicenseActivationService(ru);
                        if (service.ProcessLicenseActivation(licenseActivation.LicenseSettings, m => OnMessageBoxRequest(m)))
                        {
                            UpdateLicense(); // Update the global license.
                            OnCloseRequest(true);
                        }
                    }
                    else
                    {
                        ErrorLogService.Info(GetType(), "License activation cancelled by user", nameof(OnActivate));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to activate license", ex, nameof(OnActivate));
                ExceptionWindowViewModel exViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exViewModel);
            }
        }

        /// <summary>
        /// Executes when the user requests to enable basic mode.
        /// </summary>
        private void OnBasicMode()
        {
            try
            {
                // The countdown stops before the service check, so when the service is missing the
                // window stays open without a shutdown pending.
                StopExitTimer();

                // Use the injected BasicModeService to enable basic mode
                if (BasicModeService != null)
                {
                    BasicModeService.EnableBasicMode();
                }
                else
                {
                    ErrorLogService.Warn(GetType(), "BasicModeService is not available", nameof(OnBasicMode));
                    return;
                }

                ErrorLogService.Info(GetType(), "Basic Mode enabled successfully", nameof(OnBasicMode));

                // Signal the window to close
                OnCloseRequest(true);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to switch to Basic Mode", ex, nameof(OnBasicMode));
                ExceptionWindowViewModel exViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exViewModel);
            }
        }

        /// <summary>
        /// Executes when the user closes the licence dialog without activating or choosing basic mode.
        /// </summary>
        private void OnClose()
        {
            ErrorLogService.Info(GetType(), "User closed No License dialog - application will exit", nameof(OnClose));
            OnCloseRequest(false);
        }
        #endregion

        /// <summary>
        /// Releases all resources used by the current instance of the class.
        /// </summary>
        /// <remarks>Call this method when you are finished using the object to free up unmanaged
        /// resources and perform other cleanup operations. After calling Dispose, the object should not be
        /// used.</remarks>
        public override void Dispose()
        {
            // StopExitTimer already clears the field when a timer exists, so the next line only
            // matters when none was created.
            StopExitTimer();
            _exitTimer = null;
            base.Dispose();
        }
    }
}
