namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Contains list of roles that can be assgined to the user based on
    /// authenticated level.
    /// </summary>
    public enum UserRole {
        /// <summary>
        /// Limited user who can view live data and saved data in historian.
        /// </summary>
        Guest,
        /// <summary>
        /// Normal user who can acquire live data, edit setup, configuration and see saved data.
        /// </summary>
        Supervisor,
        /// <summary>
        /// Superior user who has complete access to the application.
        /// </summary>
        Administrator
    }
}
