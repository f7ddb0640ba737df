/*
 * Decodes an N3 header made of three 4-byte integers followed by a full N2 header 12 bytes later.
 * N2Header parses that N2 part, and the result is stored in mN3Header.n2Header, so the buffer
 * needs offset + 12 + 1168 bytes.
 */
using System;

namespace DalneTec.Devices.Api.WCA.Header
{
    public class N3Header
    {
        public N3HeaderStruct mN3Header;

        public N3Header()
        {
            mN3Header.n3HeaderStruct = 0;
            mN3Header.ErrorCode = 0;
            mN3Header.MaxSamples = 0;

            // Takes the struct from a newly constructed N2Header, so the nested header starts with
            // empty strings rather than nulls.
            mN3Header.n2Header = new N2Header().mN2Header;
        }

        public void GetDataFromBuffer(byte[] nDataBuffer, int len ,int offset = 0)
        {
            var c = offset;

            mN3Header.n3HeaderStruct = BitConverter.ToInt32(nDataBuffer, c);
            mN3Header.ErrorCode = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN3Header.MaxSamples = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));

            var n2Header = new N2Header();
            // The cursor is advanced past MaxSamples inside the argument, so the N2 header begins
            // at offset+12.
            n2Header.GetDataFromBuffer(nDataBuffer, len, c += sizeof(Int32));
            mN3Header.n2Header = n2Header.mN2Header;
        }
    }
}
