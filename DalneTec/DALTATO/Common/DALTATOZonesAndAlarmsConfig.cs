namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// One zone of the line scanner: its tracking, units, reference, span, function and alarm.
    /// </summary>
    public class DALTATOZonesAndAlarmsConfig
    {
        public int ZoneNumber { get; set; }
        public LsphdTracking Tracking { get; set; }
        public LsphdUnits Units { get; set; }
        public LsphdReferences Reference { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public LsphdFunctions Function { get; set; }
        public int FunctionPercentage { get; set; }
        public int AlarmThreshold { get; set; }
        public LsphdAlarmModes AlarmMode { get; set; }
        public bool IsVisible { get; set; }
    }
}
