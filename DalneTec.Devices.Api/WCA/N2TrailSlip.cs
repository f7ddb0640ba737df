/*
 * Decodes the slip block into mN2TrailSlip: three 4-byte scalars (On, mmCircumference and the
 * float Speed), then five int arrays of MAX_SLIP entries copied into the arrays the constructor
 * allocates. GetBufferSize gives the block length, so N2Trailer can advance its own offset after
 * calling this parse. The parsed values stay in the public field, where they can be read after the
 * call.
 */
using System;

namespace DalneTec.Devices.Api.WCA
{
    public class N2TrailSlip
    {
        public N2TrailSlipStruct mN2TrailSlip;

        public const short MAX_SLIP = 8;

        public N2TrailSlip()
        {
            mN2TrailSlip.On = 0;
            mN2TrailSlip.mmCircumference = 0;
            mN2TrailSlip.Speed = (float)0.0;
            mN2TrailSlip.TotalTime = new int[MAX_SLIP];
            mN2TrailSlip.TotalCounts = new int[MAX_SLIP];
            mN2TrailSlip.Totalmm = new int[MAX_SLIP];
            mN2TrailSlip.Alarm = new int[MAX_SLIP];
            mN2TrailSlip.Slips = new int[MAX_SLIP];
        }

        public int GetBufferSize()
        {
            // The size is 3 * 4 = 12 bytes of scalars plus 5 arrays × 8 entries × 4 bytes = 160,
            // for 172 in total. The constant 32 must change if MAX_SLIP does.
            return ((3 * 4) +(5*32));
        }

        public N2TrailSlipStruct GetDataFromBuffer(byte[] nDataBuffer, int len, int offset)
        {
            var baseOffset = offset;
            //----------------------
            // Get N2 Data Structure
            //----------------------
            mN2TrailSlip.On = BitConverter.ToInt32(nDataBuffer, baseOffset);// On
            mN2TrailSlip.mmCircumference = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// mmCircumference
            mN2TrailSlip.Speed = BitConverter.ToSingle(nDataBuffer, baseOffset += 4);// Speed
            // The arrays start at offset + 12 and each takes 32 bytes, so TotalCounts begins at +
            // 44, Totalmm at + 76, Alarm at + 108 and Slips at + 140.
            Buffer.BlockCopy(nDataBuffer, baseOffset += 4, mN2TrailSlip.TotalTime, 0, MAX_SLIP * 4);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (MAX_SLIP * 4), mN2TrailSlip.TotalCounts, 0, MAX_SLIP * 4);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (MAX_SLIP * 4), mN2TrailSlip.Totalmm, 0, MAX_SLIP * 4);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (MAX_SLIP * 4), mN2TrailSlip.Alarm, 0, MAX_SLIP * 4);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (MAX_SLIP * 4), mN2TrailSlip.Slips, 0, MAX_SLIP * 4);

            return mN2TrailSlip;
        }
    }
}
