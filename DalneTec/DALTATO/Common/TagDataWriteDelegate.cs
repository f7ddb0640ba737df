namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Specifies a method that can be invoked when a write on a TagInfo has been requested.
    /// </summary>
    /// <typeparam name="WriteType">Data type of the value to write into the tag.</typeparam>
    /// <param name="value">Value to write into the tag.</param>
    public delegate void TagDataWriteDelegate<WriteType>(WriteType value);
}
