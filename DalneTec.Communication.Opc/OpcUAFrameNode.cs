/*
 * Builds a folder of read-only OPC UA variables under a device's folder that carry one frame's
 * temperature statistics (max, mean, min) and four high/low alarm and warning flags. The
 * constructor creates the folder, and CreateFrameNodes then adds the seven variables to it and
 * returns the folder. Each variable's node name is the device name, an underscore and the signal
 * name, and its Tag pairs the device name with the bare signal name.
 */
using DalneTec.Common;

using Opc.UaFx;

namespace DalneTec.Communication.Opc
{
    internal class OpcUAFrameNode
    {
        private readonly OpcFolderNode _rootNode;
        private readonly string _deviceName;

        public OpcUAFrameNode(OpcFolderNode deviceFolderNode, string deviceName)
        {
            // Passing the device folder as parent places this folder beneath it, so every variable
            // created later sits in the device's subtree.
            this._rootNode = new OpcFolderNode(deviceFolderNode, OpcUAConstants.FrameFolderNode);
            _deviceName = deviceName;
        }

        /// <summary>
        /// The variables are not kept in fields or returned one by one; they are reachable only as
        /// children of the returned folder.
        /// </summary>
        public IOpcNode CreateFrameNodes()
        {
            // Example: for device name "Cam1" this node is named "Cam1_FrameMax" with Tag ("Cam1",
            // "FrameMax"), and its value starts at 0.
            OpcDataVariableNode<double> opcVariableMax = new OpcDataVariableNode<double>(_rootNode, _deviceName + "_" + "FrameMax", 0);
            opcVariableMax.Tag = new TagId(_deviceName, "FrameMax");
            // CurrentRead lets clients read the value but not write it.
            opcVariableMax.AccessLevel = OpcAccessLevel.CurrentRead;
            opcVariableMax.Description = "Current frame maximum temperature";

            OpcDataVariableNode<double> opcVariableMean = new OpcDataVariableNode<double>(_rootNode, _deviceName + "_" + "FrameMean", 0);
            opcVariableMean.Tag = new TagId(_deviceName, "FrameMean");
            opcVariableMean.AccessLevel = OpcAccessLevel.CurrentRead;
            opcVariableMean.Description = "Current frame mean temperature";

            OpcDataVariableNode<double> opcVariableMin = new OpcDataVariableNode<double>(_rootNode, _deviceName + "_" + "FrameMin", 0);
            opcVariableMin.Tag = new TagId(_deviceName, "FrameMin");
            opcVariableMin.AccessLevel = OpcAccessLevel.CurrentRead;
            opcVariableMin.Description = "Current frame minimum temperature";

            // The four status flags are booleans that start as false.
            OpcDataVariableNode<bool> opcVariableHighAlarm = new OpcDataVariableNode<bool>(_rootNode, _deviceName + "_" + "FrameHighAlarm", false);
            opcVariableHighAlarm.Tag = new TagId(_deviceName, "FrameHighAlarm");
            opcVariableHighAlarm.AccessLevel = OpcAccessLevel.CurrentRead;
            opcVariableHighAlarm.Description = "Frame high alarm status value";

            OpcDataVariableNode<bool> opcVariableHighWarning = new OpcDataVariableNode<bool>(_rootNode, _deviceName + "_" + "FrameHighWarning", false);
            opcVariableHighWarning.Tag = new TagId(_deviceName, "FrameHighWarning");
            opcVariableHighWarning.AccessLevel = OpcAccessLevel.CurrentRead;
            opcVariableHighWarning.Description = "Frame high warning status value";

            OpcDataVariableNode<bool> opcVariableLowWarning = new OpcDataVariableNode<bool>(_rootNode, _deviceName + "_" + "FrameLowWarning", false);
            opcVariableLowWarning.Tag = new TagId(_deviceName, "FrameLowWarning");
            opcVariableLowWarning.AccessLevel = OpcAccessLevel.CurrentRead;
            opcVariableLowWarning.Description = "Frame low warning status value";

            OpcDataVariableNode<bool> opcVariableLowAlarm = new OpcDataVariableNode<bool>(_rootNode, _deviceName + "_" + "FrameLowAlarm", false);
            opcVariableLowAlarm.Tag = new TagId(_deviceName, "FrameLowAlarm");
            opcVariableLowAlarm.AccessLevel = OpcAccessLevel.CurrentRead;
            opcVariableLowAlarm.Description = "Frame low alarm status value";
            return _rootNode;
        }
    }
}
