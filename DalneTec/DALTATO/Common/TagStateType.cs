namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Keeps track of tag validity.
    /// </summary>
    public enum TagStateType {
        /// <summary>
        /// Tag contains valid value.
        /// </summary>
        Good,
        /// <summary>
        /// Tag contains invalid value.
        /// </summary>
        Bad,
        /// <summary>
        /// Tag state is unknown.
        /// </summary>
        Unknown
    }
}
