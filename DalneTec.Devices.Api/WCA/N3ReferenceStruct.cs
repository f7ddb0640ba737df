namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    /// N3 reference struct for productnumber, passinfo, linenumber.
    /// </summary>
    public struct N3ReferenceStruct
    {
        public uint ProductNumber;
        public uint PassInfo;
        /// <summary>
        /// LineNumber is signed, unlike the product and pass fields.
        /// </summary>
        public int LineNumber;
    }
}
