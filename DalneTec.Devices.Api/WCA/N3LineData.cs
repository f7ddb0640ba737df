/*
 * Decodes the outermost line record: an 11-integer header made of the struct tag, error code and
 * line number, then the RefValid/ReferenceLines group and the RefValidFw/ReferenceLinesFw group.
 * It then passes the rest of the buffer to the nested N2LineData parser, which in turn hands the
 * remainder to N1LineData. The offset defaults to 0, so a whole record buffer can be passed
 * directly.
 */
using System;

namespace DalneTec.Devices.Api.WCA
{
    public class N3LineData
    {
        //DataStruct N3Line
        public N3DataStruct mN3Data;

        public N3LineData()
        {
            mN3Data.n3DataStruct = 0;
            mN3Data.ErrorCode = 0;
            mN3Data.LineNumber = 0;
            mN3Data.RefValid = (uint)0;
            mN3Data.ReferenceLines.ProductNumber = (uint)0;
            mN3Data.ReferenceLines.PassInfo = (uint)0;
            mN3Data.ReferenceLines.LineNumber = 0;

            mN3Data.RefValidFw = (uint)0;
            mN3Data.ReferenceLinesFw.ProductNumber = (uint)0;
            mN3Data.ReferenceLinesFw.PassInfo = (uint)0;
            mN3Data.ReferenceLinesFw.LineNumber = 0;

            // The nested parser is created once, and every parse reuses it and its arrays.
            mN3Data.n2Data = new N2LineData();
        }

        /// <summary>
        /// With offset O, the header covers O to O + 43, the N2 fields start at O + 44 and the N1
        /// part starts at O + 416. The returned record shares the nested parser instance with this
        /// object, so a later parse changes what earlier callers see through it.
        /// </summary>
        public N3DataStruct GetDataFromBuffer(byte[] nDataBuffer, int len, int offset = 0)
        {
            var baseOffset = offset;
            //----------------------
            // Get N3 Data Structure
            //----------------------
            mN3Data.n3DataStruct = BitConverter.ToInt32(nDataBuffer, baseOffset);// n3DataStruct
            mN3Data.ErrorCode = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// ErrorCode
            mN3Data.LineNumber = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// LineNumber                        
            mN3Data.RefValid = BitConverter.ToUInt32(nDataBuffer, baseOffset += 4);// RefValid
            mN3Data.ReferenceLines.ProductNumber = BitConverter.ToUInt32(nDataBuffer, baseOffset += 4);// ReferenceLines.ProductNumber
            mN3Data.ReferenceLines.PassInfo = BitConverter.ToUInt32(nDataBuffer, baseOffset += 4);// ReferenceLines.PassInfo
            mN3Data.ReferenceLines.LineNumber = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// ReferenceLines.LineNumber

            mN3Data.RefValidFw = BitConverter.ToUInt32(nDataBuffer, baseOffset += 4);// RefValidFw
            mN3Data.ReferenceLinesFw.ProductNumber = BitConverter.ToUInt32(nDataBuffer, baseOffset += 4);// ReferenceLinesFw.ProductNumber
            mN3Data.ReferenceLinesFw.PassInfo = BitConverter.ToUInt32(nDataBuffer, baseOffset += 4);// ReferenceLinesFw.PassInfo
            mN3Data.ReferenceLinesFw.LineNumber = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// ReferenceLinesFw.LineNumber

            mN3Data.n2Data.GetDataFromBuffer(nDataBuffer, len, baseOffset += 4);
            return mN3Data;
        }
    }
}
