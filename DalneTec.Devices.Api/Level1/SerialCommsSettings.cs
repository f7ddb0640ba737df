using System.IO.Ports;

namespace DalneTec.Devices.Api.Level1;

/// <summary>
///     Serial communication settings
/// </summary>
public class SerialCommsSettings : CommsSettings
{
    private int _portNumber;

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="comPort">Serial port number</param>
    /// <param name="baudRate">Baudrate setting</param>
    /// <param name="dataBits">Data bits setting</param>
    /// <param name="parity">Parity setting</param>
    /// <param name="stopBits">Stop bits setting</param>
    /// <param name="handshake">Communication Handshake settings</param>
    /// <param name="userDeviceName">User specific device name</param>
    /// <param name="isDeviceEnable">Controls whether the device is enabled or disabled by Device Handler</param>
    /// <param name="deviceType">Device type</param>
    /// <param name="deviceSubType">Device sub type</param>
    public SerialCommsSettings(int comPort, SerialBaudRate baudRate, SerialDataBit dataBits, Parity parity,
        StopBits stopBits, Handshake handshake, string userDeviceName, bool isDeviceEnable, string deviceType,
        string deviceSubType)
        : base(userDeviceName, isDeviceEnable, deviceType, deviceSubType)
    {
        // The port is assigned through its setter, so a comPort below 1 throws after the base
        // constructor has already run.
        DevicePortNumber = comPort;
        DeviceBaudRate = baudRate;
        DeviceDataBits = dataBits;
        DeviceStopBits = stopBits;
        DeviceParity = parity;
        DeviceHandshake = handshake;
    }

    /// <summary>
    ///     Device port number
    /// </summary>
    public int DevicePortNumber
    {
        // This value also forms the connection identity, so port 3 gives "COM3".
        get => _portNumber;
        set
        {
            // Only a lower bound is enforced, and there is no upper limit. A value of 0 or a
            // negative number throws InvalidOperationException, and the previous value is kept.
            if (value < 1)
                throw new InvalidOperationException("Serial COM port number can't be <1");
            _portNumber = value;
        }
    }

    /// <summary>
    ///     Device baud rate setting
    /// </summary>
    public SerialBaudRate DeviceBaudRate { get; set; }

    /// <summary>
    ///     Device data bits
    /// </summary>
    public SerialDataBit DeviceDataBits { get; set; }

    /// <summary>
    ///     Device stop bits
    /// </summary>
    public StopBits DeviceStopBits { get; set; }

    /// <summary>
    ///     Device parity
    /// </summary>
    public Parity DeviceParity { get; set; }

    /// <summary>
    ///     Device handshake protocol
    /// </summary>
    public Handshake DeviceHandshake { get; set; }

    /// <summary>
    ///     Return device identity info in this case the com port number
    /// </summary>
    public override string GetConnectionIdentity() => "COM" + DevicePortNumber;

    #region Nested Enums

    /// <summary>
    ///     Serial com port baud rate
    /// </summary>
    public enum SerialBaudRate
    {
        /// <summary>
        /// Each value equals its numeric baud rate, so an int cast gives the bits per second
        /// directly, for example Baud9600 → 9600.
        /// </summary>
        Baud4800 = 4800,
        Baud9600 = 9600,
        Baud14400 = 14400,
        Baud38400 = 38400,
        Baud57600 = 57600,
        Baud115200 = 115200
    }

    /// <summary>
    ///     Serial com port data bits
    /// </summary>
    public enum SerialDataBit
    {
        /// <summary>
        /// The values equal the bit count, so an int cast gives the number of data bits per
        /// character.
        /// </summary>
        Seven = 7,
        Eight = 8
    }

    #endregion
}
