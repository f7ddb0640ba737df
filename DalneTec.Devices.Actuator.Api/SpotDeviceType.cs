namespace DalneTec.Devices.Actuator.Api
{
    /// <summary>
    /// An enumerated list of devices that can be connected to an actuator
    /// </summary>
    /// <remarks>WARNING: The values and descriptions are defined in the A/A-M DS-312 manual</remarks>
    public enum SpotDeviceType
    {
        /// <summary>
        /// Device is ALEQS
        /// </summary>
        ALEQS,

        /// <summary>
        /// Device is R210
        /// </summary>
        R210,

        /// <summary>
        /// Device is M210
        /// </summary>
        M210,

        /// <summary>
        /// Device is M plus R160
        /// </summary>
        M_R160,

        /// <summary>
        /// Device is M plus R100
        /// </summary>
        M_R100
    }
}
