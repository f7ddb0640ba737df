namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Specifies a method that can be invoked when a write on a user data tag has been requested.
    /// </summary>
    /// <param name="id">Identifier of the tag.</param>
    /// <param name="value">Value to write into the tag.</param>
    public delegate void UserDataTagDataWriteDelegate(string id, string value);
}
