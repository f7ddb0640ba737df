namespace DalneTec.Devices.Api.Level1;

/// <summary>
///     Error codes a device reports in its DeviceSDKErrorEventArgs, with their texts
/// </summary>
public static class DeviceErrors
{
    public enum ErrorCode
    {
        NoError = 0,
        NotSupported = 1,
        DeviceDiscoveryFailed = 2,
        ConnectionAttemptFailed = 3,
        /// <summary>
        /// No member has the value 4, so a device code of 4 is reported as unknown.
        /// </summary>
        InvalidParameters = 5
    }

    /// <summary>
    /// Any int is accepted. A code with no named member, such as 4, goes to the default arm and
    /// reads as "4: unknown error".
    /// </summary>
    public static string MessageAndDescription(int errorCode) => MessageAndDescription((ErrorCode)errorCode);

    public static string MessageAndDescription(ErrorCode errorCode) => errorCode switch
    {
        ErrorCode.NoError => "NoError: the command succeeded",
        ErrorCode.NotSupported => "NotSupported: the device does not support this command",
        ErrorCode.DeviceDiscoveryFailed => "DeviceDiscoveryFailed: searching for devices failed",
        ErrorCode.ConnectionAttemptFailed => "ConnectionAttemptFailed: the device did not answer",
        ErrorCode.InvalidParameters => "InvalidParameters: the parameters are not valid",
        _ => errorCode + ": unknown error"
    };
}
