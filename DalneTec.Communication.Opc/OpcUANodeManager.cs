/*
 * Publishes devices, regions of interest, a glass batch grid, user data and SDS process values as
 * an OPC UA address space, and keeps that space in step as items are added and removed. The server
 * framework calls CreateNodes to build the top folders. Each Add method has a helper class build a
 * subtree, adds it, hooks read or write callbacks by access level, and records every child in the
 * shared OpcUAPairConfiguration. Remove methods drop the subtree and the matching pairs. Errors in
 * the Add and Remove methods are logged and not thrown.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using Opc.UaFx;
using Opc.UaFx.Server;

namespace DalneTec.Communication.Opc;

public class OpcUANodeManager : OpcNodeManager
{
    /// <summary>
    /// Application folder under the devices folder. It holds the glass batch subtree, and the user
    /// data and SDS process removals search it.
    /// </summary>
    private OpcFolderNode? _applicationFolderNode;
    /// <summary>
    /// Shared registry of every variable published here; the read and write callbacks find nodes in
    /// it by Name.
    /// </summary>
    private readonly OpcUAPairConfiguration? _opcUAPairConfiguration;
    /// <summary>
    /// Fetched once from the service locator; client writes are applied to its tags.
    /// </summary>
    private readonly TagStore? _tagStore;
    private OpcFolderNode? _userDataFolderNode;
    /// <summary>
    /// Root folder of this manager, set in CreateNodes. Methods that check it do nothing while it
    /// is null, that is, before the server has built the nodes.
    /// </summary>
    private OpcFolderNode? _devicesFolderNode;

    /// <summary>
    /// The base constructor receives the namespace URI for the nodes. The service locator must
    /// already be configured, because the TagStore is resolved here rather than on each write.
    /// </summary>
    public OpcUANodeManager(OpcUAPairConfiguration opcUAPairConfiguration)
        : base("http://LandOpcUAServer/devices")
    {
        _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
        _opcUAPairConfiguration = opcUAPairConfiguration;
    }

    /// <summary>
    /// The framework calls this when it builds this manager's address space. The devices folder is
    /// linked under the server's root folder by the reference added here and is returned as the
    /// single top node. The user data and application folders become its children through their
    /// parent argument.
    /// </summary>
    protected override IEnumerable<IOpcNode> CreateNodes(OpcNodeReferenceCollection references)
    {
        _devicesFolderNode = new OpcFolderNode(DefaultNamespace.GetName(OpcUAConstants.DevicesFolderNode));
        references.Add(_devicesFolderNode, OpcObjectTypes.RootFolder);
        _userDataFolderNode = new OpcFolderNode(_devicesFolderNode, OpcUAConstants.UserDataFolderNode);
        _applicationFolderNode = new OpcFolderNode(_devicesFolderNode, OpcUAConstants.ApplicationFolderNode);
        AddNode(SystemContext, _applicationFolderNode);
        return new IOpcNode[] { _devicesFolderNode };
    }

    /// <summary>
    /// Creates a folder named deviceName under the devices folder and fills it with three subtrees:
    /// type, status and frame nodes. Each subtree is added first and then walked so that its
    /// children get callbacks and pairs. If an exception occurs partway, the parts added before it
    /// stay in the address space and in the pair list.
    /// </summary>
    internal void AddDeviceNode(string deviceName)
    {
        try
        {
            if (_devicesFolderNode == null)
            {
                return;
            }

            var context = SystemContext;
            var folderNode = new OpcFolderNode(_devicesFolderNode, deviceName);
            AddNode(context, folderNode);


            // Main Nodes(DeviceType) --------------------------------
            var mainNode = new OpcUATypeNode(folderNode, deviceName);
            // The helper returns the subtree root without publishing it; AddNode publishes it with
            // the system context.
            var typeNode = mainNode.CreateTypeNodes();
            AddNode(context, typeNode);
            foreach (var opcVariableNode in typeNode.Children(context))
            {
                var variableNode = opcVariableNode as OpcDataVariableNode;
                // The access level must match exactly. CurrentRead alone gets the read callback,
                // CurrentRead plus CurrentWrite gets only the write callback, and any other level,
                // such as CurrentWrite alone, gets neither. Every subtree below follows the same
                // rule.
                if (variableNode.UserAccessLevel == OpcAccessLevel.CurrentRead)
                {
                    variableNode.ReadVariableValueCallback = HandleReadVariableValue;
                }
                else if (variableNode.UserAccessLevel == (OpcAccessLevel.CurrentRead | OpcAccessLevel.CurrentWrite))
                {
                    variableNode.WriteVariableValueCallback = HandleWriteVariableValue;
                }

                // Every child is recorded whatever its access level, because the callbacks and the
                // pair removals find nodes only through these pairs.
                _opcUAPairConfiguration.AddOpcUAPair(new OpcUAPair(opcVariableNode));
            }


            // Status Nodes --------------------------------
            var statusNode = new OpcUAStatusNode(folderNode, deviceName);
            var systemNode = statusNode.CreateStatusNodes();
            AddNode(context, systemNode);
            foreach (var opcVariableNode in systemNode.Children(context))
            {
                var variableNode = opcVariableNode as OpcDataVariableNode;
                if (variableNode.UserAccessLevel == OpcAccessLevel.CurrentRead)
                {
                    variableNode.ReadVariableValueCallback = HandleReadVariableValue;
                }
                else if (variableNode.UserAccessLevel == (OpcAccessLevel.CurrentRead | OpcAccessLevel.CurrentWrite))
                {
                    variableNode.WriteVariableValueCallback = HandleWriteVariableValue;
                }

                _opcUAPairConfiguration.AddOpcUAPair(new OpcUAPair(opcVariableNode));
            }

            // Frame Nodes --------------------------------
            var frameNode = new OpcUAFrameNode(folderNode, deviceName);
            var frameNodes = frameNode.CreateFrameNodes();
            AddNode(context, frameNodes);
            foreach (var opcVariableNode in frameNodes.Children(context))
            {
                var variableNode = opcVariableNode as OpcDataVariableNode;
                if (variableNode.UserAccessLevel == OpcAccessLevel.CurrentRead)
                {
                    variableNode.ReadVariableValueCallback = HandleReadVariableValue;
                }
                else if (variableNode.UserAccessLevel == (OpcAccessLevel.CurrentRead | OpcAccessLevel.CurrentWrite))
                {
                    variableNode.WriteVariableValueCallback = HandleWriteVariableValue;
                }

                _opcUAPairConfiguration.AddOpcUAPair(new OpcUAPair(opcVariableNode));
            }
        }
        catch (Exception ex)
        {
            // The failure is logged with the method name and swallowed, so the caller gets no sign
            // that the device is incomplete.
            ErrorLogService.Error(GetType(), "Error in AddDeviceNode", ex, "AddDeviceNode");
        }
    }

    /// <summary>
    /// Removes the device folder, if one with that name is found under the devices folder, and then
    /// every pair whose TagId has deviceName as its TagName. The pairs are dropped even when
    /// SystemContext is null and no node is removed.
    /// </summary>
    internal void RemoveDeviceNode(string deviceName)
    {
        try
        {
            if (_devicesFolderNode == null)
            {
                return;
            }

            var context = SystemContext;
            if (context != null)
            {
                var node = _devicesFolderNode.Child(context, deviceName);
                if (node != null)
                {
                    RemoveNode(context, node);
                }
            }

            RemoveOpcUAPairs(deviceName);
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error in RemoveDeviceNode", ex, "RemoveDeviceNode");
        }
    }

    /// <summary>
    /// Adds an ROI subtree under the Rois folder of roi.DeviceName, creating that folder on first
    /// use. AddDeviceNode must have created the device folder first; otherwise the lookup fails and
    /// the error is logged.
    /// </summary>
    internal void AddRoiNode(RegionOfInterest roi)
    {
        try
        {
            if (_devicesFolderNode == null)
            {
                return;
            }

            var context = SystemContext;
            var roisFolderNode = GetRoisFolderNode(roi.DeviceName);
            var roiNode = new OpcUARoiNode(roisFolderNode, roi);
            var roiNodes = roiNode.CreateRoiNodes();
            AddNode(context, roiNodes);
            foreach (var opcVariableNode in roiNodes.Children(context))
            {
                var variableNode = opcVariableNode as OpcDataVariableNode;
                if (variableNode.UserAccessLevel == OpcAccessLevel.CurrentRead)
                {
                    variableNode.ReadVariableValueCallback = HandleReadVariableValue;
                }
                else if (variableNode.UserAccessLevel == (OpcAccessLevel.CurrentRead | OpcAccessLevel.CurrentWrite))
                {
                    variableNode.WriteVariableValueCallback = HandleWriteVariableValue;
                }

                _opcUAPairConfiguration.AddOpcUAPair(new OpcUAPair(opcVariableNode));
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error in AddRoiNode", ex, "AddRoiNode");
        }
    }

    /// <summary>
    /// The node is looked up by DisplayName, but pairs are dropped by the TagIds built from Name.
    /// </summary>
    internal void RemoveRoiNode(RegionOfInterest roi)
    {
        try
        {
            if (_devicesFolderNode == null)
            {
                return;
            }

            var context = SystemContext;
            // Unlike RemoveDeviceNode, this method keeps the pairs when SystemContext is null,
            // because the pair removal sits inside this check.
            if (context != null)
            {
                var deviceName = roi.DeviceName;
                var roisFolderNode = GetRoisFolderNode(deviceName);
                var node = roisFolderNode.Child(context, roi.DisplayName);
                if (node != null)
                {
                    RemoveNode(context, node);
                }

                RemoveOpcUAPairs(roi);
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error in RemoveRoiNode", ex, "RemoveRoiNode");
        }
    }

    /// <summary>
    /// Rebuilds the glass batch subtree for a grid of rowCount by colCount under the application
    /// folder.
    /// </summary>
    internal void AddGlassBatchNode(int rowCount, int colCount)
    {
        try
        {
            // Before the new grid is built, this clears the node found by
            // OpcUAConstants.GlassBatchFolderNode and the pairs whose TagName is
            // "GlassFurnaceBatch".
            RemoveGlassBatchNode("GlassFurnaceBatch");
            var context = SystemContext;
            var opcUaGlassBatchNode = new OpcUAGlassBatchNode(_applicationFolderNode, "GlassFurnaceBatch");
            var glassBatchNodes = opcUaGlassBatchNode.CreateGlassBatchNodes(rowCount, colCount);
            AddNode(context, glassBatchNodes);
            foreach (var opcVariableNode in glassBatchNodes.Children(context))
            {
                var variableNode = opcVariableNode as OpcDataVariableNode;
                if (variableNode.UserAccessLevel == OpcAccessLevel.CurrentRead)
                {
                    variableNode.ReadVariableValueCallback = HandleReadVariableValue;
                }
                else if (variableNode.UserAccessLevel == (OpcAccessLevel.CurrentRead | OpcAccessLevel.CurrentWrite))
                {
                    variableNode.WriteVariableValueCallback = HandleWriteVariableValue;
                }

                _opcUAPairConfiguration.AddOpcUAPair(new OpcUAPair(opcVariableNode));
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error in AddGlassBatchNode", ex, "AddGlassBatchNode");
        }
    }

    /// <summary>
    /// Returns early until both top folders exist, and removes the node and the pairs only when
    /// SystemContext is not null.
    /// </summary>
    private void RemoveGlassBatchNode(string deviceName)
    {
        try
        {
            if (_devicesFolderNode == null)
            {
                return;
            }

            if (_applicationFolderNode == null)
            {
                return;
            }

            var context = SystemContext;
            if (context != null)
            {
                var glassBatchNode = _applicationFolderNode.Child(context, OpcUAConstants.GlassBatchFolderNode);
                if (glassBatchNode != null)
                {
                    RemoveNode(context, glassBatchNode);
                }

                RemoveOpcUAPairs(deviceName);
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error in RemoveGlassBatchNode", ex, "RemoveGlassBatchNode");
        }
    }

    /// <summary>
    /// Adds the subtree for one user data item under the user data folder, wired the same way as
    /// the other Add methods.
    /// </summary>
    internal void AddUserDataTagsNode(UserDataItem userDataItem)
    {
        try
        {
            var context = SystemContext;
            var opcUaUserDataNode = new OpcUAUserDataNode(_userDataFolderNode, userDataItem);
            var userDataNodes = opcUaUserDataNode.CreateUserDataNodes();
            AddNode(context, userDataNodes);
            foreach (var opcVariableNode in userDataNodes.Children(context))
            {
                var variableNode = opcVariableNode as OpcDataVariableNode;
                if (variableNode.UserAccessLevel == OpcAccessLevel.CurrentRead)
                {
                    variableNode.ReadVariableValueCallback = HandleReadVariableValue;
                }
                else if (variableNode.UserAccessLevel == (OpcAccessLevel.CurrentRead | OpcAccessLevel.CurrentWrite))
                {
                    variableNode.WriteVariableValueCallback = HandleWriteVariableValue;
                }

                _opcUAPairConfiguration.AddOpcUAPair(new OpcUAPair(opcVariableNode));
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error in AddUserDataTagsNode", ex, "AddUserDataTagsNode");
        }
    }

    /// <summary>
    /// Removes the node named OpcUAConstants.UserDataFolderNode under the application folder, then
    /// only the pairs whose TagId equals userDataItem.TagId.
    /// </summary>
    internal void RemoveUserDataTagsNode(UserDataItem userDataItem)
    {
        try
        {
            if (_devicesFolderNode == null)
            {
                return;
            }

            var context = SystemContext;
            if (context != null)
            {
                var userData = _applicationFolderNode.Child(context, OpcUAConstants.UserDataFolderNode);
                if (userData != null)
                {
                    RemoveNode(context, userData);
                }

                RemoveOpcUAPairs(userDataItem);
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error in RemoveUserDataTagsNode", ex, "RemoveUserDataTagsNode");
        }
    }

    /// <summary>
    /// Adds the SDS process subtree for deviceName directly under the devices folder.
    /// </summary>
    internal void AddSDSProcessNode(string deviceName)
    {
        try
        {
            var context = SystemContext;
            var opcUaSdsProcessNode = new OpcUASDSProcessNode(_devicesFolderNode, deviceName);
            var sdsProcessNodes = opcUaSdsProcessNode.CreateSDSProcessNodes();
            AddNode(context, sdsProcessNodes);
            foreach (var opcVariableNode in sdsProcessNodes.Children(context))
            {
                var variableNode = opcVariableNode as OpcDataVariableNode;
                if (variableNode.UserAccessLevel == OpcAccessLevel.CurrentRead)
                {
                    variableNode.ReadVariableValueCallback = HandleReadVariableValue;
                }
                else if (variableNode.UserAccessLevel == (OpcAccessLevel.CurrentRead | OpcAccessLevel.CurrentWrite))
                {
                    variableNode.WriteVariableValueCallback = HandleWriteVariableValue;
                }

                _opcUAPairConfiguration.AddOpcUAPair(new OpcUAPair(opcVariableNode));
            }
        }
        catch (Exception exception)
        {
            ErrorLogService.Error(GetType(), "Error in AddSDSProcessNode", exception, "AddSDSProcessNode");
        }
    }

    /// <summary>
    /// Removes the node named OpcUAConstants.SDSProcessFolderNode under the application folder,
    /// then every pair whose TagName is deviceName.
    /// </summary>
    internal void RemoveSDSProcessNode(string deviceName)
    {
        try
        {
            if (_devicesFolderNode == null)
            {
                return;
            }

            var context = SystemContext;
            if (context != null)
            {
                var node = _applicationFolderNode.Child(context, OpcUAConstants.SDSProcessFolderNode);
                if (node != null)
                {
                    RemoveNode(context, node);
                }

                RemoveOpcUAPairs(deviceName);
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error in RemoveSDSProcessNode", ex, "RemoveSDSProcessNode");
        }
    }

    /// <summary>
    /// Returns the Rois folder of the named device, creating and publishing it on first use so that
    /// all ROIs of a device share one folder. The device folder must already exist.
    /// </summary>
    private OpcFolderNode? GetRoisFolderNode(string deviceName)
    {
        var context = SystemContext;
        var deviceNode = _devicesFolderNode.Child(context, deviceName);
        var roisNode = deviceNode.Child(context, OpcUAConstants.RoisFolderNode);
        if (roisNode == null)
        {
            roisNode = new OpcFolderNode(deviceNode, OpcUAConstants.RoisFolderNode);
            AddNode(context, roisNode);
        }

        return roisNode as OpcFolderNode;
    }

    /// <summary>
    /// Finds the first recorded pair whose node Name equals the requested node's Name and returns
    /// that node's current Value, stamped with the current UTC time. When context.Identity is null,
    /// the incoming value is returned unchanged.
    /// </summary>
    private OpcVariableValue<object> HandleReadVariableValue(OpcReadVariableValueContext context,
        OpcVariableValue<object> value)
    {
        if (context.Identity != null)
        {
            var node = _opcUAPairConfiguration.OpcUAPairs.FirstOrDefault(x =>
                    x.IOpcNode.Name == context.Node.Name)?.IOpcNode as OpcDataVariableNode;
            return new OpcVariableValue<object>(node.Value, DateTime.UtcNow);
        }

        return value;
    }

    /// <summary>
    /// Applies a client write to the tag behind the node. The pair is found by node Name, and its
    /// node's Tag is cast to TagId and looked up in the TagStore.
    /// </summary>
    private OpcVariableValue<object> HandleWriteVariableValue(OpcWriteVariableValueContext context,
        OpcVariableValue<object> value)
    {
        if (context.Identity != null)
        {
            var opcUAPair = _opcUAPairConfiguration.OpcUAPairs.FirstOrDefault(x =>
                x.IOpcNode.Name == context.Node.Name);
            var tag = _tagStore.GetTag((Common.TagId)opcUAPair.IOpcNode.Tag);
            if (tag != null)
            {
                // Values of type double, bool and int are set as received. For TimedDouble, a
                // write of 21.5 becomes a TimedDouble holding 21.5, the local time, true, the
                // tag's DataContext and null. Tags of other types are not set but are still
                // notified.
                if (tag.DataType == typeof(double) || tag.DataType == typeof(bool) || tag.DataType == typeof(int))
                {
                    tag.SetValue(value.Value);
                }
                else if (tag.DataType == typeof(TimedDouble))
                {
                    tag.SetValue(new TimedDouble((double)value.Value, DateTime.Now, true, tag.DataContext, null));
                }

                // Listeners are notified after every write that found a tag, whether or not its
                // value was set.
                _tagStore.NotifyTagChanged(tag);
            }

            // The written value is echoed back with a UTC timestamp, even when no tag was found.
            return new OpcVariableValue<object>(value.Value, DateTime.UtcNow);
        }

        return value;
    }

    /// <summary>
    /// Drops every pair whose TagId has the given TagName; the device, glass batch and SDS process
    /// removals use it.
    /// </summary>
    private void RemoveOpcUAPairs(string deviceName)
    {
        // ToList fixes the matches before any removal. Each RemoveOpcUAPair call takes the lock on
        // its own, so the batch is not atomic against concurrent adds.
        foreach (var item in _opcUAPairConfiguration.OpcUAPairs
                     .Where(x => (x.IOpcNode.Tag as Common.TagId).TagName == deviceName).ToList())
        {
            _opcUAPairConfiguration.RemoveOpcUAPair(item);
        }
    }

    private void RemoveOpcUAPairs(RegionOfInterest roi)
    {
        // Matches the TagIds of this ROI's own variables, so the pairs of "R10" or "R11" stay.
        var roiTagIds = new[] { roi.MaxTagId, roi.MeanTagId, roi.MinTagId, roi.HighAlarmTagId, roi.HighWarningTagId, roi.LowWarningTagId, roi.LowAlarmTagId };
        foreach (var item in _opcUAPairConfiguration.OpcUAPairs
                     .Where(x => roiTagIds.Contains(x.IOpcNode.Tag as Common.TagId)).ToList())
        {
            _opcUAPairConfiguration.RemoveOpcUAPair(item);
        }
    }

    /// <summary>
    /// Drops only the pairs whose TagId equals the item's TagId.
    /// </summary>
    private void RemoveOpcUAPairs(UserDataItem userDataItem)
    {
        foreach (var item in _opcUAPairConfiguration.OpcUAPairs
                     .Where(x => userDataItem.TagId.Equals(x.IOpcNode.Tag as Common.TagId)).ToList())
        {
            _opcUAPairConfiguration.RemoveOpcUAPair(item);
        }
    }
}
