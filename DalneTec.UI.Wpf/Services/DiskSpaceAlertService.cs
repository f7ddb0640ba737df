using DalneTec.Processors.Recording;
using DalneTec.UI.Wpf.Resources;
using System;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Services
{
    /// <summary>
    /// Manages disk space and video recording alert notifications.
    /// Handles desktop alerts for disk space warnings and drive location issues.
    /// </summary>
    public class DiskSpaceAlertService : IDiskSpaceAlertService, IDisposable
    {
        private readonly RadDesktopAlertManager _alertManager;
        private readonly VideoRecordingService _videoRecordingService;
        private RadDesktopAlert _alert;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskSpaceAlertService"/> class.
        /// </summary>
        /// <param name="alertManager">The desktop alert manager for showing notifications.</param>
        /// <param name="videoRecordingService">The video recording service that triggers alerts.</param>
        public DiskSpaceAlertService(RadDesktopAlertManager alertManager, VideoRecordingService videoRecordingService)
        {
            _alertManager = alertManager ?? throw new ArgumentNullException(nameof(alertManager));
            _videoRecordingService = videoRecordingService ?? throw new ArgumentNullException(nameof(videoRecordingService));
        }

        /// <summary>
        /// Initializes alert event handlers for disk space and drive issues.
        /// </summary>
        public void Initialize()
        {
            _videoRecordingService.ShowDiskSpaceAlert += ShowDesktopAlertForDiskSpace;
            _videoRecordingService.ShowDriveNotFoundAlert += ShowDesktopAlertForDriveNotFound;
        }

        /// <summary>
        /// Closes any currently displayed reminder alerts.
        /// </summary>
        public void CloseReminderAlerts()
        {
            if (_alert != null)
            {
                _alertManager?.CloseAlert(_alert, true);
            }
        }

        /// <summary>
        /// Cleans up event handlers and closes all alerts.
        /// </summary>
        public void Dispose()
        {
            // The handlers are detached so the recording service does not keep this instance alive
            // after disposal.
            _videoRecordingService.ShowDiskSpaceAlert -= ShowDesktopAlertForDiskSpace;
            _videoRecordingService.ShowDriveNotFoundAlert -= ShowDesktopAlertForDriveNotFound;
            // This closes all alerts on the shared manager, including alerts raised by other
            // services.
            _alertManager?.CloseAllAlerts(true);
        }

        /// <summary>
        /// Shows a desktop alert about disk space usage.
        /// </summary>
        /// <param name="driveName">Name of the drive with space issues.</param>
        /// <param name="percentageOfDriveSpaceUsed">Percentage of drive space currently used.</param>
        private void ShowDesktopAlertForDiskSpace(string driveName, double percentageOfDriveSpaceUsed)
        {
            // Recording events can arrive on a background thread, so alert creation is marshalled
            // to the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Only one disk-space alert is kept on screen: the earlier visible one is closed
                // before its replacement is shown.
                if (_alert?.IsVisible == true)
                {
                    _alertManager.CloseAlert(_alert, true);
                }

                // _alert is shared by both alert kinds, so a drive-not-found alert replaces the
                // reference held for a disk-space alert.
                _alert = new RadDesktopAlert()
                {
                    Background = new SolidColorBrush(Colors.Gray),
                    Header = StringResources.Utilization_DriveSpace,
                    Content = string.Format(StringResources.DiskSpace_NotificationText, percentageOfDriveSpaceUsed, driveName),
                    ShowDuration = int.MaxValue,
                    CanAutoClose = true
                };

                _alertManager.ShowAlert(_alert, true);
            });
        }

        /// <summary>
        /// Shows a desktop alert when recording drive location cannot be found.
        /// </summary>
        /// <param name="driveName">Name of the drive that could not be found.</param>
        private void ShowDesktopAlertForDriveNotFound(string driveName)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Unlike the disk-space alert, any previous alert is not closed here first. Only
                // this newly created instance is passed to CloseAlert.
                _alert = new RadDesktopAlert()
                {
                    Background = new SolidColorBrush(Colors.Gray),
                    Header = StringResources.Utilization_DriveSpace,
                    Content = string.Format(StringResources.Drive_Location_Not_Found, driveName),
                    ShowDuration = int.MaxValue,
                    CanAutoClose = true
                };

                _alertManager.CloseAlert(_alert, true);
                _alertManager.ShowAlert(_alert, true);
            });
        }
    }
}
