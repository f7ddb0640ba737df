namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Contains various user levels of user defined tag.
    /// </summary>
    public enum TagUserLevelType {
        /// <summary>
        /// Admin user level.
        /// </summary>
        Admin,
        /// <summary>
        /// Field Engineer user level.
        /// </summary>
        FieldEngg,
        /// <summary>
        /// Customer user level.
        /// </summary>
        Customer
    }
}
