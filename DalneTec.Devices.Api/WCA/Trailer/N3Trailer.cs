/*
 * Decodes a trailer record: six 32-bit header integers at offset+0 through +20, after which the
 * nested N2Trailer parses the rest from offset+24. Nothing is returned, so callers read the public
 * mN3Trailer field after the call.
 */
using System;

namespace DalneTec.Devices.Api.WCA.Trailer
{
    public class N3Trailer
    {
        public N3TrailerStruct mN3Trailer;
        public const short NUM_ERROR_CODES = 6;
        public const short NUM_ERROR_POS = 6;
        public const short NUM_CONTEXT_CODES = 6;
        public const short NUM_CNTRL_ZONES = 14;
        public const short NUM_ALARMS = 14;
        public const short NUM_ANLG_INPUTS = 8;
        public const short NUM_DIG_INPUTS = 8;
        public const short NUM_SAMPLES = 1000;
        public const short NUM_LOCAL_ZONES = 14;
        public const short LEN_PRODUCT_NAME = 50;
        public const short MAX_SLIP = 8;
        public const short MAX_KILLN_AX_SENSORS = 2;

        public N3Trailer()
        {
             mN3Trailer.n3TrailerStruct = 0;
             mN3Trailer.ErrorCode = 0;
             mN3Trailer.MillProcLines = 0;
             mN3Trailer.Lpu2Lines = 0;
             mN3Trailer.LengthInmm = 0;
             mN3Trailer.LengthInmsec = 0;
             // Created once here and reused by every GetDataFromBuffer call, which parses into it.
             mN3Trailer.n2Trailer = new N2Trailer();
       }

        public void GetDataFromBuffer(byte[] nDataBuffer, int len, int offset = 0)
        {
            // Temp Index
            int i = offset;

            // BitConverter reads the header in host byte order, 4 bytes per field.
            mN3Trailer.n3TrailerStruct = BitConverter.ToInt32(nDataBuffer, i);
            mN3Trailer.ErrorCode = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN3Trailer.MillProcLines = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN3Trailer.Lpu2Lines = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN3Trailer.LengthInmm = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN3Trailer.LengthInmsec = BitConverter.ToInt32(nDataBuffer, i += 4);

            // The nested parse gets the same buffer and len, with the index past the 24 header
            // bytes; for the default offset 0 it starts at byte 24.
            mN3Trailer.n2Trailer.GetDataFromBuffer(nDataBuffer, len, i += 4);
        }
    }
}
