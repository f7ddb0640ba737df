/*
 * Backs the settings dialog of the value-input control. It edits the title, title visibility,
 * rounding and data source, and it can also define a new user-data tag with a name, type and
 * value. ValidateFields returns true at the first failed check and puts that check's message in
 * ErrorMessage; ValidateSettings turns this into a pass flag. After the dialog is accepted,
 * AddNewUserData must run before ReadAsSettings, because SelectedTag, the tag that ReadAsSettings
 * saves, is filled only by AddNewUserData.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Resources;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Processors;
using DalneTec.Processors.CustomTag;
using DalneTec.Tags;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class SimpleValueInputSettingsViewModel : MessageViewModel
    {
        private const int RoundDigitsMin = 0;
        private const int RoundDigitsMax = 4;
        private string _displayTitle;
        private bool _showDisplayTitle;
        private bool _addNewTag;
        private string _name;
        private TypeOfTag _selectedTagType;
        private CustomTagService _customTagService;
        private string _queryExpressionString;
        private int _roundDigits;
        private string _errorMessage;
        private TagId _selectedTag;

        public SimpleValueInputSettingsViewModel(SimpleValueControlSettings settings)
        {
            _customTagService = ServiceLocator.Current.GetInstance<CustomTagService>();
            TagSelectionVM = new SelectDataTagControlViewModel(false, false);
            TagSelectionVM.FilterUserDataTags();
            UpdateFromSettings(settings);
            // TagType has a private setter and raises no change notification, so the list is built
            // here in the constructor, before any view binds to it.
            InitialiseComboBoxes();
        }

        public SelectDataTagControlViewModel TagSelectionVM { get; }

        public string DisplayTitle
        {
            get => _displayTitle;
            set
            {
                _displayTitle = value;
                RaisePropertyChanged(nameof(DisplayTitle));
            }
        }

        public bool ShowDisplayTitle
        {
            get => _showDisplayTitle;
            set
            {
                _showDisplayTitle = value;
                RaisePropertyChanged(nameof(ShowDisplayTitle));
            }
        }
        public bool AddNewTag
        {
            get => _addNewTag;
            set
            {
                _addNewTag = value;
                RaisePropertyChanged(nameof(AddNewTag));
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public List<Tuple<TypeOfTag, string>> TagType { get; private set; }
        public TagId SelectedTag
        {
            get => _selectedTag;
            set
            {
                _selectedTag = value;
                RaisePropertyChanged(nameof(SelectedTag));
            }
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
        public string QueryExpressionString
        {
            get => _queryExpressionString;
            set
            {
                _queryExpressionString = value;
                RaisePropertyChanged(nameof(QueryExpressionString));
            }
        }
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        public int RoundDigits
        {
            get => _roundDigits;
            set
            {
                // Values outside 0 to 4 are dropped silently and the old value stays. For example,
                // a stored 6 read by UpdateFromSettings leaves RoundDigits at its initial 0.
                if (value >= RoundDigitsMin && value <= RoundDigitsMax)
                {
                    _roundDigits = value;
                    RaisePropertyChanged(nameof(RoundDigits));
                }
            }
        }

        private void UpdateFromSettings(SimpleValueControlSettings settings)
        {
            // Only the picker's selection is set here. SelectedTag stays unset until
            // AddNewUserData copies the picker's choice into it.
            TagSelectionVM.SetSelectedTag(settings.SelectedTagId);

            DisplayTitle = settings.DisplayTitle;

            ShowDisplayTitle = settings.ShowDisplayTitle;

            RoundDigits = settings.RoundDigits;

        }
        private void InitialiseComboBoxes()
        {
            // Number, String and Bool are the three choices offered; in ValidateFields, only
            // Number gets a check on its value.
            TagType = new List<Tuple<TypeOfTag, string>>()
            {
               new Tuple<TypeOfTag, string>(TypeOfTag.Number,CommonStrings.TagType_Number),
               new Tuple<TypeOfTag, string>(TypeOfTag.String,CommonStrings.TagType_String),
               new Tuple<TypeOfTag, string>(TypeOfTag.Bool,CommonStrings.TagType_Bool),
            };

        }
        /// <summary>
        /// Returns true when a check fails, the reverse of ValidateSettings. It stops at the first
        /// failure, so ErrorMessage holds one message; on success, ErrorMessage keeps whatever it
        /// held before.
        /// </summary>
        private bool ValidateFields()
        {
            // The new-tag checks run only while a tag is being added. They run in this order, so
            // the first failing rule decides the message.
            if (AddNewTag)
            {
                if (string.IsNullOrEmpty(Name))
                {
                    ErrorMessage = StringResources.UserData_Name_cannot_be_empty;

                    return true;
                }
                // The space test comes before the general character test, so "Tank 1" reports the
                // space rule while "Tank_1" reports the special-character rule.
                // char.IsLetterOrDigit accepts letters of any script, so "Größe" passes.
                if (Name.Contains(" "))
                {
                    ErrorMessage = StringResources.UserData_Name_cannot_have_space;

                    return true;
                }
                if (Name.Any(ch => !char.IsLetterOrDigit(ch)))
                {
                    ErrorMessage = StringResources.UserData_Name_cannot_have_special_chars;

                    return true;
                }
                if (string.IsNullOrWhiteSpace(QueryExpressionString))
                {
                    ErrorMessage = StringResources.UserData_Value_cannot_be_empty;

                    return true;
                }
                // Only numeric tags get a format check on their value; string and bool tags accept
                // any non-blank text.
                if (SelectedTagType == TypeOfTag.Number && !IsNumeric(QueryExpressionString))
                {
                    ErrorMessage = StringResources.UserData_Not_A_Number;

                    return true;
                }
                if (_customTagService.CheckForDuplicateName(Name))
                {
                    ErrorMessage = StringResources.UserData_Value_Duplicate;

                    return true;
                }
            }
            if (_showDisplayTitle && string.IsNullOrEmpty(_displayTitle))
            {
                ErrorMessage = StringResources.SimpleValueControl_Settings_Title;

                return true;
            }
            // A data source is required only when no new tag is being added, because
            // AddNewUserData makes the new tag the source.
            if (TagSelectionVM.SelectedTag == null && !AddNewTag)
            {
                ErrorMessage = StringResources.SimpleValueControl_Settings_DataSource;

                return true;
            }
            return false;
        }
        public bool IsNumeric(string Expression)
        {
            // Parsing uses the invariant culture with every number style allowed, so "1,000.5" and
            // "1e3" pass. The control, by contrast, parses typed values in the operator's culture.
            bool isNum = Double.TryParse(Expression, NumberStyles.Any,
               NumberFormatInfo.InvariantInfo, out _);
            return isNum;
        }
        internal bool ValidateSettings()
        {
            if (ValidateFields())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads SelectedTag, not the picker, so the tag id stays unset unless AddNewUserData ran
        /// first.
        /// </summary>
        internal SimpleValueInputControlSettings ReadAsSettings()
        {
            var settings = new SimpleValueInputControlSettings()
            {
                SelectedTagId = SelectedTag,
                DisplayTitle = DisplayTitle,
                ShowDisplayTitle = ShowDisplayTitle,
                RoundDigits = RoundDigits
            };
            return settings;
        }
        internal void AddNewUserData(IDictionary<TagId, Tags.Tag> tagList)
        {
            // The picker's choice is copied first, so it is the tag that gets saved when no new
            // tag is added.
            SelectedTag = TagSelectionVM.SelectedTag;
            if (AddNewTag)
            {
                UserDataItem userDataItem = new UserDataItem();
                userDataItem.Name = Name;
                userDataItem.TagType = SelectedTagType;
                userDataItem.QueryExpressionString = QueryExpressionString;
                // The tag is added to the store before the lookup below, which expects tagList to
                // then hold a key with the new name. The id found there replaces the picked tag.
                _customTagService.AddTagToTagStore(userDataItem, true);
                KeyValuePair<TagId, Tags.Tag> result = tagList.FirstOrDefault(x => x.Key.TagName == Name);
                SelectedTag = TagId.TagIdFromString(result.Key.TagID);
                // The new item is also recorded in the user-data configuration, which is then
                // assigned back to itself.
                ru.UserDataConfiguration.AddUserDataItem(userDataItem);
                ru.UserDataConfiguration = ru.UserDataConfiguration;
            }
        }
    }
}
