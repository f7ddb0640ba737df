using System.Linq;
using DalneTec.Common.Enumerations;

namespace DalneTec.Devices.Danu.Api
{
    /// <summary>
    /// Formatted Mellor text object
    /// </summary>
    public class MellorText
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cameraType">The camera type</param>
        public MellorText(Cameras cameraType)
        {
            CameraType = cameraType;
            CameraTemperature = 0;
            // FrameRate and FocusPosition are not set here and start at zero.
            ThermocoupleStatus = ThermocoupleStatus.NotInUse;
            ThermocoupleTemperature = 0;
            DetectorTemperature = 0;
            DetectorSetPoint = 0;
        }

        /// <summary>
        /// The camera type, from enumeration
        /// </summary>
        public Cameras CameraType { get; }

        /// <summary>
        /// The camera temperature
        /// </summary>
        public double CameraTemperature { get; set; }

        /// <summary>
        /// The thermocouple connection status
        /// </summary>
        public ThermocoupleStatus ThermocoupleStatus { get; set; }

        /// <summary>
        /// The thermocouple temp, in Celsius
        /// </summary>
        public double ThermocoupleTemperature { get; set; }

        /// <summary>
        /// The camera frame rate
        /// </summary>
        public double FrameRate { get; set; }

        /// <summary>
        /// The camera focus position
        /// </summary>
        public int FocusPosition { get; set; }

        /// <summary>
        /// The detector temp, celsius
        /// </summary>
        public double DetectorTemperature { get; set; }

        /// <summary>
        /// The detector set point, celsius
        /// </summary>
        public double DetectorSetPoint { get; set; }
    }
}
