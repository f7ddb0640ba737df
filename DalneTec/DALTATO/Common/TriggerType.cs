namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Contains list of available options of trigger can operate in.
    /// </summary>
    public enum TriggerType {
        /// <summary>
        /// Operate on conditions.
        /// </summary>
        Conditional,
        /// <summary>
        /// Operate on percentage change between references.
        /// </summary>
        Percentage
    }
}
