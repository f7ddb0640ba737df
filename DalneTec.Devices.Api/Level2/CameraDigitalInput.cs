/*
 * A plain settings holder for one digital input channel, with no validation of any value.
 */
namespace DalneTec.Devices.Api.Level2
{
    public class CameraDigitalInput
    {
        public int InputNumber { get; set; }
        public DeviceCameraLevel2Enumerations.DigitalInputFunctions Function { get; set; }
        public bool IsEnabled { get; set; }
        public string Label { get; set; }
    }
}
