namespace DalneTec.Devices.Api.Level1;

/// <summary>
///     Thrown by a device for an error it also keeps as its last error
/// </summary>
public class DeviceSDKException : Exception
{
    public DeviceSDKException(Device device, DeviceSDKErrorEventArgs error)
        : base(error.ErrorMessage)
    {
        Device = device;
        Error = error;
    }

    public Device Device { get; }

    public DeviceSDKErrorEventArgs Error { get; }
}
