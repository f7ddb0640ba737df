using System;
using System.Linq;
using DalneTec.Common;

namespace DalneTec.UI.Wpf.Services
{
    public partial class BasicModeService
    {
        /// <summary>
        /// Switches the application to basic mode and keeps only the views basic mode permits; the others
        /// are closed and dropped from the view settings.
        /// </summary>
        private void ConfigureViews()
        {
            try
            {
                _settings.ApplicationSettings.IsBasicMode = true;
                _settings.ApplicationSettings = _settings.ApplicationSettings;

                var views = _settings.ViewSettings.Views.Where(v => _viewService.IsViewEnabledInBasicMode(v.ViewType)).ToList();
                _viewService.UpdateViews(views);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Failed to configure views for Basic Mode", ex,
                    nameof(ConfigureViews));
                throw;
            }
        }
    }
}
