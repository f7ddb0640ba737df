/*
 * Decodes one fixed-layout binary line record into an N1DataStruct held by the instance. The
 * constructor zeroes the scalar fields and allocates every array at its constant's size.
 * GetDataFromBuffer then walks a running index from the caller's offset, reading scalars with
 * BitConverter and bulk-copying arrays with Buffer.BlockCopy. The arrays are allocated once and
 * refilled in place, so each call overwrites array contents seen through values returned by
 * earlier calls. Fields are packed with no padding, and a full record spans 2238 bytes from the
 * offset.
 */
using System;
using System.Linq;

namespace DalneTec.Devices.Api.WCA.Line
{
    /// <summary>
    /// Class N1LineData
    /// </summary>
    public class N1LineData
    {
        /// <summary>
        /// The m n1 data
        /// </summary>
        public N1DataStruct mN1Data;

        /// <summary>
        /// The number error codes
        /// </summary>
        public const short NUM_ERROR_CODES = 6;
        /// <summary>
        /// The number error pos
        /// </summary>
        public const short NUM_ERROR_POS = 6;
        /// <summary>
        /// The number context codes
        /// </summary>
        public const short NUM_CONTEXT_CODES = 6;
        /// <summary>
        /// The number cntrl zones
        /// </summary>
        public const short NUM_CNTRL_ZONES = 14;
        /// <summary>
        /// The number alarms
        /// </summary>
        public const short NUM_ALARMS = 14;
        /// <summary>
        /// The number anlg inputs
        /// </summary>
        public const short NUM_ANLG_INPUTS = 8;
        /// <summary>
        /// The number dig inputs
        /// </summary>
        public const short NUM_DIG_INPUTS = 8;
        /// <summary>
        /// The number samples
        /// </summary>
        public const short NUM_SAMPLES = 1000;

        /// <summary>
        /// Initializes a new instance of the <see cref="N1LineData"/> class.
        /// </summary>
        public N1LineData()
        {
             // The arrays must exist here, because GetDataFromBuffer copies into them and never
             // creates them.
             mN1Data.replyCode = 0;
             mN1Data.n1DataStructFormat = 0;
             mN1Data.unitId = 0;
             mN1Data.messageLength = 0;
             mN1Data.dataAvailableBitMap = 0;
             mN1Data.messageFormat = 0;
             mN1Data.encoderIO = 0;
             mN1Data.numberOfSamples = 0;
             mN1Data.errorCode = new Int16[NUM_ERROR_CODES];
             mN1Data.errorPosBitMap = new UInt16[NUM_ERROR_POS];
             mN1Data.contextCode = new Int16[NUM_CONTEXT_CODES];
             mN1Data.actualScannerSpeed = 0;
             mN1Data.encoderCount = 0;
             mN1Data.n1IsAProduct = 0;
             mN1Data.lineNumber = 0;
             mN1Data.systemAlarm = 0;
             mN1Data.controlZoneData = new Int16[NUM_CNTRL_ZONES];
             mN1Data.alarmData = new Int16[NUM_ALARMS];
             mN1Data.analogInput = new float[NUM_ANLG_INPUTS];
             mN1Data.digitalInput = new Int16[NUM_DIG_INPUTS];
             mN1Data.auxThermoData = 0;
             mN1Data.firstEdge = 0;
             mN1Data.lastEdge = 0;
             mN1Data.zoneStart = new Int16[NUM_CNTRL_ZONES];
             mN1Data.zoneEnd = new Int16[NUM_CNTRL_ZONES];
             mN1Data.firstSamplePosition = 0;
             mN1Data.targetWidth = 0;
             mN1Data.mm10PerLine = 0;
             // lineData always holds NUM_SAMPLES (1000) entries, whatever numberOfSamples the
             // buffer later reports.
             mN1Data.lineData = new Int16[NUM_SAMPLES];

        }

