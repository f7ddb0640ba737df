/*
 * Wraps a GroupSettings for a group list and reads its name and cameras live from it.
 * UpdateFromSettings must be called after the settings change so bindings refresh.
 */
using DalneTec.Common.Settings.AssetMonitor;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class GroupViewListItem : BindableBase
    {
        private GroupSettings _settings;

        public GroupViewListItem(GroupSettings settings)
        {
            _settings = settings;
        }

        public void UpdateFromSettings()
        {
            RaisePropertyChanged(nameof(GroupName));
            RaisePropertyChanged(nameof(Cameras));
        }

        public GroupSettings Settings => _settings;

        public string GroupName => _settings.Name;

        /// <summary>
        /// Example: cameras "A" and "B" display as "A, B".
        /// </summary>
        public string Cameras => string.Join(", ", _settings.Cameras);
    }
}
