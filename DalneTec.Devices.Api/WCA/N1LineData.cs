/*
 * Holds one decoded N1 line record and fills it from a raw byte buffer. The constructor sizes
 * every array field of mN1Data with the NUM_ constants. GetDataFromBuffer then reads scalar fields
 * with BitConverter and copies array fields with Buffer.BlockCopy, walking one cursor forward
 * through a fixed 2238-byte layout. The constructor's arrays must exist before the parse, because
 * the copies write into them instead of allocating new ones, and each later call reuses and
 * overwrites them.
 */
using System;

namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    /// Class N1LineData.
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
        /// The number error position
        /// </summary>
        public const short NUM_ERROR_POS = 6;
        /// <summary>
        /// The number context codes
        /// </summary>
        public const short NUM_CONTEXT_CODES = 6;
        /// <summary>
        /// The number control zones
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
            mN1Data.replyCode = 0;
            mN1Data.n1DataStructFormat = 0;
            mN1Data.unitId = 0;
            mN1Data.messageLength = 0;
            mN1Data.dataAvailableBitMap = 0;
            mN1Data.messageFormat = 0;
            mN1Data.encoderIO = 0;
            mN1Data.numberOfSamples = 0;

            // Array lengths here must cover the byte counts copied in GetDataFromBuffer, where the
            // count is elements times element size, e.g. 6 * 2 = 12 bytes for errorCode. A shorter
            // array makes Buffer.BlockCopy throw ArgumentException.
            mN1Data.errorCode = new Int16[NUM_ERROR_CODES];
            mN1Data.errorPosBitMap = new UInt16[NUM_ERROR_POS];
            mN1Data.contextCode = new Int16[NUM_CONTEXT_CODES];
            mN1Data.actualScannerSpeed = 0.0f;
            mN1Data.encoderCount = 0;
            mN1Data.n1IsAProduct = 0;
            mN1Data.lineNumber = 0;
            mN1Data.systemAlarm = 0;
            mN1Data.controlZoneData = new Int16[NUM_CNTRL_ZONES];
            mN1Data.alarmData = new Int16[NUM_ALARMS];
            // analogInput holds floats, so its copy moves 8 * 4 = 32 bytes, not 8 * 2 like the
            // Int16 arrays.
            mN1Data.analogInput = new float[NUM_ANLG_INPUTS];
            mN1Data.digitalInput = new Int16[NUM_DIG_INPUTS];
            mN1Data.auxThermoData = 0;
            mN1Data.firstEdge = 0;
            mN1Data.lastEdge = 0;
            mN1Data.zoneStart = new Int16[NUM_CNTRL_ZONES];
            mN1Data.zoneEnd = new Int16[NUM_CNTRL_ZONES];
            mN1Data.firstSamplePosition = 0;
            mN1Data.targetWidth = 0.0f;
            mN1Data.mm10PerLine = 0;
            // lineData has room for NUM_SAMPLES (1000) samples, which is the full count
            // GetDataFromBuffer copies whatever numberOfSamples says.
            mN1Data.lineData = new Int16[NUM_SAMPLES];
        }

        /// <summary>
        /// Gets the data from buffer.
        /// </summary>
        /// <param name="nDataBuffer">The n data buffer.</param>
        /// <param name="len">The length.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>N1DataStruct.</returns>
        public N1DataStruct GetDataFromBuffer(byte[] nDataBuffer, Int32 len, Int32 offset)
        {
            // c is the running byte cursor. Each "c += n" inside a call first steps past the
            // previous field's n bytes and then reads at the new position. Example with offset 0:
            // replyCode is at 0, numberOfSamples at 14 and errorCode at 16..27.
            Int32 c = offset;
            // BitConverter reads in the machine's byte order (BitConverter.IsLittleEndian), so the
            // buffer must use that order. A read that runs past the end of the array throws
            // instead of returning partial data.
            mN1Data.replyCode = BitConverter.ToInt16(nDataBuffer, c);
            mN1Data.n1DataStructFormat = BitConverter.ToUInt16(nDataBuffer, c += 2);
            mN1Data.unitId = BitConverter.ToUInt16(nDataBuffer, c += 2);
            mN1Data.messageLength = BitConverter.ToUInt16(nDataBuffer, c += 2);
            mN1Data.dataAvailableBitMap = BitConverter.ToUInt16(nDataBuffer, c += 2);
            mN1Data.messageFormat = BitConverter.ToUInt16(nDataBuffer, c += 2);
            mN1Data.encoderIO = BitConverter.ToUInt16(nDataBuffer, c += 2);
            // numberOfSamples is only stored. The copy into lineData below still moves all 1000
            // samples.
            mN1Data.numberOfSamples = BitConverter.ToInt16(nDataBuffer, c += 2);
            Buffer.BlockCopy(nDataBuffer, c += 2, mN1Data.errorCode, 0, 6 * 2); //6 errorCode
            Buffer.BlockCopy(nDataBuffer, c += 6 * 2, mN1Data.errorPosBitMap, 0, 6 * 2);//6 errorPosBitMap
            Buffer.BlockCopy(nDataBuffer, c += 6 * 2, mN1Data.contextCode, 0, 6 * 2); //6 contextCode
            // The three 12-byte blocks end at offset + 52, where this 4-byte float starts, which
            // is why the next step is c += 4.
            mN1Data.actualScannerSpeed = BitConverter.ToSingle(nDataBuffer, c += (6 * 2));
            mN1Data.encoderCount = BitConverter.ToUInt16(nDataBuffer, c += 4);
            mN1Data.n1IsAProduct = BitConverter.ToUInt16(nDataBuffer, c += 2);
            mN1Data.lineNumber = BitConverter.ToUInt16(nDataBuffer, c += 2);
            mN1Data.systemAlarm = BitConverter.ToInt16(nDataBuffer, c += 2);
            // From here the arrays sit at +64 (controlZoneData, 28 bytes), +92 (alarmData, 28
            // bytes), +120 (analogInput, 32 bytes) and +152 (digitalInput, 16 bytes).
            Buffer.BlockCopy(nDataBuffer, c += 2, mN1Data.controlZoneData, 0, 14 * 2); //14 controlZoneData
            Buffer.BlockCopy(nDataBuffer, c += 14 * 2, mN1Data.alarmData, 0, 14 * 2);// 14 alarmData
            Buffer.BlockCopy(nDataBuffer, c += 14 * 2, mN1Data.analogInput, 0, 8 * 4);// 8 analogInput
            Buffer.BlockCopy(nDataBuffer, c += 8 * 4, mN1Data.digitalInput, 0, 8 * 2);// 8 digitalInput
            mN1Data.auxThermoData = BitConverter.ToInt16(nDataBuffer, c += 8 * 2);
            mN1Data.firstEdge = BitConverter.ToInt16(nDataBuffer, c += 2);
            mN1Data.lastEdge = BitConverter.ToInt16(nDataBuffer, c += 2);
            Buffer.BlockCopy(nDataBuffer, c += 2, mN1Data.zoneStart, 0, 14 * 2);// 14 zoneStart
            Buffer.BlockCopy(nDataBuffer, c += 14 * 2, mN1Data.zoneEnd, 0, 14 * 2);// 14 zoneEnd
            // After the two 28-byte zone arrays at +174 and +202, firstSamplePosition lands at
            // +230. The float targetWidth follows at +232, so mm10PerLine is at +236.
            mN1Data.firstSamplePosition = BitConverter.ToInt16(nDataBuffer, c += 14 * 2);
            mN1Data.targetWidth = BitConverter.ToSingle(nDataBuffer, c += 2);
            mN1Data.mm10PerLine = BitConverter.ToInt16(nDataBuffer, c += 4);
            // lineData occupies +238 to +2237, so nDataBuffer must hold at least offset + 2238
            // bytes, or this copy throws ArgumentException after all earlier fields have already
            // been overwritten.
            Buffer.BlockCopy(nDataBuffer, c += 2, mN1Data.lineData, 0, 1000 * 2);// 1000 lineData

            // The returned value's arrays are the same arrays this instance keeps. The next call
            // therefore overwrites the data seen through them, so copy the arrays first to keep a
            // record.
            return mN1Data;
        }
    }
}
