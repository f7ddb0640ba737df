/*
 * Carries one alarm row into DatabaseManager.AddAlarm, which stores Status, Area, TemperatureType
 * and Level as their integer values.
 */
namespace DalneTec.Database.AssetMonitor.Model
{
    /// <summary>
    /// One archived alarm state of a camera area.
    /// </summary>
    public class AlarmArchive
    {
        public DateTime DateTime { get; set; }
        public string CameraName { get; set; }
        public AlarmStatusId Status { get; set; }
        public AlarmAreaId Area { get; set; }
        public AlarmTemperatureTypeId TemperatureType { get; set; }
        public AlarmLevelId Level { get; set; }
        public double Temperature { get; set; }
        public string Settings { get; set; }
    }
}
