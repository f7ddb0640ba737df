/*
 * Builds the no-licence window and wires its view model with two dialog services given that window
 * plus the basic mode service, so the window can open activation and exception dialogs and switch
 * to basic mode.
 */
using System;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.Views;

namespace DalneTec.UI.Wpf.Services
{
    public class NoLicenseWindowFactory : INoLicenseWindowFactory
    {
        private readonly NoLicenseWindowViewModel _viewModel;
        private readonly IBasicModeService _basicModeService;

        public NoLicenseWindowFactory(
            NoLicenseWindowViewModel viewModel,
            IBasicModeService basicModeService)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _basicModeService = basicModeService ?? throw new ArgumentNullException(nameof(basicModeService));
        }

        public NoLicenceWindow Create()
        {
            var window = new NoLicenceWindow(_viewModel);
            // The same view model instance is reused on every call, so each Create overwrites
            // these properties for the newest window.
            _viewModel.LicenseActivationDialog = new DialogService<LicenseActivationWindow>(window);
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>(window);
            _viewModel.BasicModeService = _basicModeService;
            return window;
        }
    }
}
