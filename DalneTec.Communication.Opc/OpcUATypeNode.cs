/*
 * Builds the Type folder under one device folder and adds a single read-only string variable for
 * the camera type, which starts as an empty string. The variable is named as the device name plus
 * _CameraType, and its Tag is TagId(device name, CameraType).
 */
using Opc.UaFx;

using DalneTec.Common;

namespace DalneTec.Communication.Opc
{
    internal class OpcUATypeNode
    {
        private readonly OpcFolderNode _rootNode;
        private readonly string _deviceName;

        public OpcUATypeNode(OpcFolderNode deviceFolderNode, string deviceName)
        {
            _rootNode = new OpcFolderNode(deviceFolderNode, OpcUAConstants.TypeFolderNode);
            _deviceName = deviceName;
        }

        public IOpcNode CreateTypeNodes()
        {
            // String - Read-Only Node for CameraType
            OpcDataVariableNode<string> cameraType = new(_rootNode, _deviceName + "_CameraType", "");
            cameraType.Tag = new TagId(_deviceName, "CameraType");
            cameraType.AccessLevel = OpcAccessLevel.CurrentRead;
            cameraType.Description = "Type of the camera";

            return _rootNode;
        }
    }
}
