// Stand-in for Traeger's OPC UA SDK (Opc.UaFx); not the vendor's code.
// Only the node types and members DalneTec's code uses. A node's id is "ns=<index>;s=<path>", the path
// being its names from the root folder down joined by '/'; e.g. "ns=2;s=Devices/Cam1/Frame/Cam1_FrameMax".
namespace Opc.UaFx
{
    [Flags]
    public enum OpcAccessLevel
    {
        None = 0,
        CurrentRead = 1,
        CurrentWrite = 2,
        CurrentReadOrWrite = CurrentRead | CurrentWrite,
    }

    /// <summary>
    /// The SDK's OpcDataType has many more members than these four, so OpcDataVariableNode&lt;T&gt;
    /// below can take only bool, int, double or string as T.
    /// </summary>
    public enum OpcDataType
    {
        Boolean,
        Int32,
        Double,
        String,
    }

    public static class OpcObjectTypes
    {
        public const string RootFolder = "i=84";
    }

    public sealed class OpcNamespace(string uri, int index)
    {
        public string Uri { get; } = uri;

        public int Index { get; } = index;

        public OpcName GetName(string value) => new(value, Index);
    }

    public sealed record OpcName(string Value, int NamespaceIndex);

    /// <summary>
    /// Identity is the client identity of a request, null for the server's own work.
    /// </summary>
    public class OpcContext(string identity = null)
    {
        public string Identity { get; } = identity;
    }

    public sealed class OpcReadVariableValueContext(string identity, IOpcNode node) : OpcContext(identity)
    {
        public IOpcNode Node { get; } = node;
    }

    public sealed class OpcWriteVariableValueContext(string identity, IOpcNode node) : OpcContext(identity)
    {
        public IOpcNode Node { get; } = node;
    }

    public sealed class OpcVariableValue<T>(T value, DateTime timestamp)
    {
        public T Value { get; } = value;

        public DateTime Timestamp { get; } = timestamp;
    }

    public interface IOpcNode
    {
        /// <summary>
        /// Here a node id is a plain string; in the SDK it is an OpcNodeId object.
        /// </summary>
        string Id { get; }
        string Name { get; }
        object Tag { get; set; }
        IOpcNode Child(OpcContext context, string name);
        IEnumerable<IOpcNode> Children(OpcContext context);
    }

    public abstract class OpcNode : IOpcNode
    {
        private readonly List<IOpcNode> _children = new();
        private readonly int _namespaceIndex;

        protected OpcNode(OpcName name)
        {
            Name = name.Value;
            _namespaceIndex = name.NamespaceIndex;
        }

        /// <summary>
        /// Creates the node as a child of parent.
        /// </summary>
        protected OpcNode(IOpcNode parent, string name)
        {
            Name = name;
            Parent = (OpcNode)parent;
            _namespaceIndex = Parent._namespaceIndex;
            lock (Parent._children)
                Parent._children.Add(this);
        }

        public string Id => Parent == null ? $"ns={_namespaceIndex};s={Name}" : Parent.Id + "/" + Name;

        public string Name { get; }

        public object Tag { get; set; }

        public string Description { get; set; }

        internal OpcNode Parent { get; private set; }

        public IOpcNode Child(OpcContext context, string name) => Children(context).FirstOrDefault(c => c.Name == name);

        public IEnumerable<IOpcNode> Children(OpcContext context)
        {
            lock (_children)
                return _children.ToList();
        }

        internal void Detach()
        {
            if (Parent != null)
                lock (Parent._children)
                    Parent._children.Remove(this);
            Parent = null;
        }
    }

    public class OpcFolderNode : OpcNode
    {
        public OpcFolderNode(OpcName name) : base(name) { }

        public OpcFolderNode(IOpcNode parent, string name) : base(parent, name) { }
    }

    /// <summary>
    /// A variable. Client reads and writes go through Read and Write, which call the read and write
    /// callbacks when they are set.
    /// </summary>
    public class OpcDataVariableNode : OpcNode
    {
        private object _value;

        protected OpcDataVariableNode(IOpcNode parent, string name, OpcDataType dataType, object value) : base(parent, name)
        {
            DataType = dataType;
            _value = value;
        }

        public OpcDataType DataType { get; }

        public object Value
        {
            get => _value;
            set
            {
                _value = value;
                Timestamp = DateTime.UtcNow;
                HasPendingChanges = true;
            }
        }

        public DateTime Timestamp { get; private set; } = DateTime.UtcNow;

        public OpcAccessLevel AccessLevel { get; set; } = OpcAccessLevel.CurrentReadOrWrite;

        /// <summary>
        /// The stand-in makes no difference between users: this is AccessLevel.
        /// </summary>
        public OpcAccessLevel UserAccessLevel => AccessLevel;

        public Func<OpcReadVariableValueContext, OpcVariableValue<object>, OpcVariableValue<object>> ReadVariableValueCallback { get; set; }

        public Func<OpcWriteVariableValueContext, OpcVariableValue<object>, OpcVariableValue<object>> WriteVariableValueCallback { get; set; }

        public bool HasPendingChanges { get; private set; }

        /// <summary>
        /// Publishes the changed value (there are no subscriptions here) and clears the pending flag.
        /// </summary>
        public void ApplyChanges(OpcContext context) => HasPendingChanges = false;

        internal OpcVariableValue<object> Read(string identity)
        {
            if (!UserAccessLevel.HasFlag(OpcAccessLevel.CurrentRead))
                throw new UnauthorizedAccessException("BadNotReadable");
            var value = new OpcVariableValue<object>(Value, Timestamp);
            return ReadVariableValueCallback?.Invoke(new OpcReadVariableValueContext(identity, this), value) ?? value;
        }

        internal void Write(string identity, object value)
        {
            if (!UserAccessLevel.HasFlag(OpcAccessLevel.CurrentWrite))
                throw new UnauthorizedAccessException("BadNotWritable");
            if (value?.GetType() != _value?.GetType())
                throw new InvalidCastException("BadTypeMismatch");
            var written = new OpcVariableValue<object>(value, DateTime.UtcNow);
            Value = (WriteVariableValueCallback?.Invoke(new OpcWriteVariableValueContext(identity, this), written) ?? written).Value;
        }
    }

    public class OpcDataVariableNode<T> : OpcDataVariableNode
    {
        /// <summary>
        /// The data type is found from T's type name, so any T other than bool, int, double or
        /// string makes Enum.Parse throw ArgumentException here. For example, float has the type
        /// name Single, which is not a member. The SDK accepts many more types.
        /// </summary>
        public OpcDataVariableNode(IOpcNode parent, string name, T value)
            : base(parent, name, Enum.Parse<OpcDataType>(typeof(T).Name), value) { }
    }
}
