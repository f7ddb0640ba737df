namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    ///  struct for N3Header elements.
    /// </summary>
    public struct N3HeaderStruct
    {
        public int n3HeaderStruct;
        public int ErrorCode;
        /// <summary>
        /// MaxSamples is added on top of the wrapped N2 header.
        /// </summary>
        public int MaxSamples;
        public N2Header n2Header;
    }
}
