using System.Collections.ObjectModel;

namespace DalneTec.Communication.Opc;

/// <summary>
/// Lock-guarded list of published nodes, shared by the node manager and its callbacks. Null pairs
/// are ignored, and duplicates are kept.
/// </summary>
public class OpcUAPairConfiguration
{
    private readonly List<OpcUAPair> _opcUAPairs = new();

    private readonly object _syncObj = new();

    public ReadOnlyCollection<OpcUAPair> OpcUAPairs
    {
        get
        {
            lock (_syncObj)
            {
                // Wraps a copy taken under the lock, so the returned collection is a snapshot
                // that callers can enumerate while another thread adds or removes.
                return new ReadOnlyCollection<OpcUAPair>(new List<OpcUAPair>(_opcUAPairs));
            }
        }
    }

    public List<OpcUAPair> OpcUAPairsList
    {
        get
        {
            lock (_syncObj)
            {
                // Copies under the lock, giving callers a snapshot they can enumerate safely.
                return new List<OpcUAPair>(_opcUAPairs);
            }
        }
    }

    public void AddOpcUAPair(OpcUAPair opcUAPair)
    {
        lock (_syncObj)
        {
            if (opcUAPair != null)
            {
                _opcUAPairs.Add(opcUAPair);
            }
        }
    }

    public void RemoveOpcUAPair(OpcUAPair opcUAPair)
    {
        lock (_syncObj)
        {
            if (opcUAPair != null)
            {
                _opcUAPairs.Remove(opcUAPair);
            }
        }
    }
}
