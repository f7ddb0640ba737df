namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Stores various timer service capabilities.
    /// </summary>
    public struct TimerCaps {
        /// <summary>
        /// Minimum timer period in milliseconds.
        /// </summary>
        public int periodMin;
        /// <summary>
        /// Maximum timer period in milliseconds.
        /// </summary>
        public int periodMax;
    };
}
