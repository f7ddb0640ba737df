namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An enum describing the functions for an LSPHD A Output
    /// </summary>
    public enum LsphdAnalogOutputFunctions
    {
        /// <summary>
        /// Values run from 0 to 9 without gaps, and ZoneValue is the default for an unset value.
        /// </summary>
        ZoneValue = 0,
        ProductWidth = 1,
        ProductWalk = 2,
        FirstEdge = 3,
        LastEdge = 4,
        ScanAmbient = 5,
        RemoteSpeed = 6,
        RemoteEmissivity = 7,
        mASource = 8,
        CommsOutput = 9
    }
}
