/*
 * Lists live or playback data tags for slag detection in a grid and names each tag by the
 * user-defined display name held in the slag settings. The data view type picks which settings key
 * is read, so the constructor must run UpdateViewByDataType before it loads the settings. Any
 * settings change reloads them and refreshes the names and values of every listed tag.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.SlagDetection;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagLiveGridViewControlViewModel : LiveGridViewControlViewModel
    {
        private SlagSettings _slagSettings;
        private string _settingName;
        private DataViewType _dataViewType;

        public SlagLiveGridViewControlViewModel(string viewId, DataViewType dataViewType)
            : base(viewId)
        {
            _viewId = viewId;
            _dataViewType = dataViewType;
            // Sets _settingName, which the next line needs in order to read the settings.
            UpdateViewByDataType();
            _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(_settingName).Value);
            ru.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;
            ShowDisplayName = true;
        }

        protected override LiveViewTag CreateViewTag(TagId tagId)
        {
            LiveViewTag viewTag = new LiveViewTag(tagId);
            // Without settings, the tag shows its raw tag name.
            if (_slagSettings != null)
            {
                viewTag.DisplayName = _slagSettings.UserDataTagSettings.GetDisplayName(tagId.TagName);
            }
            else
            {
                viewTag.DisplayName = tagId.TagName;
            }
            return viewTag;
        }

        private void UpdateViewByDataType()
        {
            switch (_dataViewType)
            {
                case DataViewType.LiveDefault:
                case DataViewType.LiveSteel:
                case DataViewType.LiveSlag:
                    {
                        _settingName = SlagSettings.SettingsName;
                        break;
                    }
                case DataViewType.PlaybackDefault:
                case DataViewType.PlaybackSteel:
                case DataViewType.PlaybackSlag:
                    {
                        _settingName = SlagSettings.PlaybackSettingsName;
                        break;
                    }
                default:
                    // Other view types leave _settingName unset.
                    return;
            }
        }

        private void ApplicationSettings_SettingChanged(object sender, Common.SettingChangedEventArgs e)
        {
            // Reloads on every setting change, whatever the name of the changed setting.
            _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(_settingName).Value);
            UpdateTagOnChangeOfSettings();
        }

        private void UpdateTagOnChangeOfSettings()
        {
            // Both the display name and the value are re-read from the settings for each tag
            // already in the collection.
            foreach (LiveViewTag tag in LiveViewTagCollection)
            {
                tag.DisplayName = _slagSettings.UserDataTagSettings.GetDisplayName(tag.TagName);
                tag.TagValue = _slagSettings.UserDataTagSettings.GetUserDataTagValue(tag.TagName).ToString();
            }
            RaisePropertyChanged(nameof(LiveViewTagCollection));
        }
    }
}
