using DalneTec.Devices.IOModules.Beckhoff.Utilities;

namespace DalneTec.Devices.IOModules.Beckhoff.Packets;

/// <summary>
/// Reply to a type 0 log-in: the PLC slot given to this partner.
/// </summary>
public class LogInResponse
{
    public int PlcId { get; set; }

    public static LogInResponse FromBytes(byte[] buffer) => new() { PlcId = ByteConversion.ToInt32(buffer, 12) };
}
