namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    /// single value N3 trailer struct elements.
    /// </summary>
    public struct N3TrailerStruct
    {
        public int n3TrailerStruct;
        public int ErrorCode;
        /// <summary>
        /// Line counts and the product length in mm and ms are added on top of the wrapped N2
        /// trailer.
        /// </summary>
        public int MillProcLines;
        public int Lpu2Lines;
        public int LengthInmm;
        public int LengthInmsec;
        public N2Trailer n2Trailer;
    }
}
