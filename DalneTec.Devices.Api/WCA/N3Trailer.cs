/*
 * Decodes the outermost trailer record: six 4-byte integers, then the N2Trailer layout starting 24
 * bytes after the given offset. Nothing is returned. Callers read the results from the public
 * mN3Trailer field and the N2Trailer object it holds, whose own mN2Trailer field carries the
 * nested values.
 */
using System;

namespace DalneTec.Devices.Api.WCA
{
    public class N3Trailer
    {
        //Subrecord declarations
        public const short NUM_ERROR_CODES          = 6;
        public const short NUM_ERROR_POS            = 6;
        public const short NUM_CONTEXT_CODES        = 6;
        public const short NUM_CNTRL_ZONES          = 14;
        public const short NUM_ALARMS               = 14;
        public const short NUM_ANLG_INPUTS          = 8;
        public const short NUM_DIG_INPUTS           = 8;
        public const short NUM_SAMPLES              = 1000;
        public const short NUM_LOCAL_ZONES          = 14;
        public const short LEN_PRODUCT_NAME         = 50;
        public const short MAX_SLIP                 = 8;     
        public const short MAX_KILLN_AX_SENSORS = 2;


        //DataStruct N3Trailer
        public N3TrailerStruct mN3Trailer;

        public N3Trailer()
        {
            mN3Trailer.n3TrailerStruct = 0;
            mN3Trailer.ErrorCode = 0;
            mN3Trailer.MillProcLines = 0;
            mN3Trailer.Lpu2Lines = 0;
            mN3Trailer.LengthInmm = 0;
            mN3Trailer.LengthInmsec = 0;
            // The nested trailer must exist before GetDataFromBuffer runs, because that method
            // parses into it rather than replacing it.
            mN3Trailer.n2Trailer = new N2Trailer();
        }

        /// <summary>
        /// For offset 0 the nested trailer begins at byte 24 and its last field at 24 + 15584 =
        /// 15608. The buffer therefore needs at least 15612 bytes, or a read throws, and the fields
        /// read before the failure keep their new values.
        /// </summary>
        public void GetDataFromBuffer(byte[] nDataBuffer, int len, int offset = 0)
        {
            var baseOffset = offset;
            //----------------------
            // Get N3 Data Structure
            //----------------------
            mN3Trailer.n3TrailerStruct = BitConverter.ToInt32(nDataBuffer, baseOffset); // n3TrailerStruct
            mN3Trailer.ErrorCode = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// ErrorCode
            mN3Trailer.MillProcLines = BitConverter.ToInt32(nDataBuffer, baseOffset += 4); // MillProcLines
            mN3Trailer.Lpu2Lines = BitConverter.ToInt32(nDataBuffer, baseOffset += 4); // Lpu2Lines                        
            mN3Trailer.LengthInmm = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// LengthInmm
            mN3Trailer.LengthInmsec = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// LengthInmsec
            mN3Trailer.n2Trailer.GetDataFromBuffer(nDataBuffer, len, baseOffset += 4);
        }
    }
}
