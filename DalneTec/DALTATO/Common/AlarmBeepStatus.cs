namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Enum describing the Alarm Beep Status
    /// </summary>
    public enum AlarmBeepStatus
    {
        /// <summary>
        /// Values are explicit, so reordering the members does not change their numbers.
        /// </summary>
        NoBeepSound = 0,
        BeepSound = 1,
        PlayAudioFile = 2
    }
}
