/*
 * Holds compile-time strings for OPC UA address-space folder names and one processor name. The
 * Status and Type node builders take their folder names from here, so changing a value renames
 * that folder.
 */
namespace DalneTec.Communication.Opc
{
    public static class OpcUAConstants
    {
        public const string DevicesFolderNode = "Devices";
        public const string ApplicationFolderNode = "Application";

        public const string TypeFolderNode = "Type";
        public const string StatusFolderNode = "Status";
        public const string FrameFolderNode = "Frame";
        public const string RoisFolderNode = "Rois";

        public const string GlassBatchFolderNode = "GlassBatch";
        public const string ProcessorName = "GlassFurnaceBatch";

        public const string UserDataFolderNode = "UserData";
        public const string SDSProcessFolderNode = "SDSProcess";
    }
}
