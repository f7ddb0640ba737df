/*
 * A plain settings holder for one analog input channel, with its limits kept as text and nothing
 * validated.
 */
namespace DalneTec.Devices.Api.Level2
{
    public class CameraAnalogInput
    {
        /// <summary>
        /// Function starts as BackgroundTemperature, and the other properties keep their type
        /// defaults of 0, false and null.
        /// </summary>
        public CameraAnalogInput()
        {
            Function = DeviceCameraLevel2Enumerations.AnalogInputFunctions.BackgroundTemperature;
        }

        public int InputNumber { get; set; }
        public DeviceCameraLevel2Enumerations.AnalogInputFunctions Function { get; set; }
        public bool IsEnabled { get; set; }
        public string Label { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
    }
}
