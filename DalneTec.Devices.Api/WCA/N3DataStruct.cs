/*
 * Holds one N3 data record: status, a line number, two N3ReferenceStruct values each paired with
 * its own RefValid field, and an N2LineData field.
 */
namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    /// struct for N3Data elements.
    /// </summary>
    public struct N3DataStruct
    {
        public int n3DataStruct;
        public int ErrorCode;
        public int LineNumber;
        public uint RefValid;
        public N3ReferenceStruct ReferenceLines;
        public uint RefValidFw;
        public N3ReferenceStruct ReferenceLinesFw;
        public N2LineData n2Data;
    }
}
