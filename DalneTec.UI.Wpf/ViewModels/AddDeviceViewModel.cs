/*
 * Backs the dialog that adds a device, or prefills it from an existing one. It collects a name, a
 * supported device type, and either network settings (IP address and port) or serial settings (COM
 * port, address, card channel, baud rate, data bits, parity, stop bits). The constructor stores
 * the available and connected device lists and fills the serial pick lists with defaults. When a
 * device is given, it also copies that device's address, type and port and suggests a free name.
 * Choosing a type switches IsSerial and may suggest a port, and saving closes the dialog with true
 * only after ValidateAddDevice finds every rule satisfied.
 */
using DalneTec.Common;
using DalneTec.Common.DeviceInformation;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// View model to add new device.
    /// </summary>
    public class AddDeviceViewModel : MessageViewModel
    {
        #region Fields

        private string _name;
        private Devices.Api.Level1.SupportedDevice _type;
        private bool _isSerial;
        private string _selectedComChannel;
        private int _selectedLmgAddress;
        private DalneTec.Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel _selectedCardChannel;
        private Devices.Api.Level1.SerialCommsSettings.SerialBaudRate _selectedBaudRate;
        private Devices.Api.Level1.SerialCommsSettings.SerialDataBit _selectedDataBit;
        private Parity _selectedParity;
        private StopBits _selectedStopBits;
        private string _ipAddress;
        private string _port;
        private bool _isValidDeviceInformation;
        private string _errorStatus;
        private bool _isAddSpotExtrusionDevice;

        #endregion Fields

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="availableDevices"></param>
        /// <param name="connectedDevices"></param>
        /// <param name="maxDevices"></param>
        public AddDeviceViewModel(IEnumerable<Devices.Api.Level1.SupportedDevice> availableDevices, List<DeviceInformation> connectedDevices, int maxDevices, DeviceInformation selectedDevice = null, bool isAddSpotExtrusionDevice = false)
        {
            // The device lists are assigned before LoadSelectedDevice runs, because it looks up
            // the type in AvailableDevices and checks suggested names against ConnectedDevices.
            AvailableDevices = availableDevices;
            ConnectedDevices = connectedDevices;
            IsAddSpotExtrusionDevice = isAddSpotExtrusionDevice;
            MaxDevices = maxDevices;
            // LoadSelectedDevice does not touch the serial selections, so they start at the
            // defaults set here even when an existing device is loaded.
            InitialiseComboBoxes();
            SaveAndExitCommand = new DelegateCommand(SaveAndExit);
            CancelAndExitCommand = new DelegateCommand(CancelAndExit);

            if (selectedDevice is not null)
            {
                LoadSelectedDevice(selectedDevice);
            }
        }
        #endregion Constructors

        #region Properties

        public string Name
        {
            get => _name;
            set
            {
                // Input longer than 20 characters is cut to its first 20, e.g. a 25-character
                // entry keeps characters 1 to 20, and the view is notified with the shortened
                // value.
                string nameWithEightChars = value;
                if (nameWithEightChars.Length > 20)
                {
                    nameWithEightChars = nameWithEightChars.Substring(0, 20);
                }
                _name = nameWithEightChars;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public Devices.Api.Level1.SupportedDevice Type
        {
            get => _type;
            set
            {
                _type = value;
                // A type counts as serial only when its DeviceIdentity is exactly "LMG", and a
                // null type gives false. IsSerial must be updated before SuggestPortNumber runs,
                // because that method skips serial devices.
                IsSerial = _type?.DeviceIdentity == "LMG";
                SuggestPortNumber();
                RaisePropertyChanged(nameof(Type));
            }
        }

        /// <summary>
        /// Specifies whether the device will use a serial connection.
        /// </summary>
        public bool IsSerial
        {
            get => _isSerial;
            set
            {
                _isSerial = value;
                RaisePropertyChanged(nameof(IsSerial));
            }
        }

        public IEnumerable<string> ComChannels { get; private set; }

        public string SelectedComChannel
        {
            get => _selectedComChannel;
            set
            {
                _selectedComChannel = value;
                RaisePropertyChanged(nameof(SelectedComChannel));
            }
        }

        public int SelectedComChannelNumber
        {
            // Drops the first three characters of the channel name and parses the rest, e.g.
            // "COM3" gives 3. It needs SelectedComChannel to be set, which only happens when at
            // least one port was found.
            get => int.Parse(SelectedComChannel.Substring(3));
        }

        public IEnumerable<int> LmgAddresses
        {
            // Offers the addresses 0 through 14, which is 15 values.
            get => Enumerable.Range(0, 15);
        }

        public int SelectedLmgAddress
        {
            get => _selectedLmgAddress;
            set
            {
                _selectedLmgAddress = value;
                RaisePropertyChanged(nameof(SelectedLmgAddress));
            }
        }

        /// <summary>
        /// Each option list pairs a settings value with the text shown for it; the matching
        /// Selected property holds the value chosen in the view.
        /// </summary>
        public List<Tuple<Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel, string>> CardChannels
        {
            get;
            private set;
        }

        public Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel SelectedCardChannel
        {
            get => _selectedCardChannel;
            set
            {
                _selectedCardChannel = value;
                RaisePropertyChanged(nameof(SelectedCardChannel));
            }
        }

        public List<Tuple<Devices.Api.Level1.SerialCommsSettings.SerialBaudRate, string>> BaudRates
        {
            get;
            private set;
        }

        public Devices.Api.Level1.SerialCommsSettings.SerialBaudRate SelectedBaudRate
        {
            get => _selectedBaudRate;
            set
            {
                _selectedBaudRate = value;
                RaisePropertyChanged(nameof(SelectedBaudRate));
            }
        }
        public List<Tuple<Devices.Api.Level1.SerialCommsSettings.SerialDataBit, string>> DataBits
        {
            get;
            private set;
        }

        public Devices.Api.Level1.SerialCommsSettings.SerialDataBit SelectedDataBit
        {
            get => _selectedDataBit;
            set
            {
                _selectedDataBit = value;
                RaisePropertyChanged(nameof(SelectedDataBit));
            }
        }

        public List<Tuple<Parity, string>> Parities
        {
            get;
            private set;
        }

        public Parity SelectedParity
        {
            get => _selectedParity;
            set
            {
                _selectedParity = value;
                RaisePropertyChanged(nameof(SelectedParity));
            }
        }

        public List<Tuple<StopBits, string>> StopBits
        {
            get;
            private set;
        }

        public StopBits SelectedStopBits
        {
            get => _selectedStopBits;
            set
            {
                _selectedStopBits = value;
                RaisePropertyChanged(nameof(SelectedStopBits));
            }
        }
        public IEnumerable<Devices.Api.Level1.SupportedDevice> AvailableDevices { get; private set; }

        /// <summary>
        /// Devices already configured, used for the name, IP address and count checks and for
        /// finding a free suggested name.
        /// </summary>
        public List<DeviceInformation> ConnectedDevices { get; private set; }

        /// <summary>
        /// Upper limit compared against the number of connected devices in ValidateAddDevice.
        /// </summary>
        public int MaxDevices { get; private set; }

        public string IPAddress
        {
            get => _ipAddress;
            set
            {
                _ipAddress = value;
                RaisePropertyChanged(nameof(IPAddress));
            }
        }

        public string Port
        {
            get => _port;
            set
            {
                _port = value;
                RaisePropertyChanged(nameof(Port));
            }
        }

        /// <summary>
        /// Set by SaveAndExit from the result of ValidateAddDevice.
        /// </summary>
        public bool IsValidDeviceInformation
        {
            get => _isValidDeviceInformation;
            set
            {
                _isValidDeviceInformation = value;
                RaisePropertyChanged(nameof(IsValidDeviceInformation));
            }
        }

        /// <summary>
        /// Holds the message of the first validation rule that failed, or an empty string after a
        /// successful check.
        /// </summary>
        public string ErrorStatus
        {
            get => _errorStatus;
            set
            {
                _errorStatus = value;
                RaisePropertyChanged(nameof(ErrorStatus));
            }
        }

        public bool IsAddSpotExtrusionDevice
        {
            get => _isAddSpotExtrusionDevice;
            set
            {
                _isAddSpotExtrusionDevice = value;
                RaisePropertyChanged(nameof(IsAddSpotExtrusionDevice));
            }
        }

        /// <summary>
        /// Assigned from outside after construction. SaveAndExit and CancelAndExit use it to show
        /// any exception they catch.
        /// </summary>
        public IDialogService ExceptionWindowDialog { get; set; }

        #endregion

        #region Commands

        public ICommand SaveAndExitCommand { get; private set; }

        public ICommand CancelAndExitCommand { get; private set; }

        #endregion

        #region UI logic

        /// <summary>
        /// Requests closing with true only when validation passes; otherwise the dialog stays open
        /// with ErrorStatus set. Any exception is logged and shown in an exception window rather
        /// than passed to the caller.
        /// </summary>
        private void SaveAndExit()
        {
            try
            {
                IsValidDeviceInformation = ValidateAddDevice();
                if (IsValidDeviceInformation)
                {
                    OnCloseRequest(true);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while adding device", ex, "SaveAndExit");
                var viewModelError = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(viewModelError);
            }
        }

        /// <summary>
        /// Requests closing with false so the caller can tell a cancel from a save. Exceptions are
        /// logged and shown as in SaveAndExit.
        /// </summary>
        private void CancelAndExit()
        {
            try
            {
                OnCloseRequest(false);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while closing", ex, "CancelAndExit");
                var viewModelError = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(viewModelError);
            }
        }

        #endregion

        #region Private methods

        private void LoadSelectedDevice(DeviceInformation selectedDevice)
        {
            IPAddress = selectedDevice.IpAddress;
            // The type is found by comparing each available device's DeviceIdentity with the
            // device's SubType, and no match leaves Type null. Setting Type may suggest a port, so
            // Port is assigned afterwards and the device's own port replaces the suggestion.
            Type = AvailableDevices.FirstOrDefault(x => x.DeviceIdentity == selectedDevice.SubType);
            Port = selectedDevice.Port;

            string deviceIdentityPrefix = selectedDevice.Name;

            // When the device has no name, the prefix comes from its device type. Unlisted types
            // keep the blank name as the prefix.
            if (string.IsNullOrWhiteSpace(deviceIdentityPrefix) && Type is not null)
            {
                switch (Type.DeviceType)
                {
                    case "DanuCamera":
                    case "EberCamera":
                    case "BelCamera":
                    case "CameraSimulator":
                        deviceIdentityPrefix = StringResources.AddDeviceWindow_CameraName;
                        break;
                    case "Lsphd":
                        deviceIdentityPrefix = StringResources.AddDeviceWindow_ScannerName;
                        break;
                    case "Actuator":
                        deviceIdentityPrefix = StringResources.AddDeviceWindow_ActuatorName;
                        break;
                    case "System5":
                        deviceIdentityPrefix = "Spot";
                        break;
                    default:
                        break;
                }
            }

            // Appends the lowest number from 1 upward that gives a name no connected device uses,
            // e.g. prefix "Spot" with Spot1 and Spot2 connected yields Spot3. The Name setter then
            // trims the result to 20 characters.
            int number = 1;
            string suggestedName = deviceIdentityPrefix + number.ToString();
            while (ConnectedDevices.Any(x => x.Name == suggestedName))
            {
                number++;
                suggestedName = deviceIdentityPrefix + number.ToString();
            }

            Name = suggestedName;
        }

        /// <summary>
        /// Checks the rules in a fixed order and stops at the first failure, writing its message to
        /// ErrorStatus and returning false. The order is: name present, no underscore, not starting
        /// with "Player", letters and digits only, type chosen, then for network devices a valid
        /// and unused IP address, then a numeric port, a name unused by connected devices, and the
        /// device count. Only when all pass is ErrorStatus cleared and true returned.
        /// </summary>
        private bool ValidateAddDevice()
        {
            bool result = false; //If any validation rule fails, result will be false.

            // Matches only ASCII letters and digits. An empty string would match, but the
            // blank-name check runs first.
            Regex regexPattern = new Regex(@"^[a-zA-Z0-9]*$");

            if (string.IsNullOrWhiteSpace(Name))
            {
                ErrorStatus = StringResources.AddDeviceWindow_NoName;
                return result;
            }
            // Checked ahead of the alphanumeric rule so that an underscore gets its own message
            // rather than the general one.
            if (Name.Contains("_"))
            {
                ErrorStatus = StringResources.AddDeviceWindow_NoUnderscore;
                return result;
            }
            if (Name.StartsWith("Player"))
            {
                ErrorStatus = StringResources.AddDeviceWindow_NoDefaultPlayerName;
                return result;
            }
            if (!regexPattern.IsMatch(Name))
            {
                ErrorStatus = StringResources.AddDeviceWindow_AlphanumericName;
                return result;
            }
            if (Type == null)
            {
                ErrorStatus = StringResources.InvalidType;
                return result;
            }

            Regex regexForIPCheck;
            Regex regexForPortCheck;
            // The IP address rules apply only to network devices, while the port check below
            // applies to serial devices too.
            if (!IsSerial)
            {
                regexForIPCheck = new Regex("^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$", RegexOptions.IgnoreCase);
                if (string.IsNullOrEmpty(IPAddress) || string.IsNullOrWhiteSpace(IPAddress) || !regexForIPCheck.IsMatch(IPAddress))
                {
                    ErrorStatus = StringResources.InvalidIPAddress;
                    return result;
                }
                // Addresses are compared as exact strings against every connected device.
                if (ConnectedDevices.Any(item => item.IpAddress.Equals(IPAddress)))
                {
                    ErrorStatus = StringResources.IPAddressAlreadyExist;
                    return result;
                }
            }
            // Digits only, e.g. "502" passes and "50a" fails; no numeric range is applied.
            regexForPortCheck = new Regex(@"^[0-9]*$");
            if (string.IsNullOrEmpty(Port) || string.IsNullOrWhiteSpace(Port) || !regexForPortCheck.IsMatch(Port))
            {
                ErrorStatus = StringResources.InvalidPortNo;
                return result;
            }

            // Check the name is not already used
            if (ConnectedDevices.Any(item => item.Name.Equals(Name)))
            {
                // Reached when a connected device's name equals Name exactly; the comparison is
                // case-sensitive.
                ErrorStatus = StringResources.NameAlreadyExist;
                return result;
            }

            // Check for maximum device count
            if (ConnectedDevices.Count > MaxDevices)
            {
                // Reached only when the connected count is greater than MaxDevices, e.g. 5
                // connected with a limit of 4. The message asks the user to remove a device first.
                ErrorStatus = StringResources.MaximumAllowedDevicesAlreadyExist + Environment.NewLine + StringResources.RemoveAnyExistingDeviceToAddNewDevice;
                return result;
            }

            // Every rule passed, and clearing ErrorStatus removes any message left from an earlier
            // failed attempt.
            result = true;
            ErrorStatus = string.Empty;
            return result;
        }

        /// <summary>
        /// Fills Port with a default for known network device types; serial devices, a null type
        /// and unlisted types leave Port unchanged. This runs from the Type setter, so picking a
        /// type overwrites a port typed earlier.
        /// </summary>
        private void SuggestPortNumber()
        {
            if (Type is not null && !IsSerial)
            {
                switch (Type.DeviceType)
                {
                    case "DanuCamera":
                        Port = "1040";
                        break;
                    case "CameraSimulator":
                        Port = "1212";
                        break;
                    case "EberCamera":
                    case "BelCamera":
                        Port = "3956";
                        break;
                    case "Lsphd":
                        Port = "1050";
                        break;
                    case "Actuator":
                    case "System5":
                        Port = "502";
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion Private methods

        #region Initialisation methods
        private void InitialiseComboBoxes()
        {
            // Lists the COM ports present on the machine. The defaults chosen below are the first
            // port found, card channel A, 57600 baud, 8 data bits, no parity and one stop bit.
            ComChannels = System.IO.Ports.SerialPort.GetPortNames();
            // With no ports found, SelectedComChannel stays null.
            if (ComChannels is not null && ComChannels.Any())
            {
                SelectedComChannel = ComChannels.FirstOrDefault();
            }

            CardChannels = new List<Tuple<Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel, string>>();
            CardChannels.Add(new Tuple<Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel, string>(Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel.A, "A"));
            CardChannels.Add(new Tuple<Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel, string>(Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel.B, "B"));
            CardChannels.Add(new Tuple<Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel, string>(Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel.C, "C"));
            CardChannels.Add(new Tuple<Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel, string>(Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel.D, "D"));
            SelectedCardChannel = Devices.Api.Level1.LmgSerialCommsSettings.LmgCardChannel.A;

            BaudRates = new List<Tuple<Devices.Api.Level1.SerialCommsSettings.SerialBaudRate, string>>();
            BaudRates.Add(new Tuple<Devices.Api.Level1.SerialCommsSettings.SerialBaudRate, string>(Devices.Api.Level1.SerialCommsSettings.SerialBaudRate.Baud4800, "4800"));
            BaudRates.Add(new Tuple<Devices.Api.Level1.SerialCommsSettings.SerialBaudRate, string>(Devices.Api.Level1.SerialCommsSettings.SerialBaudRate.Baud9600, "9600"));
            BaudRates.Add(new Tuple<Devices.Api.Level1.SerialCommsSettings.SerialBaudRate, string>(Devices.Api.Level1.SerialCommsSettings.SerialBaudRate.Baud14400, "14400"));
            BaudRates.Add(new Tuple<Devices.Api.Level1.SerialCommsSettings.SerialBaudRate, string>(Devices.Api.Level1.SerialCommsSettings.SerialBaudRate.Baud38400, "38400"));
            BaudRates.Add(new Tuple<Devices.Api.Level1.SerialCommsSettings.SerialBaudRate, string>(Devices.Api.Level1.SerialCommsSettings.SerialBaudRate.Baud57600, "57600"));
            BaudRates.Add(new Tuple<Devices.Api.Level1.SerialCommsSettings.SerialBaudRate, string>(Devices.Api.Level1.SerialCommsSettings.SerialBaudRate.Baud115200, "115200"));
            SelectedBaudRate = Devices.Api.Level1.SerialCommsSettings.SerialBaudRate.Baud57600;

            DataBits = new List<Tuple<DalneTec.Devices.Api.Level1.SerialCommsSettings.SerialDataBit, string>>();
            DataBits.Add(new Tuple<Devices.Api.Level1.SerialCommsSettings.SerialDataBit, string>(Devices.Api.Level1.SerialCommsSettings.SerialDataBit.Seven, "7"));
            DataBits.Add(new Tuple<Devices.Api.Level1.SerialCommsSettings.SerialDataBit, string>(Devices.Api.Level1.SerialCommsSettings.SerialDataBit.Eight, "8"));
            SelectedDataBit = Devices.Api.Level1.SerialCommsSettings.SerialDataBit.Eight;

            Parities = new List<Tuple<Parity, string>>();
            // Labels that are words come from localized resources, while numeric options use plain
            // text.
            Parities.Add(new Tuple<Parity, string>(Parity.None, StringResources.AddDevice_None));
            Parities.Add(new Tuple<Parity, string>(Parity.Odd, StringResources.AddDevice_ParityOdd));
            Parities.Add(new Tuple<Parity, string>(Parity.Even, StringResources.AddDevice_ParityEven));
            Parities.Add(new Tuple<Parity, string>(Parity.Mark, StringResources.AddDevice_ParityMark));
            Parities.Add(new Tuple<Parity, string>(Parity.Space, StringResources.AddDevice_ParitySpace));
            SelectedParity = Parity.None;

            StopBits = new List<Tuple<StopBits, string>>();
            StopBits.Add(new Tuple<System.IO.Ports.StopBits, string>(System.IO.Ports.StopBits.None, StringResources.AddDevice_None));
            StopBits.Add(new Tuple<System.IO.Ports.StopBits, string>(System.IO.Ports.StopBits.One, "1"));
            StopBits.Add(new Tuple<System.IO.Ports.StopBits, string>(System.IO.Ports.StopBits.Two, "2"));
            StopBits.Add(new Tuple<System.IO.Ports.StopBits, string>(System.IO.Ports.StopBits.OnePointFive, "1.5"));
            SelectedStopBits = System.IO.Ports.StopBits.One;
        }
        #endregion Initialisation methods
    }
}
