namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Contains list of modes in which the tag value can be updated.
    /// </summary>
    public enum TagModeType {
        /// <summary>
        /// Tag updated when the application is in design mode.
        /// </summary>
        DesignTime,
        /// <summary>
        /// Tag updated when the application is in runtime mode.
        /// </summary>
        RunTime
    }
}
