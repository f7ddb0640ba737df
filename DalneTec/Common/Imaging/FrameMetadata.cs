/*
 * Carries the description of one thermal frame alongside its pixels: frame size, data type and
 * temperature lookup table, measured max, min and mean temperatures with the indices of the
 * extremes, rate-of-change readings, alarm state, auto-palette range, ROI level thresholds and the
 * camera's own emissivity and background settings. A new instance starts as a Brightness frame
 * with its own Alarm, while the copy constructor takes every property from an existing instance.
 */
using DalneTec.Common.AoiAlarms;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Imaging
{
    public class FrameMetaData
    {
        public FrameDataType FrameDataType { get; set; } = FrameDataType.Brightness;
        public FrameMetaData()
        {
            // Each default-constructed instance gets a fresh Alarm built from a new default
            // AlarmConfiguration, so Alarm is non-null until something assigns it.
            Alarm = new Alarm(new AlarmConfiguration(), 2000d);
        }
        /// <summary>
        /// Assigns every property from other, including FrameDataType, so a copy keeps the source's
        /// frame type rather than the Brightness default; passing null throws
        /// NullReferenceException on the first read.
        /// </summary>
        public FrameMetaData(FrameMetaData other)
        {
            CameraMaxTempC = other.CameraMaxTempC;
            CameraMinTempC = other.CameraMinTempC;
            FrameHeight = other.FrameHeight;
            FrameWidth = other.FrameWidth;
            FrameDataType = other.FrameDataType;
            FrameLUT = other.FrameLUT;
            Emissivity = other.Emissivity;
            BgTempC = other.BgTempC;
            MaxTempC = other.MaxTempC;
            MaxIndex = other.MaxIndex;
            MinTempC = other.MinTempC;
            MinIndex = other.MinIndex;
            MeanTempC = other.MeanTempC;
            // No new Alarm is built here; the copy holds whatever the source holds, including null
            // if the source's Alarm was set to null.
            Alarm = other.Alarm;
            RocTemperatureCpS = other.RocTemperatureCpS;
            RocAlarmStatus = other.RocAlarmStatus;
            AutoPaletteMinC = other.AutoPaletteMinC;
            AutoPaletteMaxC = other.AutoPaletteMaxC;
            ROILevelTemperatureAbove = other.ROILevelTemperatureAbove;
            ROILevelTemperatureBelow = other.ROILevelTemperatureBelow;
            OnCameraBgMode = other.OnCameraBgMode;
            OnCameraEmissivity = other.OnCameraEmissivity;
            OnCameraBgTemperatureC = other.OnCameraBgTemperatureC;
        }
        public float CameraMaxTempC { get; set; }
        public float CameraMinTempC { get; set; }
        public int FrameHeight { get; set; }
        public int FrameWidth { get; set; }
        public TemperatureLUT FrameLUT { get; set; }
        public float MaxTempC { get; set; }
        public int MaxIndex { get; set; }
        public float MinTempC { get; set; }
        public int MinIndex { get; set; }
        public float MeanTempC { get; set; }
        public Alarm Alarm { get; set; }
        public double Emissivity { get; set; }
        public float BgTempC { get; set; }

        public float RocTemperatureCpS { get; set; }

        public AlarmStatus RocAlarmStatus { get; set; }

        //min max temp range for auto color palette.
        public float AutoPaletteMinC { get; set; }
        public float AutoPaletteMaxC { get; set; }
        public float ROILevelTemperatureAbove { get; set; }
        public float ROILevelTemperatureBelow { get; set; }
        public double OnCameraEmissivity { get; set; }
        public double OnCameraBgTemperatureC { get; set; }
        public BackgroundMode OnCameraBgMode { get; set; }
    }
}
