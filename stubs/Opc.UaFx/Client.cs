// Stand-in for Traeger's OPC UA SDK (Opc.UaFx.Client); not the vendor's code.
// A client of the stand-in servers running in this process, found by their address: reads and writes
// go through the node's access level and its read and write callbacks, as a remote client's would.
using Opc.UaFx.Server;

namespace Opc.UaFx.Client
{
    public sealed record OpcStatus(bool IsGood, string Description = "");

    public sealed record OpcValue(object Value, OpcStatus Status);

    public class OpcClient(string serverAddress) : IDisposable
    {
        private OpcServer _server;
        private OpcSession _session;

        public string SessionName { get; set; } = "OpcClient";

        public void Connect()
        {
            if (!OpcServer.Running.TryGetValue(new Uri(serverAddress).ToString(), out _server))
                throw new InvalidOperationException($"No OPC UA server answers at {serverAddress}.");
            _session = new OpcSession(SessionName);
            _server.Sessions[_session] = true;
        }

        public void Disconnect()
        {
            _server?.Sessions.TryRemove(_session, out _);
            _server = null;
        }

        public OpcValue ReadNode(string nodeId)
        {
            var node = FindNode(nodeId);
            if (node == null)
                return new OpcValue(null, new OpcStatus(false, "BadNodeIdUnknown"));
            try
            {
                return new OpcValue(node.Read(_session.Name).Value, new OpcStatus(true));
            }
            catch (Exception ex)
            {
                return new OpcValue(null, new OpcStatus(false, ex.Message));
            }
        }

        public OpcStatus WriteNode(string nodeId, object value)
        {
            var node = FindNode(nodeId);
            if (node == null)
                return new OpcStatus(false, "BadNodeIdUnknown");
            try
            {
                node.Write(_session.Name, value);
                return new OpcStatus(true);
            }
            catch (Exception ex)
            {
                return new OpcStatus(false, ex.Message);
            }
        }

        public void Dispose() => Disconnect();

        private OpcDataVariableNode FindNode(string nodeId)
        {
            if (_server == null || !_session.IsActive)
                throw new InvalidOperationException("The client is not connected.");
            return _server.Find(nodeId);
        }
    }
}
