namespace DalneTec.Devices.Api.Level1;

/// <summary>
///     An error reported by a device SDK: its code and message
/// </summary>
public class DeviceSDKErrorEventArgs : EventArgs
{
    public DeviceSDKErrorEventArgs(int errorCode, string errorMessage)
    {
        ErrorCode = errorCode;
        ErrorMessage = errorMessage;
    }

    public int ErrorCode { get; }

    public string ErrorMessage { get; }
}