        /// <summary>
        /// Gets the data from buffer.
        /// </summary>
        /// <param name="nDataBuffer">The n data buffer.</param>
        /// <param name="len">The length.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>N1DataStruct.</returns>
        public N1DataStruct GetDataFromBuffer(byte[] nDataBuffer, int len, int offset)
        {
            // Temp Index
            int i = offset;

            // BitConverter decodes in host byte order, so the buffer must match the machine's
            // endianness. Each "i += n" steps past the field just read, and the eight 16-bit
            // header fields occupy offset+0 to offset+15.
            mN1Data.replyCode = BitConverter.ToInt16(nDataBuffer, i);
            mN1Data.n1DataStructFormat = BitConverter.ToUInt16(nDataBuffer, i += 2);
            mN1Data.unitId = BitConverter.ToUInt16(nDataBuffer, i += 2);
            mN1Data.messageLength = BitConverter.ToUInt16(nDataBuffer, i += 2);
            mN1Data.dataAvailableBitMap = BitConverter.ToUInt16(nDataBuffer, i += 2);
            mN1Data.messageFormat = BitConverter.ToUInt16(nDataBuffer, i += 2);
            mN1Data.encoderIO = BitConverter.ToUInt16(nDataBuffer, i += 2);
            mN1Data.numberOfSamples = BitConverter.ToInt16(nDataBuffer, i += 2);
            // Three 6-entry 16-bit arrays follow, 12 bytes each: errorCode at offset+16,
            // errorPosBitMap at +28 and contextCode at +40.
            Buffer.BlockCopy(nDataBuffer, i += 2, mN1Data.errorCode, 0, NUM_ERROR_CODES * sizeof(Int16));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_ERROR_CODES * sizeof(Int16)), mN1Data.errorPosBitMap, 0, NUM_ERROR_POS * sizeof(UInt16));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_ERROR_CODES * sizeof(UInt16)), mN1Data.contextCode, 0, NUM_CONTEXT_CODES * sizeof(Int16));
            // The 4-byte float speed sits at offset+52, so the next step is 4 bytes, not 2.
            // encoderCount, n1IsAProduct, lineNumber and systemAlarm follow at +56 to +62.
            mN1Data.actualScannerSpeed = BitConverter.ToSingle(nDataBuffer, i += (NUM_CONTEXT_CODES * sizeof(Int16)));
            mN1Data.encoderCount = BitConverter.ToUInt16(nDataBuffer, i += 4);
            mN1Data.n1IsAProduct = BitConverter.ToUInt16(nDataBuffer, i += 2);
            mN1Data.lineNumber = BitConverter.ToUInt16(nDataBuffer, i += 2);
            mN1Data.systemAlarm = BitConverter.ToInt16(nDataBuffer, i += 2);
            // The control zone and alarm blocks take 28 bytes each (14 × 2), at offset+64 and +92.
            // The analog block at +120 holds 8 floats (32 bytes), and the 8 digital inputs start
            // at +152.
            Buffer.BlockCopy(nDataBuffer, i += 2, mN1Data.controlZoneData, 0, NUM_CNTRL_ZONES * sizeof(Int16));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_CNTRL_ZONES * sizeof(Int16)), mN1Data.alarmData, 0, NUM_CNTRL_ZONES * sizeof(Int16));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_CNTRL_ZONES * sizeof(Int16)), mN1Data.analogInput, 0, NUM_ANLG_INPUTS * sizeof(float));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_ANLG_INPUTS * sizeof(float)), mN1Data.digitalInput, 0, NUM_DIG_INPUTS * sizeof(Int16));
            // auxThermoData, firstEdge and lastEdge are 16-bit values at offset+168, +170 and
            // +172.
            mN1Data.auxThermoData = BitConverter.ToInt16(nDataBuffer, i += (NUM_DIG_INPUTS * sizeof(Int16)));
            mN1Data.firstEdge = BitConverter.ToInt16(nDataBuffer, i += 2);
            mN1Data.lastEdge = BitConverter.ToInt16(nDataBuffer, i += 2);
            // zoneStart and zoneEnd each hold 14 16-bit values (28 bytes), at offset+174 and +202.
            Buffer.BlockCopy(nDataBuffer, i += 2, mN1Data.zoneStart, 0, NUM_CNTRL_ZONES * sizeof(Int16));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_CNTRL_ZONES * sizeof(Int16)), mN1Data.zoneEnd, 0, NUM_CNTRL_ZONES * sizeof(Int16));
            mN1Data.firstSamplePosition = BitConverter.ToInt16(nDataBuffer, i += (NUM_CNTRL_ZONES * sizeof(Int16)));
            // targetWidth is a 4-byte float at offset+232, so mm10PerLine falls at +236.
            mN1Data.targetWidth = BitConverter.ToSingle(nDataBuffer, i += 2);
            mN1Data.mm10PerLine = BitConverter.ToInt16(nDataBuffer, i += 4);
            // The 1000 samples (2000 bytes) start at offset+238, so the buffer needs at least
            // offset+2238 bytes. If it is shorter, this copy or an earlier read throws instead of
            // returning partial data.
            Buffer.BlockCopy(nDataBuffer, i += 2, mN1Data.lineData, 0, NUM_SAMPLES * sizeof(Int16));
            return mN1Data;
        }
    }
}
