namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Contains list of time behaviours which can be applied to user defined timers.
    /// </summary>
    public enum TimerMode {
        /// <summary>
        /// Times ticks only once and stops.
        /// </summary>
        OneShot,
        /// <summary>
        /// Ticks at regular intervals.
        /// </summary>
        Periodic
    }
}
