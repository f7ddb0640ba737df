using System.Security.Cryptography;

namespace DalneTec.Common.Settings;

/// <summary>
/// The key pair that identifies this machine to the licence server, and the server's public key.
/// </summary>
public class MachineSettings
{
    public MachineSettings(CngKey machineKey, CngKey publicServerKey)
    {
        MachineKey = machineKey;
        PublicServerKey = publicServerKey;
    }

    public CngKey MachineKey { get; }
    public CngKey PublicServerKey { get; }
}
