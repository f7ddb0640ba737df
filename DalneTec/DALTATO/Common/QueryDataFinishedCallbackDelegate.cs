namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Callback delegate executed when querying logged data has either been cancelled or has finished executing.
    /// </summary>
    public delegate void QueryDataFinishedCallbackDelegate();
}
