using DalneTec.Devices.IOModules.Information;

namespace DalneTec.Devices.IOModules.Beckhoff;

/// <summary>
/// The Beckhoff coupler. It has no channels of its own; every terminal's channels travel through
/// its communications link.
/// </summary>
public class CX9001 : BeckhoffModule
{
    public CX9001(IBeckhoffCommunications communications)
        : base(communications, ModuleType.CX9001, new ChannelCount(), 0, null, null)
    {
    }

    public IBeckhoffCommunications Communications => _communications;
}
