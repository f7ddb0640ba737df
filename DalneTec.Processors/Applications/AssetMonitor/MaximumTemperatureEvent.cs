/*
 * Prism pub/sub event that carries the maximum temperature reported for one camera, identified by
 * a string id. ToString formats it as "id: 42.5 °C", with one decimal place.
 */
using Prism.Events;

namespace DalneTec.Processors.Applications.AssetMonitor
{
    public class MaximumTemperatureEvent : PubSubEvent<MaximumTemperatureStatus>
    {
    }

    public class MaximumTemperatureStatus
    {
        public MaximumTemperatureStatus(string cameraId, double temperature)
        {
            CameraId = cameraId;
            Temperature = temperature;
        }

        public string CameraId { get; }
        public double Temperature { get; }

        #region Overrides of Object

        public override string ToString()
        {
            return $"{CameraId}: {Temperature:F1} °C";
        }

        #endregion
    }
}
