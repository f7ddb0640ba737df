/*
 * Builds the read-only status branch of one device in an OPC UA server address space. The
 * constructor creates a Status folder under the given device folder. CreateStatusNodes then fills
 * that folder with eight read-only variables and returns it: connection state, camera and
 * thermocouple temperature, frame rate, and ambient high/low alarm and warning flags. Each
 * variable is named as the device name, an underscore and a suffix, and its Tag is a TagId built
 * from the device name and that same suffix.
 */
using Opc.UaFx;

using DalneTec.Common;

namespace DalneTec.Communication.Opc
{
    internal class OpcUAStatusNode
    {
        /// <summary>
        /// Status folder for this device and the parent of every variable that CreateStatusNodes
        /// creates, so the variables reach the caller only through this folder.
        /// </summary>
        private readonly OpcFolderNode _rootNode;
        private readonly string _deviceName;

        public OpcUAStatusNode(OpcFolderNode deviceFolderNode, string deviceName)
        {
            _rootNode = new OpcFolderNode(deviceFolderNode, OpcUAConstants.StatusFolderNode);
            _deviceName = deviceName;
        }

        /// <summary>
        /// The local variables are not stored anywhere; they remain reachable only as children of
        /// _rootNode. Each call constructs another full set of variables under the same folder.
        /// </summary>
        public IOpcNode CreateStatusNodes()
        {
            // Boolean - Read-Only Node for IsConnected tag
            OpcDataVariableNode<bool> isConnected = new(_rootNode, _deviceName + "_IsConnected", false);
            // Example: for device name Cam1 the node name is Cam1_IsConnected and the Tag is
            // TagId(Cam1, IsConnected); the node name and the TagId suffix are written separately,
            // so renaming one does not rename the other.
            isConnected.Tag = new TagId(_deviceName, "IsConnected");
            // CurrentRead on its own lets clients read this value but not write it; the false
            // passed to the constructor is the starting value.
            isConnected.AccessLevel = OpcAccessLevel.CurrentRead;
            isConnected.Description = "Camera connection status";

            // Double - Read-Only Node for CameraTemperature tag
            OpcDataVariableNode<double> cameraTemperature = new(_rootNode, _deviceName + "_CameraTemperature", 0);
            cameraTemperature.Tag = new TagId(_deviceName, "CameraTemperature");
            cameraTemperature.AccessLevel = OpcAccessLevel.CurrentRead;
            cameraTemperature.Description = "Temperature of the camera";

            // Double - Read-Only Node for FrameRate tag
            OpcDataVariableNode<double> frameRate = new(_rootNode, _deviceName + "_FrameRate", 0);
            frameRate.Tag = new TagId(_deviceName, "FrameRate");
            frameRate.AccessLevel = OpcAccessLevel.CurrentRead;
            frameRate.Description = "Captured frame rate of the device";

            // Boolean - Read-Only Node for AmbientHighAlarm tag
            OpcDataVariableNode<bool> ambientHighAlarm = new(_rootNode, _deviceName + "_AmbientHighAlarm", false);
            ambientHighAlarm.Tag = new TagId(_deviceName, "AmbientHighAlarm");
            ambientHighAlarm.AccessLevel = OpcAccessLevel.CurrentRead;
            ambientHighAlarm.Description = "Ambient high alarm status value";

            // Boolean - Read-Only Node for AmbientHighWarning tag
            OpcDataVariableNode<bool> ambientHighWarning = new(_rootNode, _deviceName + "_AmbientHighWarning", false);
            ambientHighWarning.Tag = new TagId(_deviceName, "AmbientHighWarning");
            ambientHighWarning.AccessLevel = OpcAccessLevel.CurrentRead;
            ambientHighWarning.Description = "Ambient high warning status value";

            // Boolean - Read-Only Node for AmbientLowWarning tag
            OpcDataVariableNode<bool> ambientLowWarning = new(_rootNode, _deviceName + "_AmbientLowWarning", false);
            ambientLowWarning.Tag = new TagId(_deviceName, "AmbientLowWarning");
            ambientLowWarning.AccessLevel = OpcAccessLevel.CurrentRead;
            ambientLowWarning.Description = "Ambient low warning status value";

            // Boolean - Read-Only Node for AmbientLowAlarm tag
            OpcDataVariableNode<bool> ambientLowAlarm = new(_rootNode, _deviceName + "_AmbientLowAlarm", false);
            ambientLowAlarm.Tag = new TagId(_deviceName, "AmbientLowAlarm");
            ambientLowAlarm.AccessLevel = OpcAccessLevel.CurrentRead;
            ambientLowAlarm.Description = "Ambient low alarm status value";

            // Double - Read-Only Node for ThermocoupleTemperature
            OpcDataVariableNode<double> ThermocoupleTemperature = new(_rootNode, _deviceName + "_ThermocoupleTemperature", 0);
            ThermocoupleTemperature.Tag = new TagId(_deviceName, "ThermocoupleTemperature");
            ThermocoupleTemperature.AccessLevel = OpcAccessLevel.CurrentRead;
            ThermocoupleTemperature.Description = "Thermocouple/Tip Temperature";

            // Returns the folder, not the variables, so the caller attaches the whole Status
            // branch at once.
            return _rootNode;
        }
    }
}
