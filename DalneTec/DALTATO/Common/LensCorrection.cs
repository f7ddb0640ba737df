namespace DalneTec.DALTATO.Common
{

    /// <summary>
    /// Enum containing all Lens correction options.
    /// </summary>
    public enum LensCorrection
    {
        /// <summary>
        /// Off is zero and is the default for an unset value. On is one.
        /// </summary>
        Off = 0,
        On = 1
    }
}
