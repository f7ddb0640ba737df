/*
 * Builds the SDS process branch of one device's OPC UA address space. The constructor creates a
 * folder under the given device folder. CreateSDSProcessNodes then creates thirteen variable nodes
 * beneath that folder and returns the folder. Each node's name is the device name followed by
 * "-SDS_" and a field name. Each node's Tag is a TagId built from the device name plus
 * Constants.SDSTagPostfix and the same field name, and OpcUAServer.OnNext compares that Tag with
 * incoming tag ids to decide which node receives a value.
 */
using DalneTec.Common;
using DalneTec.Common.Constant;
using Opc.UaFx;

namespace DalneTec.Communication.Opc
{
    internal class OpcUASDSProcessNode
    {
        /// <summary>
        /// Folder created in the constructor. Every node made by CreateSDSProcessNodes is given
        /// this folder as its parent, so returning it returns the whole branch.
        /// </summary>
        private readonly OpcFolderNode _rootNode;
        /// <summary>
        /// Prefix for both node names and tag ids. For example, device "Cam1" gives the node name
        /// "Cam1-SDS_TapNumber" and the tag group "Cam1" + Constants.SDSTagPostfix.
        /// </summary>
        private readonly string _deviceName;

        public OpcUASDSProcessNode(OpcFolderNode deviceFolderNode, string deviceName)
        {
            _deviceName = deviceName;
            // Passing deviceFolderNode as the parent attaches the new folder beneath the device's
            // folder in the Opc.UaFx node tree; its name comes from
            // OpcUAConstants.SDSProcessFolderNode.
            _rootNode = new OpcFolderNode(deviceFolderNode, OpcUAConstants.SDSProcessFolderNode);
        }

        /// <summary>
        /// Creates the nodes and returns the folder rather than the individual variables; the local
        /// variables are not kept because each node is already a child of _rootNode.
        /// </summary>
        public IOpcNode CreateSDSProcessNodes()
        {
            //Do Not Change the Names as we have to maintain the same OPCUA Node structure for the Device and to be in sync with other servers like LPS etc
            //These names are part of the logic used by older versions of Smelter-UI

            //SDS_Slag_Percentage
            var sdsSlagPercentageName = $"{_deviceName}-SDS_SlagPercentage";
            // Values start at default (0.0) until a tag with a matching TagId is written in;
            // CurrentRead lets clients read this measurement but not write it.
            var sDS_SlagPercentage = new OpcDataVariableNode<Double>(_rootNode, sdsSlagPercentageName, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "SlagPercentage"),
                AccessLevel = OpcAccessLevel.CurrentRead,
                Description = "Slag Percentage"
            };

            //SDS_Steel_Percentage
            var sdsSteelPercentageName = $"{_deviceName}-SDS_SteelPercentage";
            var sDS_SteelPercentage = new OpcDataVariableNode<Double>(_rootNode, sdsSteelPercentageName, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "SteelPercentage"),
                AccessLevel = OpcAccessLevel.CurrentRead,
                Description = "Steel Percentage"
            };

