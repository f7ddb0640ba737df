using System;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Interface for Showing Dialog Views
    /// </summary>
    public interface IDialogService : IDisposable
    {
        /// <summary>
        /// Displays a Dialog View
        /// </summary>
        /// <param name="viewModel">ViewModel supporting the Dialog</param>
        /// <param name="args">Arguments To Pass To Dialog</param>
        /// <returns>Dialog Result</returns>
        bool? ShowDialog(object viewModel, params object[] args);

        /// <summary>
        /// Displays a new Dialog view
        /// </summary>
        /// <param name="viewModel">Viewmodel supporting the Dialog</param>
        bool? ShowNewDialog(object viewModel);

        /// <summary>
        /// Displays a new Dialog View
        /// </summary>
        bool? ShowNewDialog();

        /// <summary>
        /// Displays Dialog View
        /// </summary>
        bool? ShowDialog();

        /// <summary>
        /// Displays a non-blocking window
        /// </summary>
        /// <param name="viewModel">Viewmodel supporting the Show Window</param>
        void Show(object viewModel);
    }
}
