/*
 * Builds its own view model and gives it a dialog service for adding user data tags. The window
 * closes when the view model raises CloseRequest, and the event's bool becomes the DialogResult.
 * The view model is disposed only on that close path.
 */
using DalneTec.UI.Wpf.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    public partial class UserDataConfiguration : RadWindow, IDisposable
    {
        private UserDataConfigurationViewModel _viewModel;
        public UserDataConfiguration()
        {
            InitializeComponent();

            _viewModel = new UserDataConfigurationViewModel();
            _viewModel.AddUserDataWindowDialog = new DialogService<AddUserDataTagWindow>();
            DataContext = _viewModel;
            // This handler is removed only in Dispose.
            _viewModel.CloseRequest += _viewModel_CloseRequest;
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// The view model picks the result itself, for example true on accept and false on cancel.
        /// </summary>
        private void _viewModel_CloseRequest(object? sender, bool e)
        {
            DialogResult = e;

            // Disposed before Close, so nothing on the view model should be used after this point.
            _viewModel?.Dispose();
            Close();
        }

        /// <summary>
        /// Only unhooks the handler and does not dispose the view model.
        /// </summary>
        public void Dispose()
        {
            if (_viewModel != null)
            {
                _viewModel.CloseRequest -= _viewModel_CloseRequest;
            }

        }
    }
}
