namespace DalneTec.DALTATO.Common
{

    /// <summary>
    /// Enum containing the barrel distortion options.
    /// </summary>
    public enum BarrelDistortion
    {
        /// <summary>
        /// Off is zero and is therefore the default for an unset value. On is one.
        /// </summary>
        Off = 0,
        On = 1
    }
    

}
