/*
 * Keeps the isotherm colour groups of a palette view in step with the slag-detection settings,
 * which are stored as one serialized string setting in ApplicationSettings. The constructor picks
 * the playback or the live setting name, parses that setting into a SlagSettings and subscribes to
 * SettingChanged. Each later change to that setting is parsed again, and its slag and steel
 * colours and temperature bounds are copied onto the two colour groups. Dispose has to run to
 * remove the subscription.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.UI.Wpf.DisplaySettings;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagPaletteControlViewModel : PaletteControlViewModel
    {
        private SlagSettings _slagSettings;
        private string _settingsName;

        public SlagPaletteControlViewModel(PaletteSettings paletteSettings, UserDefinedConfigurationList userDefinedConfigurationList = null , bool isPlaybackView = false)
            : base(paletteSettings, userDefinedConfigurationList)
        {
            // The name chosen here is the only one the change handler reacts to, so a playback
            // view ignores edits to the live setting and the other way round.
            _settingsName = isPlaybackView ? SlagSettings.PlaybackSettingsName : SlagSettings.SettingsName;
            _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(_settingsName).Value);

            ru.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;
        }

        private void ApplicationSettings_SettingChanged(object sender, Common.SettingChangedEventArgs e)
        {
            // SettingChanged is raised for every setting, so other names are skipped and unrelated
            // changes cause no reparse.
            if (e.SettingName == _settingsName)
            {
                _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(_settingsName).Value);
                // Colour group 1 takes the slag colour and group 2 the steel colour.
                this.IsothermVM.ColorGroup1.Color = _slagSettings.DisplaySettings.SlagColor;
                this.IsothermVM.ColorGroup2.Color = _slagSettings.DisplaySettings.SteelColor; 
                this.IsothermVM.ColorGroup1.ColorMin = _slagSettings.DetectionSettings.ApparentSlagTempRangeStart;
                this.IsothermVM.ColorGroup1.ColorMax = _slagSettings.DetectionSettings.ApparentSlagTempRangeEnd;
                this.IsothermVM.ColorGroup2.ColorMin = _slagSettings.DetectionSettings.ApparentSteelTempRangeStart;
                this.IsothermVM.ColorGroup2.ColorMax = _slagSettings.DetectionSettings.ApparentSlagTempRangeStart;   
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            if (_slagSettings is not null)
            {
                // Removing the handler stops the settings source from keeping this view model
                // reachable and calling it after disposal.
                ru.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;
            }
        }

    }
}
