// Stand-in for Traeger's OPC UA SDK (Opc.UaFx.Server); not the vendor's code.
// A server that holds its node managers' address spaces in memory; it opens no socket. Clients in this
// process reach it by its address through Opc.UaFx.Client.OpcClient.
using System.Collections.Concurrent;

namespace Opc.UaFx.Server
{
    public enum OpcServerState
    {
        Stopped,
        Running,
        Failed,
    }

    public sealed class OpcServerStateChangedEventArgs(OpcServerState newState) : EventArgs
    {
        public OpcServerState NewState { get; } = newState;
    }

    public sealed class OpcSession(string name)
    {
        public string Name { get; } = name;

        public bool IsActive { get; internal set; } = true;
    }

    public class OpcNodeReferenceCollection : Dictionary<IOpcNode, string>
    {
    }

    public abstract class OpcNodeManager
    {
        private readonly ConcurrentDictionary<string, OpcNode> _nodes = new();

        protected OpcNodeManager(string defaultNamespaceUri)
        {
            // Every manager gets namespace index 2 here. In an OPC UA server each namespace URI
            // has its own index in the server's namespace array, so a second manager with another
            // URI would get a different index. With two managers here, the same path gives the
            // same id in both, and OpcServer.Find returns the first manager's node.
            DefaultNamespace = new OpcNamespace(defaultNamespaceUri, 2);
        }

        public OpcNamespace DefaultNamespace { get; }

        public OpcContext SystemContext { get; } = new();

        protected abstract IEnumerable<IOpcNode> CreateNodes(OpcNodeReferenceCollection references);

        /// <summary>
        /// Adds the node and all nodes below it to the address space.
        /// </summary>
        public void AddNode(OpcContext context, IOpcNode node)
        {
            _nodes[node.Id] = (OpcNode)node;
            foreach (var child in node.Children(context))
                AddNode(context, child);
        }

        /// <summary>
        /// Removes the node and all nodes below it from the address space and from its parent.
        /// </summary>
        public void RemoveNode(OpcContext context, IOpcNode node)
        {
            foreach (var child in node.Children(context))
                RemoveNode(context, child);
            _nodes.TryRemove(node.Id, out _);
            ((OpcNode)node).Detach();
        }

        internal void Start()
        {
            foreach (var node in CreateNodes(new OpcNodeReferenceCollection()))
                AddNode(SystemContext, node);
        }

        internal OpcNode Find(string nodeId) => _nodes.GetValueOrDefault(nodeId);
    }

    public class OpcServer : IDisposable
    {
        internal static readonly ConcurrentDictionary<string, OpcServer> Running = new();
        private readonly OpcNodeManager[] _nodeManagers;
        internal readonly ConcurrentDictionary<OpcSession, bool> Sessions = new();

        public OpcServer(string baseAddress, params OpcNodeManager[] nodeManagers)
        {
            Address = new Uri(baseAddress);
            _nodeManagers = nodeManagers;
        }

        public event EventHandler<OpcServerStateChangedEventArgs> StateChanged;

        public Uri Address { get; }

        public OpcServerState State { get; private set; }

        public OpcContext SystemContext { get; } = new();

        public IEnumerable<OpcSession> GetSessions() => Sessions.Keys;

        public void Start()
        {
            try
            {
                foreach (var manager in _nodeManagers)
                    manager.Start();
                if (!Running.TryAdd(Address.ToString(), this))
                    throw new InvalidOperationException($"An OPC UA server already runs at {Address}.");
            }
            catch
            {
                SetState(OpcServerState.Failed);
                throw;
            }
            SetState(OpcServerState.Running);
        }

        public void Stop()
        {
            if (State != OpcServerState.Running)
                return;
            Running.TryRemove(Address.ToString(), out _);
            foreach (var session in Sessions.Keys)
                session.IsActive = false;
            Sessions.Clear();
            SetState(OpcServerState.Stopped);
        }

        public void Dispose() => Stop();

        internal OpcDataVariableNode Find(string nodeId) =>
            _nodeManagers.Select(m => m.Find(nodeId)).FirstOrDefault(n => n != null) as OpcDataVariableNode;

        private void SetState(OpcServerState state)
        {
            State = state;
            StateChanged?.Invoke(this, new OpcServerStateChangedEventArgs(state));
        }
    }
}
