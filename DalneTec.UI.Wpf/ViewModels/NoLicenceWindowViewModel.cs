/*
 * Drives a window shown when no valid licence is present. The constructor validates the trial
 * store; a valid trial shows the days left, while an invalid one starts a one-second timer with a
 * five-minute deadline, after which the application shuts down. OnActivate runs the activation
 * dialog, stores the returned licence settings, checks them with UpdateLicense, and may swap
 * resources or ask for a restart before closing. OnClose stops the countdown.
 */
using DalneTec.Common;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using System;
using System.Threading;
using System.Windows.Threading;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class NoLicenceWindowViewModel : MessageViewModel
    {
        private TrialStore _trialStore;
        /// <summary>
        /// Created only when the trial is invalid and null otherwise, which OnClose checks.
        /// </summary>
        private Timer _exitTimer;
        private DateTime _exitTime;

        private string _trialExpiryText;

        public NoLicenceWindowViewModel()
        {
            ActivateNowCommand = new DelegateCommand(OnActivate);
            CloseCommand = new DelegateCommand(OnClose);

            try
            {
                _trialStore = new TrialStore(_settings.ProductCode);
                _trialStore.Validate();
                TrialExpiryText = string.Format(StringResources.Licensing_TrialMode, _trialStore.DaysRemaining);
            }
            catch (InvalidLicenseException)
            {
                // The first tick comes after one second and then every second after; the text
                // starts at 5 minutes, 0 seconds.
                _exitTimer = new Timer(UpdateTimer, null, 1000, 1000);
                _exitTime = DateTime.Now + TimeSpan.FromMinutes(5);
                TrialExpiryText = string.Format(StringResources.Licensing_NoLicence, 5, 0);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Past the deadline it disposes the timer and calls Shutdown
        /// through the UI dispatcher; otherwise it shows the minutes and seconds left, so 3 min
        /// 25.4 s left gives 3 and 25.
        /// </summary>
        private void UpdateTimer(object state)
        {
            if (DateTime.Now > _exitTime)
            {
                _exitTimer.Dispose();
                _exitTimer = null;

                System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
            }
            else
            {
                var span = _exitTime - DateTime.Now;
                TrialExpiryText = string.Format(StringResources.Licensing_NoLicence, span.Minutes, span.Seconds);
            }
        }

        public System.Windows.Input.ICommand ActivateNowCommand { get; private set; }

        public System.Windows.Input.ICommand CloseCommand { get; private set; }

        public IDialogService LicenseActivationDialog { get; set; }

        public IDialogService ExceptionWindowDialog { get; set; }

        public string TrialExpiryText
        {
            get { return _trialExpiryText; }
            set { _trialExpiryText = value; RaisePropertyChanged(nameof(TrialExpiryText)); }
        }

        /// <summary>
        /// An empty key leaves license null, and nothing happens. A key that fails to unpack with
        /// the machine key returns silently. A restart prompt is raised only when the unpacked
        /// licence has features or a special number above 0.
        /// </summary>
        public void UpdateLicense()
        {
            LicenseInfo license = null;

            var licenseKey = _settings.LicenseSettings.LicenseKey;
            if (!string.IsNullOrWhiteSpace(licenseKey))
            {
                try
                {
                    license = new Unpacker(_settings.ProductCode).Unpack(_settings.MachineSettings.MachineKey, licenseKey);
                }
                catch (InvalidLicenseException)
                {
                    return;
                }
            }

            if (license != null)
            {
                if (license.Features > 0 || license.SpecialNumber > 0)
                {
                    OnMessageBoxRequest(StringResources.DisplaySettings_RestartApplication);
                }
            }
        }

        /// <summary>
        /// Swaps the default resource dictionary for another one and replaces the data management
        /// and display settings with new default instances.
        /// </summary>
        private void UpdateResourcesAndSettings()
        {
            System.Windows.Application.Current.Resources.MergedDictionaries.Remove(
                new System.Windows.ResourceDictionary() { Source = new Uri("/ImagePro;component/DefaultResource.xaml", UriKind.RelativeOrAbsolute) });

            System.Windows.Application.Current.Resources.MergedDictionaries.Add(
                new System.Windows.ResourceDictionary() { Source = new Uri("/ImagePro;component/GarsatecResource.xaml", UriKind.RelativeOrAbsolute) });

            _settings.DataManagementSettings = new DataManagementSettings();
            _settings.DisplaySettings = new DisplaySettings();
        }

        private void OnActivate()
        {
            try
            {
                LicenseActivationViewModel viewModel = new LicenseActivationViewModel();
                viewModel.ExceptionWindowDialog = ExceptionWindowDialog;

                if (LicenseActivationDialog.ShowNewDialog(viewModel) == true)
                {
                    // Client information is read before the new licence settings are applied, so
                    // it can be compared with the value afterwards.
                    var clientInfo = _settings.ClientInformation;

                    _settings.LicenseSettings = viewModel.LicenseSettings;
                    UpdateLicense();

                    // Only a change from Pumps to Standard swaps resources, but any change at all
                    // asks for a restart.
                    if (clientInfo == ClientInformation.Pumps && _settings.ClientInformation == ClientInformation.Standard)
                    {
                        UpdateResourcesAndSettings();
                    }

                    if (clientInfo != _settings.ClientInformation)
                    {
                        OnMessageBoxRequest(StringResources.DisplaySettings_RestartApplication);
                    }

                    OnClose();
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to activate license", ex, "OnActivate");
                ExceptionWindowViewModel exceptionView = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionView);
            }
        }

        private void OnClose()
        {
            // Stopping the timer here keeps the countdown from shutting the application down after
            // the window has closed.
            if (_exitTimer != null)
            {
                _exitTimer.Dispose();
                _exitTimer = null;
            }

            OnCloseRequest(true);
        }
    }
}
