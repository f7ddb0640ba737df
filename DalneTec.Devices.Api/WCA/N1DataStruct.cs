/*
 * Holds one N1 record as plain public fields: scalar header and status values, followed by arrays
 * whose lengths nothing here fixes. As a struct it is copied by value, but copies share the array
 * fields, since arrays are reference types.
 */
namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    /// Single value N1 struct.
    /// </summary>
    public struct N1DataStruct
    {
        public short replyCode;
        public ushort n1DataStructFormat;
        public ushort unitId;
        public ushort messageLength;
        public ushort dataAvailableBitMap;
        public ushort messageFormat;
        public ushort encoderIO;
        public short numberOfSamples;
        /// <summary>
        /// In a default instance every array field, this one included, is null until assigned.
        /// </summary>
        public short[] errorCode;
        public ushort[] errorPosBitMap;
        public short[] contextCode;
        public float actualScannerSpeed;
        public ushort encoderCount;
        public ushort n1IsAProduct;
        public ushort lineNumber;
        public short systemAlarm;
        public short[] controlZoneData;
        public short[] alarmData;
        public float[] analogInput;
        public short[] digitalInput;
        public short auxThermoData;
        public short firstEdge;
        public short lastEdge;
        public short[] zoneStart;
        public short[] zoneEnd;
        public short firstSamplePosition;
        public float targetWidth;
        public short mm10PerLine;
        public short[] lineData;
    }
}
