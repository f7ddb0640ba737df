/*
 * Drives the value-input display control. The operator types a value for the selected tag, and
 * that value is written to the tag store and to the user-data items of the same name. The
 * constructor sets _viewId, parses the stored settings for that id, copies them into the display
 * properties and then calls GetTagUpdate; each step relies on the one before it. The settings
 * dialog runs through SimpleValueInputSettingsViewModel, and its result replaces, saves and
 * reapplies the settings.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.ViewModels;
using System.Globalization;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class SimpleValueInputControlViewModel : SimpleValueControlViewModel
    {
        private TypeOfTag _selectedTagType;
        public SimpleValueInputControlViewModel(string viewId) : base(viewId)
        {

            _viewId = viewId;

            // String is the starting type, so EditUserData stores typed text unchanged until
            // SelectedTypeOfTag sets another type.
            SelectedTagType = TypeOfTag.String;
            LoadSettings();
            SetDisplaySettings();
            GetTagUpdate();
        }

        public TypeOfTag SelectedTagType
        {
            get => _selectedTagType;
            set
            {
                _selectedTagType = value;
                RaisePropertyChanged(nameof(SelectedTagType));
            }
        }
        public bool IsTagSelected
        {
            // A null id and an id whose text is "_" both count as no selection. The property has
            // no setter, so OnShowSettings raises its change notification by hand.
            get { return SelectedTagId != null && SelectedTagId.ToString() != "_"; }
        }

        public override void EditUserData()
        {
            if (string.IsNullOrWhiteSpace(TagValue) || TagValue == InvalidValueMarker) { return; }
            string exp;
            // Numbers are parsed in the operator's culture and stored in invariant form, e.g.
            // "3,5" typed under a comma-decimal culture is stored as "3.5". Text that does not
            // parse, and any value for a string tag, is stored as typed.
            if (SelectedTagType != TypeOfTag.String && double.TryParse(TagValue, NumberStyles.Float, CultureInfo.CurrentCulture, out double res))
            {
                exp = res.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                exp = TagValue;
            }
            // The store is updated whatever SelectedTagId holds; only the configuration write-back
            // below is guarded by the null check.
            _tagStore.UpdateTag(SelectedTagId, exp);
            if (SelectedTagId != null)
            {
                var userDataItems = ru.UserDataConfiguration.UserDataItems;
                // Every item whose Name equals the tag name gets the same text, so items sharing a
                // name are all updated. The list and the configuration are then assigned back to
                // themselves.
                for (int i = 0; i < userDataItems.Count; ++i)
                {
                    if (userDataItems[i].Name == SelectedTagId.TagName)
                    {
                        userDataItems[i].QueryExpressionString = exp;
                    }
                }
                ru.UserDataConfiguration.UserDataItems = userDataItems;
                ru.UserDataConfiguration = ru.UserDataConfiguration;
            }
        }
        public override void OnShowSettings()
        {
            SimpleValueInputSettingsViewModel viewModel = null;
            try
            {
                viewModel = new SimpleValueInputSettingsViewModel(_simpleValueSettings);
                var isOk = SettingsDialog.ShowDialog(viewModel);

                if (isOk == true)
                {
                    // This must run before ReadAsSettings. It copies the picked tag into
                    // SelectedTag, or replaces it with the id of a newly created tag, and
                    // ReadAsSettings builds the settings from that property.
                    viewModel.AddNewUserData(_tagStore.TagList);
                    _simpleValueSettings = viewModel.ReadAsSettings();
                    SaveDisplaySettings();
                    SetDisplaySettings();
                    GetTagUpdate();
                    RaisePropertyChanged("IsTagSelected");
                }
            }
            catch (System.Exception exception)
            {
                // A failure while building the dialog, showing it or applying its result is logged
                // and shown. Steps that finished before the failure keep their effect.
                ErrorLogService.Error(this.GetType(), "Unable to open simple value settings window", exception);
                ExceptionWindowViewModel vm = new ExceptionWindowViewModel(exception);
                var x = ExceptionWindowDialog.ShowDialog(vm);
            }
        }
        public override void SetDisplaySettings()
        {
            SelectedTagId = _simpleValueSettings.SelectedTagId;

            DisplayTitle = _simpleValueSettings.DisplayTitle;

            ShowDisplayTitle = _simpleValueSettings.ShowDisplayTitle;
            RoundDigits = _simpleValueSettings.RoundDigits;
        }

        public override void LoadSettings()
        {
            _simpleValueSettings = SimpleValueInputControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewId).Value);
        }
        public override void SelectedTypeOfTag(TypeOfTag typeOfTag)
        {
            SelectedTagType = typeOfTag;
        }
    }
}
