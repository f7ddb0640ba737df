namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    ///  structure for N2TrailAxMove.
    /// </summary>
    public struct N2TrailAxMoveStruct
    {
        /// <summary>
        /// Alarm and Sensor are parallel arrays indexed by the same position.
        /// </summary>
        public int On;
        public int[] Alarm;
        public int[] Sensor;
    }
}
