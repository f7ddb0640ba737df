namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Enum describing the page orientation
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Landscape is zero and is therefore the default for an unset value.
        /// </summary>
        Landscape = 0,
        Portrait = 1
    }
}
