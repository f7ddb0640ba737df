/*
 * Wraps a DeviceEventArgs in an exception so a catcher can read the failed request's status,
 * operation, address and count from EventInformation.
 */
namespace DalneTec.Modbus;

public class DeviceException : Exception
{
    /// <summary>
    /// No message reaches the base class here, so Message is the runtime's default text.
    /// </summary>
    public DeviceException(DeviceEventArgs eventInformation)
    {
        EventInformation = eventInformation;
    }

    public DeviceException(DeviceEventArgs eventInformation, string message) : base(message)
    {
        EventInformation = eventInformation;
    }

    public DeviceException(DeviceEventArgs eventInformation, string message, Exception innerException) : base(
        message, innerException)
    {
        EventInformation = eventInformation;
    }

    #region Properties

    public DeviceEventArgs EventInformation { get; }

    #endregion Properties
}
