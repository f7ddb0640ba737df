using System;
using System.Linq;

namespace DalneTec.Devices.Api.WCA.Trailer
{
    /// <summary>
    /// Class N2TrailSlip
    /// </summary>
    public class N2TrailSlip
    {
        public const short MAX_SLIP = 8;

        public N2TrailSlipStruct mN2TrailSlip;

        /// <summary>
        /// Initializes a new instance of the <see cref="N2TrailSlip"/> class.
        /// </summary>
        public N2TrailSlip()
        {
             mN2TrailSlip.On = 0;
             mN2TrailSlip.mmCircumference = 0;
             mN2TrailSlip.Speed = 0;
             mN2TrailSlip.TotalTime = new int[MAX_SLIP];
             mN2TrailSlip.TotalCounts = new int[MAX_SLIP];
             mN2TrailSlip.Totalmm = new int[MAX_SLIP];
             mN2TrailSlip.Alarm = new int[MAX_SLIP];
             mN2TrailSlip.Slips = new int[MAX_SLIP];
        }


        /// <summary>
        /// Gets the size of the buffer.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public int GetBufferSize()
        {
            // 12 header bytes plus 5 × 4 × 8 = 160, so 172 in total.
            return 4 + 4 + 4 + (5 * sizeof(Int32) * MAX_SLIP);
        }

        /// <summary>
        /// Gets the data from buffer.
        /// </summary>
        /// <param name="nDataBuffer">The n data buffer.</param>
        /// <param name="len">The length.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>N2TrailSlipStruct.</returns>
        public N2TrailSlipStruct GetDataFromBuffer(byte[] nDataBuffer, int len, int offset)
        {
            // Temp Index
            int i = offset;

            mN2TrailSlip.On = BitConverter.ToInt32(nDataBuffer, i);
            mN2TrailSlip.mmCircumference = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN2TrailSlip.Speed = BitConverter.ToSingle(nDataBuffer, i += 4);
            // The five arrays are contiguous, each 32 bytes, in the order TotalTime, TotalCounts,
            // Totalmm, Alarm, Slips.
            Buffer.BlockCopy(nDataBuffer, i += 4, mN2TrailSlip.TotalTime, 0, (MAX_SLIP * sizeof(Int32)));
            Buffer.BlockCopy(nDataBuffer, i += (MAX_SLIP * sizeof(Int32)), mN2TrailSlip.TotalCounts, 0, MAX_SLIP * sizeof(Int32));
            Buffer.BlockCopy(nDataBuffer, i += (MAX_SLIP * sizeof(Int32)), mN2TrailSlip.Totalmm, 0, MAX_SLIP * sizeof(Int32));
            Buffer.BlockCopy(nDataBuffer, i += (MAX_SLIP * sizeof(Int32)), mN2TrailSlip.Alarm, 0, MAX_SLIP * sizeof(Int32));
            Buffer.BlockCopy(nDataBuffer, i += (MAX_SLIP * sizeof(Int32)), mN2TrailSlip.Slips, 0, MAX_SLIP * sizeof(Int32));

            return mN2TrailSlip;
        }
    }
}
