namespace DalneTec.Devices.Actuator.Api
{
    /// <summary>
    /// Scan completion mode
    /// </summary>
    public enum ScanCompletionMode
    {
        /// <summary>
        /// Extrusion
        /// </summary>
        Extrusion,

        /// <summary>
        /// Billet
        /// </summary>
        Billet,

        /// <summary>
        /// Hot spot
        /// </summary>
        HotSpot
    }
}
