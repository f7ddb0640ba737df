using System.IO.Ports;

namespace DalneTec.Devices.Api.Level1;

/// <summary>
///     LMG Serial communication settings
/// </summary>
public class LmgSerialCommsSettings : SerialCommsSettings
{
    private int _lmgSerialAddress;

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="lmgAddress">The LMG card address</param>
    /// <param name="lmgCard">LMG card channel</param>
    /// <param name="comPort">Serial port number</param>
    /// <param name="baudRate">Baudrate setting</param>
    /// <param name="dataBits">Data bits setting</param>
    /// <param name="parity">Parity setting</param>
    /// <param name="stopBits">Stop bits setting</param>
    /// <param name="userDeviceName">User specific device name</param>
    /// <param name="isDeviceEnable">Controls whether the device is enabled or disabled by Device Handler</param>
    public LmgSerialCommsSettings(int lmgAddress, LmgCardChannel lmgCard, int comPort, SerialBaudRate baudRate,
        SerialDataBit dataBits, Parity parity, StopBits stopBits, string userDeviceName, bool isDeviceEnable)
        : base(comPort, baudRate, dataBits, parity, stopBits, Handshake.None, userDeviceName, isDeviceEnable, "LMG",
            "LMG")
    {
        // The handshake is always None, and the type and subtype are both "LMG". The address is
        // assigned through its setter, so a value outside 0–15 throws during construction.
        LMGAddress = lmgAddress;
        LMGChannel = lmgCard;
    }

    /// <summary>
    ///     LMG Card Address property
    /// </summary>
    public int LMGAddress
    {
        get => _lmgSerialAddress;
        set
        {
            // The allowed range is 0 to 15 inclusive. Callers must catch
            // InvalidOperationException, not ArgumentOutOfRangeException.
            if (value is < 0 or > 15)
                throw new InvalidOperationException("LMG Address should be 0 to 15");
            _lmgSerialAddress = value;
        }
    }

    /// <summary>
    ///     LMG Channel Selection
    /// </summary>
    public LmgCardChannel LMGChannel { get; set; }

    #region Nested Enums

    /// <summary>
    ///     LMG Card Channels
    /// </summary>
    public enum LmgCardChannel
    {
        /// <summary>
        /// Each value is the character code of its letter, so casting to char gives 'A' to 'D'. For
        /// example, (int)A is 65.
        /// </summary>
        A = 'A',
        B = 'B',
        C = 'C',
        D = 'D'
    }

    #endregion
}
