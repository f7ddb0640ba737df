/*
 * A bindable record of one device's connection settings and status. Most string, bool and int
 * setters raise PropertyChanged. ToString writes 18 fields separated by semicolons, and FromString
 * reads them back, requiring at least 16 and treating the last two as optional. Clone copies the
 * same persisted fields. DeviceInstance, IsError, LastConnectAttempt and FirstConnect are neither
 * serialized nor cloned. The auto-properties and SubType raise no change notification.
 */
using System.ComponentModel;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.DeviceInformation;

public class DeviceInformation:INotifyPropertyChanged
{
    private string _type = string.Empty;
    private bool _isEnable = true;
    private string _name = string.Empty;
    private string _macAddress= string.Empty;
    private string _ipAddress = string.Empty;
    /// <summary>
    /// Used whenever a parsed string has no 17th field.
    /// </summary>
    private string _subnetMask = "255.255.0.0";
    private int _ipMode;
    private string _port = string.Empty;
    private string _operationalMode = string.Empty;
    private string _connectionStatus = string.Empty;
    /// <summary>
    /// A runtime object attached to this record; it is not written by ToString or copied by Clone.
    /// </summary>
    private object _deviceInstance = null;
    private string _subType = null;

    public string Type
    {
        get => _type;
        set
        {
            _type = value;
            OnPropertyChanged("Type");
            // DisplayType is notified as well, so bound views re-read it; its value itself comes
            // from SubType.
            OnPropertyChanged("DisplayType");
        }
    }

    public string DisplayType
    {
        get
        {
            // Enum.TryParse also accepts numeric text, so "0" maps to a Cameras value. A null
            // SubType fails the parse and falls through to the default case, which returns null.
            if (Enum.TryParse(_subType, out Cameras enumValue))
            {
                return enumValue.ToFriendlyString();
            }

            // Names that are not Cameras members get fixed labels. For example, "Actuator" shows
            // as "SPOT Actuator", and any other text is shown as it is.
            switch (_subType)
            {
                case "System5":
                    return "SPOT";
                case "Actuator":
                    return "SPOT Actuator";
                default:
                    return _subType;
            }
        }
    }

    public bool IsEnable
    {
        get => _isEnable;

        set
        {
            _isEnable = value;
            OnPropertyChanged("IsEnable");
        }
    }

    public string Name
    {
        get => _name;

        set
        {
            _name = value;
            OnPropertyChanged("Name");
        }
    }

    public string MacAddress
    {
        get => _macAddress;

        set
        {
            _macAddress = value;
            OnPropertyChanged("MacAddress");
        }
    }

    public string IpAddress
    {
        get => _ipAddress;
        set
        {
            _ipAddress = value;
            OnPropertyChanged("IpAddress");
        }
    }

    public string SubnetMask
    {
        get => _subnetMask;
        set
        {
            _subnetMask = value;
            OnPropertyChanged("SubnetMask");
        }
    }

    public int IPMode
    {
        get => _ipMode;
        set
        {
            _ipMode = value;
            OnPropertyChanged("IPMode");
        }
    }
    public string Port
    {
        get => _port;
        set
        {
            _port = value;
            OnPropertyChanged("Port");
        }
    }

    public string OperationalMode
    {
        get => _operationalMode;
        set
        {
            _operationalMode = value;
            OnPropertyChanged("OperationalMode");
        }
    }

    public int ComChannel { get; set; }
    public int LmgAddress { get; set; }
    public int CardChannel { get; set; }
    public int BaudRate { get; set; }
    public int DataBits { get; set; }
    public int Parity { get; set; }
    public int StopBits { get; set; }

    public string ConnectionStatus
    {
        get => _connectionStatus;
        set
        {
            _connectionStatus = value;
            OnPropertyChanged("ConnectionStatus");
        }
    }

    public object DeviceInstance
    {
        get => _deviceInstance;
        set => _deviceInstance = value;
    }

    public string SubType
    {
        get => _subType;
        // Setting this raises no notification, including none for DisplayType, which depends on
        // it.
        set => _subType = value;
    }

    private bool _isError;
    public bool IsError
    {
        get => _isError;
        set
        {
            _isError = value;
            OnPropertyChanged("IsError");
        }
    }

