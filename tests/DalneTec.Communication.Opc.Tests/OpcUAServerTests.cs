/*
 * Starts the OPC UA node manager on the server directly and then connects a real client to it. The
 * test adds a device node, the glass batch, an SDS process and user-data nodes, and reads each one
 * back. It then checks three things: a read-only node refuses a write, a write to a user-data node
 * reaches its tag in the store, and removing one user-data node leaves another whose name starts
 * the same. The tags and the global service locator are set up before the manager is made, and the
 * nodes are added after the server starts.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using Opc.UaFx.Client;
using Opc.UaFx.Server;
using Xunit;

namespace DalneTec.Communication.Opc.Tests;

public class OpcUAServerTests
{
    /// <summary>
    /// Gives, for each service request, the first object passed in that is an instance of the
    /// requested type, so a lookup of the tag store's type finds the store given here; for a type
    /// none of them match, DoGetInstance gives null.
    /// </summary>
    private sealed class Locator(params object[] services) : ServiceLocatorImplBase
    {
        protected override object DoGetInstance(Type serviceType, string key) => services.FirstOrDefault(serviceType.IsInstanceOfType);
        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => services.Where(serviceType.IsInstanceOfType);
    }

    // OpcUAServer loads GlassFurnaceSettings (WPF Rect and Point) while it publishes its nodes, and a
    // device's RoiConfiguration holds a WPF Color: here its node manager is started on the stand-in
    // server directly with the nodes the server adds for a device, the glass batch, SDS and user data.
    [Fact]
    public void PublishedNodesAnswerClientsAndWritesReachTheirTags()
    {
        var store = new TagStore();
        var level = new UserDataItem { Name = "Level", TagType = TypeOfTag.Number };
        var level2 = new UserDataItem { Name = "Level2", TagType = TypeOfTag.Number };
        // Both tags take values from 0 to 100 with ReadWrite access, which is why the client's
        // writes of 12.5 and 7.5 below are accepted.
        new TagCreator(store).AddTag(level.TagId, "Level", 0.0, 0.0, 100.0, TagAccess.ReadWrite, null, TagStatus.DataTag, true, true);
        new TagCreator(store).AddTag(level2.TagId, "Level2", 0.0, 0.0, 100.0, TagAccess.ReadWrite, null, TagStatus.DataTag, true, true);
        // The locator is process-wide, so it is set before the node manager is made and the nodes
        // are added, and any lookup they make finds this store.
        ServiceLocator.SetLocatorProvider(() => new Locator(store));
        var manager = new OpcUANodeManager(new OpcUAPairConfiguration());
        const string url = "opc.tcp://127.0.0.1:0/LandOpcUAServer";
        using var server = new OpcServer(url, manager);
        server.Start();
        manager.AddDeviceNode("Cam1");
        manager.AddGlassBatchNode(2, 3);
        manager.AddSDSProcessNode("Cam1");
        manager.AddUserDataTagsNode(level);
        using var client = new OpcClient(url);
        client.Connect();

        // Each id is namespace 2 with a string path under Devices/; the glass batch node added
        // with 2 and 3 is read back as cell R02C03, and the SDS node is named after Cam1 with a
        // -SDS suffix.
        foreach (var node in new[] { "Cam1/Type/Cam1_CameraType", "Cam1/Status/Cam1_IsConnected", "Cam1/Frame/Cam1_FrameMax",
                     "Application/GlassBatch/GlassFurnaceBatch_CellR02C03BatchPercent", "SDSProcess/Cam1-SDS_TapNumber" })
            Assert.True(client.ReadNode("ns=2;s=Devices/" + node).Status.IsGood, node);
        // FrameMax does not take client writes, so the status comes back bad.
        Assert.False(client.WriteNode("ns=2;s=Devices/Cam1/Frame/Cam1_FrameMax", 5.0).IsGood);
        var levelNode = "ns=2;s=Devices/UserData/Level/" + level.TagId;
        // The write must reach the TagStore itself, and then read back through the node as the
        // same value.
        Assert.True(client.WriteNode(levelNode, 12.5).IsGood);
        Assert.Equal(12.5, store.ReadTagValue<double>(level.TagId));
        Assert.Equal(12.5, client.ReadNode(levelNode).Value);

        // Removing "Level" leaves "Level2", whose name contains it.
        manager.AddUserDataTagsNode(level2);
        manager.RemoveUserDataTagsNode(level);
        // A good write and its value in the store show that Level2's node and its link to the tag
        // are still in place after the removal.
        Assert.True(client.WriteNode("ns=2;s=Devices/UserData/Level2/" + level2.TagId, 7.5).IsGood);
        Assert.Equal(7.5, store.ReadTagValue<double>(level2.TagId));
    }
}
