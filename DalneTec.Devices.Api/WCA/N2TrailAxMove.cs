/*
 * Decodes a 20-byte block, one int followed by two int arrays of MAX_KILLN_AX_SENSORS entries,
 * into mN2TrailAxMove. GetBufferSize reports that length so N2Trailer can step past the block.
 */
using System;

namespace DalneTec.Devices.Api.WCA
{
    public class N2TrailAxMove
    {
        public const short MAX_KILLN_AX_SENSORS = 2;
        private N2TrailAxMoveStruct mN2TrailAxMove;

        public N2TrailAxMove()
        {
            mN2TrailAxMove.On = 0;
            mN2TrailAxMove.Alarm = new int[MAX_KILLN_AX_SENSORS];
            mN2TrailAxMove.Sensor = new int[MAX_KILLN_AX_SENSORS];
        }

        public int GetBufferSize()
        {
            // The size is 4 bytes for On plus 2 arrays × 2 sensors × 4 bytes, which gives 20. It
            // must change along with MAX_KILLN_AX_SENSORS.
            return (5 * 4);
        }

        public N2TrailAxMoveStruct GetDataFromBuffer(byte[] nDataBuffer, int len, int offset)
        {
            var baseOffset = offset;
            //----------------------
            // Get N2 Data Structure
            //----------------------
            mN2TrailAxMove.On = BitConverter.ToInt32(nDataBuffer, baseOffset);// On
            // Alarm starts at offset + 4 and Sensor at offset + 12, and each takes 8 bytes.
            Buffer.BlockCopy(nDataBuffer, baseOffset += 4, mN2TrailAxMove.Alarm, 0, (MAX_KILLN_AX_SENSORS * 4));
            Buffer.BlockCopy(nDataBuffer, baseOffset += (MAX_KILLN_AX_SENSORS * 4), mN2TrailAxMove.Sensor, 0, (MAX_KILLN_AX_SENSORS * 4));

            return mN2TrailAxMove;
        }
    }
}
