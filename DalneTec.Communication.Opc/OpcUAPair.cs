/*
 * Wraps one published OPC UA node so the node manager can record it and find it later.
 */
using Opc.UaFx;

namespace DalneTec.Communication.Opc;

public class OpcUAPair
{
    public OpcUAPair(IOpcNode iOpcNode)
    {
        IOpcNode = iOpcNode;
    }

    public IOpcNode IOpcNode { get; }
}
