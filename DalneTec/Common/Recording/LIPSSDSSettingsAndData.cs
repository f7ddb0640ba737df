/*
 * Holds slag-detection settings together with a series of per-sample results, and turns both into
 * one XML element. Each SDSTimeGraphElement packs its numeric fields into a fixed-layout binary
 * record through ToBytes. LIPSSDSSettingsAndData.AsXml writes the settings as child elements. It
 * then joins the records of SDSTimeGraphElementList byte by byte and stores them Base64-encoded
 * under SlagResults, and AsString renders that element as text.
 */
using System;
using System.Collections.Generic;
using static System.Convert;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace DalneTec.Common.Recording
{
    /// <summary>
    /// One time-graph sample. TimeStamp and UserValueArr appear only in ToString, while the binary
    /// record carries the remaining numeric and flag fields plus TimeSpanTicks.
    /// </summary>
    public class SDSTimeGraphElement
    {
        public DateTime TimeStamp { get; set; }
        public float SteelPercent { get; set; }
        public float SlagPercent { get; set; }
        public bool AlarmStatus { get; set; }
        public float TotalSteelPercent { get; set; }
        public float TotalSlagPercent { get; set; }
        public bool WarningStatus { get; set; }
        public bool IsTapInProgress { get; set; }
        public double DetectionAreaX { get; set; }
        public double DetectionAreaY { get; set; }
        public int DetectionAreaWidth { get; set; }
        public int TapRunTime { get; set; }
        public int TapRemainingTime { get; set; }
        public string[] UserValueArr { get; set; }
        public ulong TimeSpanTicks { get; set; }

        /// <summary>
        /// Recreated on every ToBytes call, so each call starts from an empty stream and returns
        /// only the current values.
        /// </summary>
        private System.IO.MemoryStream _stream;
        private System.IO.BinaryWriter _binaryWriter;

        /// <summary>
        /// Writes in a fixed order with BinaryWriter's little-endian encoding: four 4-byte floats,
        /// two 1-byte bools, two 4-byte ints, a bool, two 8-byte doubles, a 4-byte int and an
        /// 8-byte ulong. That makes 16+2+8+1+16+4+8 = 55 bytes per record, and any reader must use
        /// the same order and sizes.
        /// </summary>
        public byte[] ToBytes()
        {
            _stream = new System.IO.MemoryStream();
            _binaryWriter = new System.IO.BinaryWriter(_stream);
            _binaryWriter.Write(SteelPercent);
            _binaryWriter.Write(SlagPercent);
            _binaryWriter.Write(TotalSteelPercent);
            _binaryWriter.Write(TotalSlagPercent);
            _binaryWriter.Write(AlarmStatus);
            _binaryWriter.Write(WarningStatus);
            _binaryWriter.Write(TapRunTime);
            _binaryWriter.Write(TapRemainingTime);
            _binaryWriter.Write(IsTapInProgress);
            _binaryWriter.Write(DetectionAreaX);
            _binaryWriter.Write(DetectionAreaY);
            _binaryWriter.Write(DetectionAreaWidth);
            _binaryWriter.Write(TimeSpanTicks);
            return _stream.ToArray();
        }
        /// <summary>
        /// Comma-separated line ending in a colon, with TimeStamp first. Its field order differs
        /// from ToBytes, and it leaves out TimeSpanTicks.
        /// </summary>
        public override string ToString()
        {
            return $"{TimeStamp},{SteelPercent},{SlagPercent},{AlarmStatus},{TotalSteelPercent},{TotalSlagPercent},{WarningStatus},{IsTapInProgress},{DetectionAreaX},{DetectionAreaY},{DetectionAreaWidth},{TapRunTime},{TapRemainingTime},{UserValueArr}:";
        }
    }
    public class LIPSSDSSettingsAndData
    {
        public bool UseTapTemp { get; set; }
        public int TapTemperature { get; set; }
        public int T1 { get; set; }
        public int T2 { get; set; }
        public int T3 { get; set; }
        public bool IsSteelAlarm { get; set; }
        public int AlarmThreshold { get; set; }
        public int AlarmFrameCount { get; set; }
        public Rect DetectionArea { get; set; }
        public bool IsAutoTrack { get; set; }
        public int MinimumStreamWidth { get; set; }
        public int StreamBoundary { get; set; }
        public bool IsAutoTap { get; set; }
        public int AutoTapPixelCount { get; set; }
        public int TriggerFrameCount { get; set; }
        public bool IsAutoEndTap { get; set; }
        public TimeSpan EndTapTime { get; set; }
        public float SteelPercentTotal { get; set; }
        public float SlagPercentTotal { get; set; }
        /// <summary>
        /// AsXml serialises these in list order with no count or separator between records, so a
        /// reader splits the bytes by the fixed 55-byte record size.
        /// </summary>
        public List<SDSTimeGraphElement> SDSTimeGraphElementList = new List<SDSTimeGraphElement>();
        public string AsString()
        {
            // DisableFormatting omits indentation and line breaks, so the whole document comes out
            // on one line.
            return AsXml().ToString(SaveOptions.DisableFormatting);
        }
        public XElement AsXml()
        {
            // Values go through XElement's XML conversion: bools become true/false, EndTapTime
            // becomes an XML duration, and DetectionArea is written as its four edge coordinates
            // rather than as position and size. The entries from EnableAutoTapRecording to
            // UserDataTag5 are constants, not properties. SlagResults concatenates every record,
            // so at 55 bytes each, three records make 165 bytes and 220 Base64 characters.
            return new XElement("SlagMetaData",
                new XElement("Version", 1.0),
                new XElement("SlagSettings",
                    new XElement("Version", 1.0),
                    new XElement("UseTapTemp", UseTapTemp),
                    new XElement("TapTemperature", TapTemperature),
                    new XElement("T1", T1),
                    new XElement("T2", T2),
                    new XElement("T3", T3),
                    new XElement("IsSteelAlarm", IsSteelAlarm),
                    new XElement("AlarmThreshold", AlarmThreshold),
                    new XElement("WarningThreshold", AlarmThreshold),
                    new XElement("AlarmFrameCount", AlarmFrameCount),
                    new XElement("DetectionArea",
                        new XElement("Left", DetectionArea.Left),
                        new XElement("Top", DetectionArea.Top),
                        new XElement("Right", DetectionArea.Right),
                        new XElement("Bottom", DetectionArea.Bottom)),
                    new XElement("IsAutoTrack", IsAutoTrack),
                    new XElement("MinStreamWidth", MinimumStreamWidth),
                    new XElement("StreamBoundary", StreamBoundary),
                    new XElement("IsAutoTap", IsAutoTap),
                    new XElement("AutoTapPixelCount", AutoTapPixelCount),
                    new XElement("TriggerFrameCount", TriggerFrameCount),
                    new XElement("IsAutoEndTap", IsAutoEndTap),
                    new XElement("EndTapTime", EndTapTime),
                    new XElement("EnableAutoTapRecording", true),
                    new XElement("FrameRate", 7.5f),
                    new XElement("RecordingPath", @"C:\Recorder"),
                    new XElement("IsTapNumberFromIO", false),
                    new XElement("UserDataTag1", "" ),
                    new XElement("UserDataTag2", "" ),
                    new XElement("UserDataTag3", "" ),
                    new XElement("UserDataTag4", "" ),
                    new XElement("UserDataTag5", "" )),
                new XElement("SlagResults", 
                    ToBase64String(SDSTimeGraphElementList.Select(x => x.ToBytes()).SelectMany(a => a).ToArray())

                 ));
        }
    }
}
