/*
 * A plain settings holder for one analog output channel, with Region and the Min and Max limits
 * held as unparsed text and no validation.
 */
namespace DalneTec.Devices.Api.Level2
{
    public class CameraAnalogOutput
    {
        public int OutputNumber { get; set; }
        public DeviceCameraLevel2Enumerations.AnalogOutputFunctions Function { get; set; }
        public DeviceCameraLevel2Enumerations.AnalogRange Range { get; set; }
        public string Region { get; set; }
        public bool IsEnabled { get; set; }
        public string Label { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
    }
}
