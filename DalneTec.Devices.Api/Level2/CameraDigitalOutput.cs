/*
 * A plain settings holder for one digital output channel, adding alarm type, active state, level
 * and hysteresis to the number, function, enable flag and label.
 */
namespace DalneTec.Devices.Api.Level2
{
    public class CameraDigitalOutput
    {
        public int OutputNumber { get; set; }
        public DeviceCameraLevel2Enumerations.DigitalOutputFunctions Function { get; set; }

        public bool IsEnabled { get; set; }
        public string Label { get; set; }
        public string Region { get; set; }
        public DeviceCameraLevel2Enumerations.DigitalOutputAlarm DigitalOutputType { get; set; }
        public DeviceCameraLevel2Enumerations.DigitalOutputActive Active { get; set; }
        /// <summary>
        /// Level and Hysteresis are stored as strings, and nothing here parses them.
        /// </summary>
        public string Level { get; set; }
        public string Hysteresis { get; set; }
    }
}
