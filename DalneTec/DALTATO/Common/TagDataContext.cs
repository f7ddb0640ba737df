namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Contains list of data types and contexts of a tag.
    /// </summary>
    public enum TagDataContext {
        /// <summary>
        /// Unknown context.
        /// </summary>
        Unknown,
        /// <summary>
        /// Celcius temperature context.
        /// </summary>
        TemperatureC,
        /// <summary>
        /// Fahrenheit temperature context.
        /// </summary>
        TemperatureF,
        /// <summary>
        /// Kelvin temperature context.
        /// </summary>
        TemperatureK,
        /// <summary>
        /// Distance in meters context.
        /// </summary>
        DistanceMetres,
        /// <summary>
        /// Speed in m/s context.
        /// </summary>
        SpeedMetresSec,
        /// <summary>
        /// Rate of change of temperature in C/sec context (used in system5 to measure cooling rate).
        /// </summary>
        RocTemperatureCSec
    }
}
