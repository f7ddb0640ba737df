using DalneTec.Common;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Resources;
using System;
using System.Windows;

namespace DalneTec.UI.Wpf.Services
{
    /// <summary>
    /// Handles license activation logic including license validation, branding changes, and application restart requirements.
    /// Manages client branding transitions and license state updates.
    /// </summary>
    public class LicenseActivationService
    {
        private readonly SettingsBase _settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseActivationService"/> class.
        /// </summary>
        /// <param name="settings">Settings containing license and application configuration.</param>
        public LicenseActivationService(SettingsBase settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        /// Processes a new license activation including validation, branding updates, and restart requirements.
        /// </summary>
        /// <param name="newLicenseSettings">New license settings to apply.</param>
        /// <param name="onRestartRequired">Callback invoked when application restart is required due to branding changes.</param>
        /// <returns>True if license was successfully processed, false otherwise.</returns>
        public bool ProcessLicenseActivation(LicenseSettings newLicenseSettings, Action<string> onRestartRequired = null)
        {
            if (newLicenseSettings == null)
            {
                return false;
            }

            // Check if license actually changed
            if (_settings.LicenseSettings.PurchaseCode.Code == newLicenseSettings.PurchaseCode.Code &&
                _settings.LicenseSettings.LicenseKey == newLicenseSettings.LicenseKey)
            {
                return false; // No change needed
            }

            // The client information is captured before the licence is assigned, because assigning
            // new licence settings can change ClientInformation.
            var oldClientInformation = _settings.ClientInformation;

            // Update license settings
            _settings.LicenseSettings = newLicenseSettings;
            ErrorLogService.Info(GetType(), "License settings updated successfully", "ProcessLicenseActivation");

            // Handle branding change from Land to Garsatec
            if (oldClientInformation == ClientInformation.Land && 
                _settings.ClientInformation == ClientInformation.Garsatec)
            {
                UpdateResourcesAndSettings();
                ErrorLogService.Info(GetType(), "Client branding updated from Land to Garsatec", "ProcessLicenseActivation");
            }

            // Check if restart is required due to client information change
            if (oldClientInformation != _settings.ClientInformation)
            {
                // Prompt user to restart the application for changes to take effect (outside MVVM)
                onRestartRequired?.Invoke(StringResources.DisplaySettings_RestartApplication);
                
                ErrorLogService.Warn(
                    GetType(),
                    $"Client changed from {oldClientInformation} to {_settings.ClientInformation} - restart required",
                    "ProcessLicenseActivation");
            }

            return true;
        }

        /// <summary>
        /// Updates application resources and settings for client branding changes.
        /// Switches theme resources and resets UI settings to match new client information.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA2249:Consider using string.Contains instead of string.IndexOf", Justification = "<Pending>")]
        private void UpdateResourcesAndSettings()
        {
            // Change theme resources based on client information
            Application.Current.Resources.MergedDictionaries.Remove(new ResourceDictionary() { Source = new Uri("/ImagePro;component/DefaultResource.xaml", UriKind.RelativeOrAbsolute) });
            // The Remove call uses a new dictionary instance, so it only takes out an entry that
            // compares equal to it. The Garsatec dictionary is then added on top, and later keys
            // override earlier ones.
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("/ImagePro;component/GarsatecResource.xaml", UriKind.RelativeOrAbsolute) });
            // Data-management and display settings are reset to defaults so values from the
            // previous branding do not carry over.
            _settings.DataManagementSettings = new DataManagementSettings();
            _settings.DisplaySettings = new DalneTec.Common.Settings.DisplaySettings();
        }
    }
}
