namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Contains list of possible statuses for a tag.
    /// </summary>
    public enum TagStatusType {
        /// <summary>
        /// Status tags used for HMI, not related to instrument.
        /// </summary>
        StatusTag,
        /// <summary>
        /// Data tags related to instrument.
        /// </summary>
        DataTag,
        /// <summary>
        /// Cached tags used to synchornize changes after communication with instrument.
        /// </summary>
        CachedTag
    }
}
