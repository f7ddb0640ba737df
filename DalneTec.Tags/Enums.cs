namespace DalneTec.Tags
{


    /// <summary>
    /// Specifies whether the tag is used for writing values or Reading Value or both
    /// </summary>
    public enum TagAccess
    {
        /// <summary>
        /// Values are implicitly 0, 1 and 2 in order, so ReadWrite is a separate member, not a flag
        /// combination.
        /// </summary>
        Read,
        Write,
        ReadWrite,
        WriteAccess
    }
    /// <summary>
    /// State of the Tag.
    /// </summary>
    public enum TagState
    {
        Good,
        Bad,
        Unknown
    }
    /// <summary>
    /// Status of the tag.
    /// </summary>
    public enum TagStatus
    {
        StatusTag,
        DataTag,
        CachedTag,
        Good,
        Unknown
    }

    /// <summary>
    /// Declaration order sets the numbers Admin 0, FieldEngg 1 and Customer 2. Reordering would
    /// change any stored or compared values.
    /// </summary>
    public enum TagUserLevel
    {
        Admin,
        FieldEngg,
        Customer,
    }
}
