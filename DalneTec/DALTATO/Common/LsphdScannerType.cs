namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Enum describing the LSPHD Scanner Types
    /// </summary>
    public enum LsphdScannerType
    {
        /// <summary>
        /// Scanner is zero and is therefore the default for an unset value.
        /// </summary>
        Scanner = 0,
        PC = 1
    }
}
