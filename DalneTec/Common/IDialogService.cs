using System;

namespace DalneTec.Common
{
    /// <summary>
    /// Interface for dialog service
    /// </summary>
    public interface IDialogService : IDisposable
    {
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>nullable bool value</returns>
        public bool? ShowDialog(object viewModel, params object[] args);

        /// <summary>
        /// Shows a new dialog.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <returns>nullable bool value</returns>
        public bool? ShowNewDialog(object viewModel);

        /// <summary>
        /// Shows a new dialog.
        /// </summary>
        /// <returns>nullable bool value</returns>
        public bool? ShowNewDialog();


        /// <summary>
        /// Shows the dialog based on the parameters of the already registered viewModel in the current active dialog service
        /// </summary>
        /// <returns>nullable bool value</returns>
        public bool? ShowDialog();

        /// <summary>
        /// Shows the window.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public void Show(object viewModel);

    }
}
