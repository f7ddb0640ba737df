// Stand-in for Basler's pylon .NET SDK (Basler.Pylon); not the vendor's code.
// Only the types and members DalneTec's code uses. No network is searched: the cameras found are those
// put in CameraFinder.StandInCameras, each one grabbing gradient frames that it makes itself.
namespace Basler.Pylon
{
    public interface ICameraInfo : IReadOnlyDictionary<string, string>, IDisposable
    {
    }

    /// <summary>
    /// Camera info of a stand-in camera; UserData is the content of its "UserData" file.
    /// </summary>
    public sealed class CameraInfo : Dictionary<string, string>, ICameraInfo
    {
        public byte[] UserData { get; set; } = [];

        public void Dispose() { }
    }

    public static class CameraInfoKey
    {
        public const string DeviceIpAddress = "IpAddress";
        public const string SubnetMask = "SubnetMask";
        public const string DefaultGateway = "DefaultGateway";
        public const string DeviceCurrentIpConfiguration = "IpConfigCurrent";
        public const string DeviceMacAddress = "MacAddress";
        public const string PortNr = "PortNr";
        public const string ModelName = "ModelName";
        public const string UserDefinedName = "UserDefinedName";
        public const string SerialNumber = "SerialNumber";
    }

    public static class CameraFinder
    {
        /// <summary>
        /// The cameras that are present; empty unless a caller puts stand-in cameras in it.
        /// </summary>
        public static List<ICameraInfo> StandInCameras { get; } = new();

        public static List<ICameraInfo> Enumerate()
        {
            lock (StandInCameras)
                return new List<ICameraInfo>(StandInCameras);
        }
    }

    public static class IpConfigurator
    {
        public static ICameraInfo AnnounceRemoteDevice(string ipAddress)
        {
            return CameraFinder.Enumerate().FirstOrDefault(c => c.GetValueOrDefault(CameraInfoKey.DeviceIpAddress) == ipAddress);
        }

        public static void RenounceRemoteDevice(string ipAddress) { }
    }
}
