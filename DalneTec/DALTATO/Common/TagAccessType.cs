namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Indicates tag read-write access.
    /// </summary>
    public enum TagAccessType {
        /// <summary>
        /// Read-only tag.
        /// </summary>
        Read,
        /// <summary>
        /// Write-only tag.
        /// </summary>
        Write,
        /// <summary>
        /// Readable and writable tag.
        /// </summary>
        ReadWrite
    }
}
