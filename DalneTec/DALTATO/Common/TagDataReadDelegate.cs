namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Specifies a method that can be invoked when a read on a TagInfo has been requested.
    /// </summary>
    /// <typeparam name="ReadType">Data type of the value read from the tag.</typeparam>
    /// <returns>Value read from the tag.</returns>
    public delegate ReadType TagDataReadDelegate<ReadType>();
}
