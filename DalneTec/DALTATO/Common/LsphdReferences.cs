namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Enum describing the possible LSPHD Reference Types
    /// </summary>
    public enum LsphdReferences
    {
        /// <summary>
        /// Start is zero and is therefore the default for an unset value.
        /// </summary>
        Start = 0,
        Centre = 1,
        End = 2
    }
}
