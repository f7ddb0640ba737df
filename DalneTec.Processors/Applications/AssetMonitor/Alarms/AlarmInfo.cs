/*
 * Immutable snapshot of one alarm: its name, the camera index and name, the ROI index, the
 * temperature type, the status flags and the measured temperature. All values are set once in the
 * constructor and exposed through get-only properties.
 */
using DalneTec.Database.AssetMonitor.Model;

namespace DalneTec.Processors.Applications.AssetMonitor.Alarms
{
    public class AlarmInfo
    {
        public AlarmInfo(string name, int cameraIndex, string cameraName, int roiIndex, 
                         AlarmTemperatureTypeId temperatureType, AlarmStatus status,
                         double temperature)
        {
            Name = name;
            CameraIndex = cameraIndex;
            CameraName = cameraName;
            RoiIndex = roiIndex;
            TemperatureType = temperatureType;
            Status = status;
            Temperature = temperature;
        }

        public string Name { get; }
        public int CameraIndex { get; }
        public string CameraName { get; }
        public int RoiIndex { get; }
        public AlarmTemperatureTypeId TemperatureType { get; }
        public AlarmStatus Status { get; }
        public double Temperature { get; }

        #region Overrides of Object

        /// <summary>
        /// Gives one comma-separated line for logs or display, with the temperature at one decimal
        /// place, e.g. 85.26 shows as "85.3 °C".
        /// </summary>
        public override string ToString()
        {
            return $"{Name}, {CameraIndex}, {CameraName}, {RoiIndex}, {TemperatureType}, {Status}, {Temperature:F1} °C";
        }

        #endregion
    }
}
