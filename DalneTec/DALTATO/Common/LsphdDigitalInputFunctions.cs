namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An enum describing the functions for an LSPHD D Input
    /// </summary>
    public enum LsphdDigitalInputFunctions
    {
        /// <summary>
        /// ProcessInput is zero and is therefore the default for an unset value.
        /// </summary>
        ProcessInput = 0,
        ProductStart = 1,
        ProductStop = 2,
        RemoteEmissivityEnable = 3
    }
}
