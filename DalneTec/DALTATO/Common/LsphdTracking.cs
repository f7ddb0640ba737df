namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Enum describing LSPHD Tracking Options
    /// </summary>
    public enum LsphdTracking
    {
        /// <summary>
        /// Off is zero and is therefore the default for an unset value.
        /// </summary>
        Off = 0,
        Product = 1,
        Process = 2,
        Width = 3
    }
}