    public DateTime LastConnectAttempt { get; set; }
    
    public bool FirstConnect { get; set; }

    public override string ToString()
    {
        // Field positions here must match the indexes in FromString. A value containing ';' would
        // shift every later field, and one containing ',' would be split apart by
        // DeviceInformationList.FromString.
        return Name + ";" +
                            Type + ";" +
                            MacAddress + ";" +
                            IpAddress + ";" +
                            OperationalMode + ";" +
                            ConnectionStatus + ";" +
                            IsEnable.ToString() + ";" +
                            SubType + ";" +
                            Port + ";" +
                            ComChannel.ToString() + ";" +
                            LmgAddress.ToString() + ";" +
                            CardChannel.ToString() + ";" +
                            BaudRate.ToString() + ";" +
                            DataBits.ToString() + ";" +
                            Parity.ToString() + ";" +
                            StopBits.ToString()+";" +
                            SubnetMask+";"+
                            IPMode.ToString();
    }

    public static DeviceInformation FromString(string strDeviceInfo)
    {
        DeviceInformation devInfo = null;
        if (!string.IsNullOrEmpty(strDeviceInfo))
        {
            string[] strArr = strDeviceInfo.Split(';');
            // Fewer than 16 parts gives null, which callers must handle.
            if (strArr.Length >= 16)
            {
                devInfo = new DeviceInformation();
                devInfo.Name = strArr[0];
                devInfo.Type = strArr[1];
                devInfo.MacAddress = strArr[2];
                devInfo.IpAddress = strArr[3];
                devInfo.OperationalMode = strArr[4];
                devInfo.ConnectionStatus = strArr[5];
                // This writes the field directly, so no notification is raised. Unparsable text
                // sets it to false, overriding the default of true.
                bool.TryParse(strArr[6], out devInfo._isEnable);
                devInfo.SubType = strArr[7];
                devInfo.Port = strArr[8];

                // Each unparsable integer leaves its property at 0. The same variable is reused
                // for each parse.
                if (int.TryParse(strArr[9], out var result))
                {
                    devInfo.ComChannel = result;
                }
                if (int.TryParse(strArr[10], out result))
                {
                    devInfo.LmgAddress = result;
                }
                if (int.TryParse(strArr[11], out result))
                {
                    devInfo.CardChannel = result;
                }
                if (int.TryParse(strArr[12], out result))
                {
                    devInfo.BaudRate = result;
                }
                if (int.TryParse(strArr[13], out result))
                {
                    devInfo.DataBits = result;
                }
                if (int.TryParse(strArr[14], out result))
                {
                    devInfo.Parity = result;
                }
                if (int.TryParse(strArr[15], out result))
                {
                    devInfo.StopBits = result;
                }

                if (strArr.Length > 16)
                {
                    devInfo.SubnetMask = strArr[16];
                }
                if (strArr.Length > 17 && int.TryParse(strArr[17], out result))
                {
                    devInfo.IPMode = result;
                }
            }
        }
        return devInfo;
    }

    public DeviceInformation Clone()
    {
        // The copy starts with no PropertyChanged subscribers. It gets the same field set that
        // ToString writes, so LastConnectAttempt and FirstConnect start at their defaults.
        DeviceInformation devInfo = new DeviceInformation();
        devInfo.Name = Name;
        devInfo.Type = Type;
        devInfo.MacAddress = MacAddress;
        devInfo.IpAddress = IpAddress;
        devInfo.OperationalMode = OperationalMode;
        devInfo.ConnectionStatus = ConnectionStatus;
        devInfo.IsEnable = IsEnable;
        devInfo.SubType = SubType;
        devInfo.Port = Port;
        devInfo.ComChannel = ComChannel;
        devInfo.LmgAddress = LmgAddress;
        devInfo.CardChannel = CardChannel;
        devInfo.BaudRate = BaudRate;
        devInfo.DataBits = DataBits;
        devInfo.Parity = Parity;
        devInfo.StopBits = StopBits;
        devInfo.SubnetMask = SubnetMask;
        devInfo.IPMode = IPMode;

        return devInfo;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Subscribers run synchronously on whichever thread called the setter.
    /// </summary>
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
