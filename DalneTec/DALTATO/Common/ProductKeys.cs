namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// List of DALTATO Product keys available
    /// </summary>
    public enum ProductKeys
    {
        /// <summary>
        /// DALTATODefault is zero and is therefore the default for an unset value.
        /// </summary>
        DALTATODefault = 0,
        FixedSpotThermometer = 1,
        Portables = 2,
        CalibrationServices = 3,
        LineScanning = 4,
        ProcessImaging = 5,
        CombustionEmissionMonitoring = 6
    }
}
