namespace DalneTec.DALTATO.Common
{
    /// <summary>
    ///  Database Type enum
    /// </summary>
    public enum DBType
    {
        /// <summary>
        /// SQLLite is zero and is therefore the default for an unset value.
        /// </summary>
        SQLLite = 0,
        SQLServer = 1
    }
}
