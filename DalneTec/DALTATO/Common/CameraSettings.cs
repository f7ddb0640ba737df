namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Enum containing all possible core camera settings.
    /// </summary>
    public enum CameraSettings
    {
        /// <summary>
        /// SettingsTab is zero and is therefore the default for an unset value.
        /// </summary>
        SettingsTab = 0,
        NetworkTab = 1,
        AlarmsTab = 2,
        AdvancedTab = 3
    }
}
