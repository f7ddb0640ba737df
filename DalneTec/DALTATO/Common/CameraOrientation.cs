namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Enum listing the ARC Camera orientations.
    /// ARC = Accelerated Rolling Cart
    /// </summary>
    public enum CameraOrientation
    {
        /// <summary>
        /// Front is zero and is therefore the default for an unset value.
        /// </summary>
        Front = 0,
        Side = 1,
        Back = 2
    }
}
