/*
 * A disposable OPC UA server handle that reports whether it is running, its active port and its
 * client information, with a status event that carries a bool.
 */
using System;
using System.Collections.Generic;

namespace DalneTec.Common.OPC;

public interface IOpcUAServer : IDisposable
{
    event Action<bool>? OpcUAStatusChanged;

    void Stop();

    bool IsRunning { get; }

    int ActivePort { get; }

    List<OpcUAClientInformation> ListOpcUAClientInformation { get; }
}
