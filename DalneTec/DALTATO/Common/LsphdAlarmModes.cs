namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Enum describing LSPHD Alarm Mode
    /// </summary>
    public enum LsphdAlarmModes
    {
        /// <summary>
        /// Off is zero and is therefore the default for an unset value.
        /// </summary>
        Off = 0,
        High = 1,
        Low = 2
    }
}
