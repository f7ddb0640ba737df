namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Contains list of possible thermocouple states which are detected when in operation.
    /// </summary>
    public enum ThermocoupleStatus {
        /// <summary>
        /// Thermocouple is in ok state.
        /// </summary>
        OK,
        /// <summary>
        /// Thermocouple triggering warning trigger.
        /// </summary>
        Warning,
        /// <summary>
        /// Thermocouple triggering alarm trigger.
        /// </summary>
        Alarm,
        /// <summary>
        /// Thermocouple is in fail state.
        /// </summary>
        Fail,
        /// <summary>
        /// Thermocouple is not used.
        /// </summary>
        NotUsed
    }
}
