/*
 * Checks the connected cameras on a timer and shows a desktop alert when a camera's calibration is
 * due. Initialize starts a timer whose first check runs after 10 seconds; each check then moves
 * the timer to a 7-day interval. A check builds a message on the UI thread, adds the first due
 * camera and a "show more" line if another is due, and shows the message unless an identical alert
 * is already visible. Uninitialize and Dispose stop the timer, and Dispose also closes every alert
 * held by the shared alert manager.
 */
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Services
{
    /// <summary>
    /// Manages calibration reminder alerts for camera devices
    /// </summary>
    [SuppressMessage("Maintainability", "CA1508:Avoid dead conditional code", Justification = "<Pending>")]
    public class CalibrationReminderService : ICalibrationReminderService, IDisposable
    {
        /// <summary>
        /// Created by Initialize and released by Uninitialize; null when the service is stopped.
        /// </summary>
        private System.Timers.Timer _calibrationDateAlertTimer;
        /// <summary>
        /// Last alert shown; used to skip showing the same text again and by CloseReminderAlerts.
        /// </summary>
        private RadDesktopAlert _alert;
        /// <summary>
        /// Written by BuildCalibrationReminderMessage and read right after it, in the same
        /// dispatcher call, to decide whether the alert gets a command.
        /// </summary>
        private bool _isShowMore;
        /// <summary>
        /// Number of months added to a camera's calibration date to get its due date.
        /// </summary>
        private int _calReminderPeriod;
        private readonly RadDesktopAlertManager _alertManager;
        private readonly DeviceService _deviceService;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationReminderService"/> class.
        /// </summary>
        /// <param name="alertManager">The desktop alert manager for showing notifications.</param>
        /// <param name="deviceService">The device service for accessing camera information.</param>
        public CalibrationReminderService(RadDesktopAlertManager alertManager, DeviceService deviceService)
        {
            _alertManager = alertManager ?? throw new ArgumentNullException(nameof(alertManager));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
        }

        /// <summary>
        /// Starts the calibration reminder alerts
        /// </summary>
        public void Initialize(int calibrationReminderPeriod)
        {
            _calibrationDateAlertTimer = new System.Timers.Timer
            {
                Interval = 10000
            };
            _calibrationDateAlertTimer.Elapsed += new System.Timers.ElapsedEventHandler(CalibrationDateAlertTimer_Elapsed);
            _calibrationDateAlertTimer.Enabled = true;

            // Stored after the timer starts; the first Elapsed comes about 10 seconds later, so
            // the value is already set when it is read.
            _calReminderPeriod = calibrationReminderPeriod;
        }

        /// <summary>
        /// Stops the calibration reminder alerts
        /// </summary>
        public void Uninitialize()
        {
            if (_calibrationDateAlertTimer != null)
            {
                _calibrationDateAlertTimer.Enabled = false;
                // A new delegate for the same method on the same instance compares equal, so this
                // removes the handler added in Initialize.
                _calibrationDateAlertTimer.Elapsed -= new System.Timers.ElapsedEventHandler(CalibrationDateAlertTimer_Elapsed);
                _calibrationDateAlertTimer.Dispose();
                _calibrationDateAlertTimer = null;
            }
        }

        /// <summary>
        /// Closes any currently displayed reminder alerts
        /// </summary>
        public void CloseReminderAlerts()
        {
            if (_alert != null)
            {
                _alertManager?.CloseAlert(_alert, true);
            }
        }

        /// <summary>
        /// Disposes the service and closes all alerts
        /// </summary>
        public void Dispose()
        {
            Uninitialize();
            _alertManager?.CloseAllAlerts(true);
        }

        private void CalibrationDateAlertTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ShowDesktopCalibrationdateAlert();
        }

        private void ShowDesktopCalibrationdateAlert()
        {
            // Elapsed runs on a thread-pool thread, so the dispatcher is checked first; during
            // shutdown the timer is stopped instead of queuing UI work.
            if (Application.Current == null ||
                Application.Current.Dispatcher == null ||
                Application.Current.Dispatcher.HasShutdownStarted ||
                Application.Current.Dispatcher.HasShutdownFinished)
            {
                if (_calibrationDateAlertTimer != null)
                {
                    _calibrationDateAlertTimer.Enabled = false;
                }
                return;
            }

            try
            {
                // Invoke blocks until the UI thread has run the lambda. It can throw
                // TaskCanceledException if the dispatcher shuts down while waiting.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var isNewAlert = true;
                    var alertContent = BuildCalibrationReminderMessage();

                    // With equal text and the previous alert still visible, nothing new is shown.
                    // A changed text or a closed alert leads to a new alert.
                    if ((_alert?.IsVisible == true) && 
                        _alert.Content as string == alertContent)
                    {
                        isNewAlert = false;
                    }

                    // A null message means no connected camera is due, so no alert is shown.
                    if (isNewAlert && (alertContent != null))
                    {
                        _alert = new RadDesktopAlert()
                        {
                            Background = new SolidColorBrush(Colors.Gray),
                            Header = StringResources.Reminder,
                            Content = alertContent,
                            ShowDuration = int.MaxValue
                        };

                        // Set only when two or more cameras are due; the command opens
                        // ReminderWindow with the full list.
                        if (_isShowMore)
                        {
                            _alert.Command = new DelegateCommand(ShowReminderWindow);
                        }
                        _alert.CanAutoClose = true;
                        _alertManager.CloseAlert(_alert, true);
                        _alertManager.ShowAlert(_alert, true);
                    }
                });

                // 7 × 86,400 × 1,000 = 604,800,000 ms. Setting Interval restarts the countdown, so
                // the next check comes 7 days after this one.
                _calibrationDateAlertTimer.Interval = 7 * 86400 * 1000; // 7 day
                _calibrationDateAlertTimer.Enabled = true;
            }
            catch (TaskCanceledException)
            {
                if (_calibrationDateAlertTimer != null)
                {
                    _calibrationDateAlertTimer.Enabled = false;
                }
            }
        }

        private string BuildCalibrationReminderMessage()
        {
            var device = _deviceService.GetDevicesInformation().ToList();
            var calibrationReminderInfo = new StringBuilder();
            // Reset on every build, so a previous "show more" result does not carry into this
            // check.
            _isShowMore = false;

            // Show camera information which are connected and has a calibration date set
            if (device == null)
            {
                return null; // No alert
            }
            else
            {
                var alertCounter = 0;
                foreach (var message in device)
                {
                    if (_deviceService.GetDevice(message.Name) is CameraBase camera)
                    {
                        if (camera.IsConnected)
                        {
                            // With a period of 12, a camera is due from one year after its
                            // calibration date. AddMonths clamps to the month's last day, so the
                            // 31st plus one month can become the 30th.
                            var calibrationDateUpdated = camera.GetCameraCalibrationDate().AddMonths(_calReminderPeriod);
                            if (DateTime.Today >= calibrationDateUpdated)
                            {
                                // Only the first due camera gets its own line in the message.
                                if (alertCounter < 1)
                                {
                                    var calibrationReminderMessage = $"{camera.Name} ({message.IpAddress}) {StringResources.CalibrationDateDue} " +
                                                                     $"{calibrationDateUpdated.ToShortDateString()}.";
                                    calibrationReminderInfo.AppendLine(calibrationReminderMessage);
                                    alertCounter++;
                                }
                                else
                                {
                                    // Reached at the second due camera. The method returns here
                                    // with the "show more" line and without the contact line.
                                    _isShowMore = true;
                                    calibrationReminderInfo.AppendLine(StringResources.ShowMore);
                                    return calibrationReminderInfo.ToString();
                                }
                            }
                        }
                    }
                }

                // Reached with exactly one due camera; that line is followed by the contact text.
                if (calibrationReminderInfo.Length > 0)
                {
                    calibrationReminderInfo.AppendLine(StringResources.ContactCYRIVIKLandServiceCentre);
                    return calibrationReminderInfo.ToString();
                }
                else
                {
                    return null; // No alert
                }
            }
        }

        /// <summary>
        /// Runs as the alert's command on the UI thread. It opens a modal window owned by the main
        /// window.
        /// </summary>
        private void ShowReminderWindow(object obj)
        {
            var reminder = new ReminderWindow()
            {
                Owner = Application.Current.MainWindow
            };
            reminder.ShowDialog();
        }
    }
}