            //SDS_Steel_Temperature
            var sdsSteelTemperatureName = $"{_deviceName}-SDS_SteelTemperature";
            var sDS_SteelTemperature = new OpcDataVariableNode<Double>(_rootNode, sdsSteelTemperatureName, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "SteelTemperature"),
                AccessLevel = OpcAccessLevel.CurrentRead,
                Description = "Steel Temperature"
            };

            //SDS_Tap_Number
            var sdsTapNumberName = $"{_deviceName}-SDS_TapNumber";
            // This is the only Int32 node in the branch, so OpcUAServer.SetNodeValue reads its tag
            // with GetValue<int>; it is CurrentReadOrWrite, so clients may also write it.
            var sDS_TapNumber = new OpcDataVariableNode<Int32>(_rootNode, sdsTapNumberName, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "TapNumber"),
                AccessLevel = OpcAccessLevel.CurrentReadOrWrite,
                Description = "Tap Number"
            };

            //SDS_Tap_RunTime
            var sdsTapRunTimeName = $"{_deviceName}-SDS_TapRunTime";
            var sDS_TapRunTime = new OpcDataVariableNode<Double>(_rootNode, sdsTapRunTimeName, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "TapRunTime"),
                AccessLevel = OpcAccessLevel.CurrentRead,
                Description = "Tap RunTime"
            };

            //SDS_Tap_Temperature
            var sdsTapTemperatureName = $"{_deviceName}-SDS_TapTemperature";
            // Like the tap number, the tap temperature is writable by clients, while the slag,
            // steel and run-time values are read-only.
            var sDS_TapTemperature = new OpcDataVariableNode<Double>(_rootNode, sdsTapTemperatureName, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "TapTemperature"),
                AccessLevel = OpcAccessLevel.CurrentReadOrWrite,
                Description = "Tap Temperature"
            };

            //SDS_Total_Slag_Percentage
            var sdsTotalSlagPercentageName = $"{_deviceName}-SDS_TotalSlagPercentage";
            var sDS_TotalSlagPercentage = new OpcDataVariableNode<Double>(_rootNode, sdsTotalSlagPercentageName, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "TotalSlagPercentage"),
                AccessLevel = OpcAccessLevel.CurrentRead,
                Description = "Total Slag Percentage"
            };

            //SDS_Total_Steel_Percentage
            var sdsTotalSteelPercentageName = $"{_deviceName}-SDS_TotalSteelPercentage";
            var sDS_TotalSteelPercentage = new OpcDataVariableNode<Double>(_rootNode, sdsTotalSteelPercentageName, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "TotalSteelPercentage"),
                AccessLevel = OpcAccessLevel.CurrentRead,
                Description = "Total Steel Percentage"
            };

            //SDS_UserDataTag1
            var sdsUserDataTag1Name = $"{_deviceName}-SDS_UserDataTag1";
            // The five UserDataTag nodes differ only in their index: each is Double, read/write,
            // and tagged with field names UserDataTag1 to UserDataTag5.
            var sDS_UserDataTag1 = new OpcDataVariableNode<Double>(_rootNode, sdsUserDataTag1Name, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "UserDataTag1"),
                AccessLevel = OpcAccessLevel.CurrentReadOrWrite,
                Description = "SDS UserData Tag1"
            };

            //SDS_UserDataTag2
            var sdsUserDataTag2Name = $"{_deviceName}-SDS_UserDataTag2";
            var sDS_UserDataTag2 = new OpcDataVariableNode<Double>(_rootNode, sdsUserDataTag2Name, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "UserDataTag2"),
                AccessLevel = OpcAccessLevel.CurrentReadOrWrite,
                Description = "SDS UserData Tag2"
            };

            //SDS_UserDataTag3
            var sdsUserDataTag3Name = $"{_deviceName}-SDS_UserDataTag3";
            var sDS_UserDataTag3 = new OpcDataVariableNode<Double>(_rootNode, sdsUserDataTag3Name, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "UserDataTag3"),
                AccessLevel = OpcAccessLevel.CurrentReadOrWrite,
                Description = "SDS UserData Tag3"
            };

            //SDS_UserDataTag4
            var sdsUserDataTag4Name = $"{_deviceName}-SDS_UserDataTag4";
            var sDS_UserDataTag4 = new OpcDataVariableNode<Double>(_rootNode, sdsUserDataTag4Name, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "UserDataTag4"),
                AccessLevel = OpcAccessLevel.CurrentReadOrWrite,
                Description = "SDS UserData Tag4"
            };

            //SDS_UserDataTag5
            var sdsUserDataTag5Name = $"{_deviceName}-SDS_UserDataTag5";
            var sDS_UserDataTag5 = new OpcDataVariableNode<Double>(_rootNode, sdsUserDataTag5Name, default)
            {
                Tag = new TagId(_deviceName + Constants.SDSTagPostfix, "UserDataTag5"),
                AccessLevel = OpcAccessLevel.CurrentReadOrWrite,
                Description = "SDS UserData Tag5"
            };
            // The returned folder already holds all thirteen variables as children.
            return _rootNode;
        }
    }
}
