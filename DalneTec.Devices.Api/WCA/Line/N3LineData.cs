/*
 * Decodes an N3 line record: eleven 4-byte values, including LineNumber and two reference-line
 * triples preceded by RefValid and RefValidFw, followed by an N2 line record. The N2LineData held
 * in n2Data parses that N2 part from offset+44.
 */
using System;

namespace DalneTec.Devices.Api.WCA.Line
{
    public class N3LineData
    {
        public N3DataStruct mN3Data;

        /// <summary>
        /// This N2LineData must be created here, because GetDataFromBuffer calls into n2Data
        /// directly.
        /// </summary>
        public N3LineData()
        {
            mN3Data.n3DataStruct = 0;
            mN3Data.ErrorCode = 0;
            mN3Data.LineNumber = 0;
            mN3Data.RefValid = 0;
            mN3Data.ReferenceLines.ProductNumber = 0;
            mN3Data.ReferenceLines.PassInfo = 0;
            mN3Data.ReferenceLines.LineNumber = 0;
            mN3Data.RefValidFw = 0;
            mN3Data.ReferenceLinesFw.ProductNumber = 0;
            mN3Data.ReferenceLinesFw.PassInfo = 0;
            mN3Data.ReferenceLinesFw.LineNumber = 0;

            mN3Data.n2Data = new N2LineData();
        }

        /// <summary>
        /// With the default offset the record starts at the first byte of the buffer. The buffer
        /// must reach past offset + 44 + 372 plus the length of the N1 record.
        /// </summary>
        public N3DataStruct GetDataFromBuffer(byte[] nDataBuffer, int len ,int offset = 0)
        {
            var c = offset;

            mN3Data.n3DataStruct = BitConverter.ToInt32(nDataBuffer, c);
            mN3Data.ErrorCode = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN3Data.LineNumber = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            // RefValid and the three ReferenceLines fields occupy offset+12 to +27. RefValidFw and
            // ReferenceLinesFw repeat the same layout at +28 to +43.
            mN3Data.RefValid = BitConverter.ToUInt32(nDataBuffer, c += sizeof(Int32));
            mN3Data.ReferenceLines.ProductNumber = BitConverter.ToUInt32(nDataBuffer, c += sizeof(Int32));
            mN3Data.ReferenceLines.PassInfo = BitConverter.ToUInt32(nDataBuffer, c += sizeof(Int32));
            mN3Data.ReferenceLines.LineNumber = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN3Data.RefValidFw = BitConverter.ToUInt32(nDataBuffer, c += sizeof(Int32));
            mN3Data.ReferenceLinesFw.ProductNumber = BitConverter.ToUInt32(nDataBuffer, c += sizeof(Int32));
            mN3Data.ReferenceLinesFw.PassInfo = BitConverter.ToUInt32(nDataBuffer, c += sizeof(Int32));
            mN3Data.ReferenceLinesFw.LineNumber = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));

            // The nested parser fills n2Data's own struct in place, so its values are read through
            // n2Data and the value it returns is not needed here.
            mN3Data.n2Data.GetDataFromBuffer(nDataBuffer, len, (c += sizeof(Int32)));

            // The returned struct holds the same n2Data object, which later calls refill.
            return mN3Data;
        }
    }
}
