namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Enum describing the possible Paletter States
    /// </summary>
    public enum PaletteState
    {
        /// <summary>
        /// Manual is zero and is therefore the default for an unset value.
        /// </summary>
        Manual = 0,
        SingleAuto = 1,
        ContinousAuto = 2
    }
}
