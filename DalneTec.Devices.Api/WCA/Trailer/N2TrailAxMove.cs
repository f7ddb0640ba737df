/*
 * Decodes a 20-byte record made of a 32-bit On value, two 32-bit Alarm values and two 32-bit
 * Sensor values. The values go into arrays that the constructor allocates once and each call
 * overwrites.
 */
using System;

namespace DalneTec.Devices.Api.WCA.Trailer
{
    public class N2TrailAxMove
    {
        private N2TrailAxMoveStruct mN2TrailAxMove;
        public const short MAX_KILLN_AX_SENSORS = 2;

        public N2TrailAxMove()
        {
             mN2TrailAxMove.On = 0;
             mN2TrailAxMove.Alarm = new int[MAX_KILLN_AX_SENSORS];
             mN2TrailAxMove.Sensor = new int[MAX_KILLN_AX_SENSORS];
        }

        /// <summary>
        /// 20 = 4 for On + 2 × 4 for Alarm + 2 × 4 for Sensor, which is exactly what
        /// GetDataFromBuffer consumes.
        /// </summary>
        public int GetBufferSize()
        {
            return 20;
        }
        public N2TrailAxMoveStruct GetDataFromBuffer(byte[] nDataBuffer, int len, int offset)
        {
            // Temp Index
            int i = offset;

            mN2TrailAxMove.On = BitConverter.ToInt32(nDataBuffer, i);
            // Alarm occupies offset+4 to +11 and Sensor offset+12 to +19, in host byte order.
            Buffer.BlockCopy(nDataBuffer, i += 4, mN2TrailAxMove.Alarm, 0, MAX_KILLN_AX_SENSORS * sizeof(Int32));
            Buffer.BlockCopy(nDataBuffer, i += (MAX_KILLN_AX_SENSORS * sizeof(Int32)), mN2TrailAxMove.Sensor, 0, MAX_KILLN_AX_SENSORS * sizeof(Int32));
            return mN2TrailAxMove;
        }
    }
}
