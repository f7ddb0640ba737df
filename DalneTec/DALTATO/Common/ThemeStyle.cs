namespace DalneTec.DALTATO.Common {

    /// <summary>
    /// Contains list of themes that can be applied to application.
    /// </summary>
    public enum ThemeStyle {
        /// <summary>
        /// Applies light theme.
        /// </summary>
        Light,
        /// <summary>
        /// Applies dark theme.
        /// </summary>
        Dark
    }
}
