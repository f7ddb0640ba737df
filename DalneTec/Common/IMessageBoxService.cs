using System;

namespace DalneTec.Common
{
    /// <summary>
    /// Interface for MessageBox service
    /// </summary>
    public interface IMessageBoxService
    {
        /// <summary>
        /// Occurs when [message box request].
        /// </summary>
        public event EventHandler<string> MessageBoxRequest;

        /// <summary>
        /// Call this when message box request needs to be read by the UI.
        /// </summary>
        /// <param name="message">The message.</param>
        public void OnMessageBoxRequest(string message);

        /// <summary>
        /// Occurs when [window alert request].
        /// </summary>
        public event EventHandler<string> WindowAlertRequest;

        /// <summary>
        /// Call this when window alert request needs to be read by the UI.
        /// </summary>
        /// <param name="message">The message.</param>
        public void OnWindowAlertRequest(string message);

        /// <summary>
        /// Occurs when [close request].
        /// </summary>
        public event EventHandler<bool> CloseRequest;

        /// <summary>
        /// Call this when close request needs to be read by the UI.
        /// </summary>
        /// <param name="dialogResult">The dialog result.</param>
        public void OnCloseRequest(bool dialogResult);
    }
}
