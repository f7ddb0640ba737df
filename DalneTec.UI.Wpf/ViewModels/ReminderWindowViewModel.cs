/*
 * Builds a calibration reminder text once, when the view model is created. The constructor
 * resolves DeviceService from the service locator, so that service must be registered first. It
 * then walks every reported device and keeps each connected camera whose calibration date lies 365
 * or more days from today, in either direction. Each such camera adds one line, and a closing
 * contact line follows them. When no camera qualifies, ReminderText is null. The close command
 * asks the base class to close with a true result.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.DeviceInformation;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using Prism.Events;

namespace DalneTec.UI.Wpf.ViewModels
{
    internal class ReminderWindowViewModel : MessageViewModel
    {
        #region private variables

        /// <summary>
        /// Resolved once in the constructor and used only by GetReminderString.
        /// </summary>
        private DeviceService _deviceService;
        private string _reminderText;

        #endregion

        #region constructor

        public ReminderWindowViewModel()
        {
            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
            
            CloseCommand = new DelegateCommand(OnClose);
            ReminderText = GetReminderString();
        }

        #endregion

        #region public properties

        public ICommand CloseCommand { get; private set; }

        public string ReminderText
        {
            get { return _reminderText; }
            set
            {
                _reminderText = value;
                RaisePropertyChanged(nameof(ReminderText));
            }
        }

        #endregion

        #region private methods

        private void OnClose()
        {
            OnCloseRequest(true);
        }

        private string GetReminderString()
        {
            var devicesInformation = _deviceService.GetDevicesInformation().ToList();
           
            StringBuilder reminderMessage = new StringBuilder();

            if (devicesInformation != null)
            {
                foreach (var devicesInformationItem in devicesInformation)
                {
                    // Each device is looked up by the name in its information entry. Any device
                    // that is not a CameraBase, or that is disconnected, adds no line.
                    var camera = _deviceService.GetDevice(devicesInformationItem.Name) as CameraBase;

                    if (camera != null && camera.IsConnected)
                    {
                        var calibrationDate = camera.GetCameraCalibrationDate();

                        // The absolute difference counts whole days. A calibration 400 days ago
                        // gives 400, so it is listed with a due date of calibration date plus one
                        // year, which is already past. One 100 days ago gives 100 and is skipped.
                        // A date 365 or more days in the future is also listed.
                        if (Math.Abs((calibrationDate - DateTime.Today).Days) >= 365)
                        {
                            var calibrationDateReminder = string.Format("{0} ({1}) {2} {3}.", camera.Name, devicesInformationItem.IpAddress, StringResources.CalibrationDateDue, calibrationDate.AddYears(1).ToShortDateString());
                            reminderMessage.AppendLine(calibrationDateReminder);
                        }
                    }
                }

                // The blank line and the contact line are added only when at least one camera line
                // exists; otherwise control falls through to return null.
                if (reminderMessage.Length > 0)
                {
                    reminderMessage.AppendLine();
                    reminderMessage.AppendLine(StringResources.ContactCYRIVIKLandServiceCentre);
                    return reminderMessage.ToString();
                }
            }
            return null;
        }

        #endregion
    }
}
