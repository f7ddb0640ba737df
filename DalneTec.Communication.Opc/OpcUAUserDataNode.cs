/*
 * Publishes one user-defined data item as a client-writable OPC UA variable. The variable sits in
 * a folder named after the item, under the given device folder. The item's tag type chooses the
 * variable's value type, and the item's TagId supplies both the node name and the Tag.
 */
using System;

using Opc.UaFx;

using DalneTec.Common.Settings;

namespace DalneTec.Communication.Opc
{
    internal class OpcUAUserDataNode
    {
        private readonly OpcFolderNode _rootNode;
        private readonly UserDataItem _userDataItem;

        public OpcUAUserDataNode(OpcFolderNode deviceFolderNode, UserDataItem userDataItem)
        {
            _userDataItem = userDataItem;
            // The folder takes the item's Name rather than a constant, so two items with the same
            // Name under one device produce folders with the same name.
            _rootNode = new OpcFolderNode(deviceFolderNode, userDataItem.Name);
        }

        public IOpcNode CreateUserDataNodes()
        {
            // Number maps to a double starting at 0, String to a string starting empty, and Bool
            // to a bool starting false; any other tag type returns the folder with no variable.
            if (_userDataItem.TagType == Common.Enumerations.TypeOfTag.Number)
            {
                OpcDataVariableNode<Double> data = new(_rootNode, _userDataItem.TagId.ToString(), 0);
                data.Tag = _userDataItem.TagId;
                // Unlike the Status and Type variables, clients can both read and write these
                // values.
                data.AccessLevel = OpcAccessLevel.CurrentRead | OpcAccessLevel.CurrentWrite;
                data.Description = "UserData Tag";
            }
            else if (_userDataItem.TagType == Common.Enumerations.TypeOfTag.String)
            {
                OpcDataVariableNode<string> data = new(_rootNode, _userDataItem.TagId.ToString(), "");
                data.Tag = _userDataItem.TagId;
                data.AccessLevel = OpcAccessLevel.CurrentRead | OpcAccessLevel.CurrentWrite;
                data.Description = "UserData Tag";
            }
            else if (_userDataItem.TagType == Common.Enumerations.TypeOfTag.Bool)
            {
                OpcDataVariableNode<bool> data = new(_rootNode, _userDataItem.TagId.ToString(), false);
                data.Tag = _userDataItem.TagId;
                data.AccessLevel = OpcAccessLevel.CurrentRead | OpcAccessLevel.CurrentWrite;
                data.Description = "UserData Tag";
            }

            return _rootNode;
        }
    }
}
