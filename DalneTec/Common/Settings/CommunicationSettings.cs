using System.Xml.Linq;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// The gRPC and online service ports and the TCP interface.
/// </summary>
public class CommunicationSettings
{
    public int GrpcPortNumber { get; set; } = 5000;
    public string HostName { get; set; }
    public bool IsOnlineEnabled { get; set; }
    public int OnlinePortNumber { get; set; }
    public bool IsTCPEnabled { get; set; }
    public int TCPPortNumber { get; set; }
    public AlarmParameter TCPGTVMode { get; set; }

    /// <summary>
    /// Reads the text SettingsBase stores; null text gives null.
    /// </summary>
    public static CommunicationSettings FromString(string settings)
    {
        return settings == null ? null : SettingsBase.FromXml<CommunicationSettings>(XElement.Parse(settings));
    }
}
