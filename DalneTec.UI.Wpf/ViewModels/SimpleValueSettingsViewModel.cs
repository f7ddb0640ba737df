/*
 * Backs the settings dialog of the plain value-display control. It edits the title, title
 * visibility, rounding, text and background brushes, and the data-source tag. Settings are copied
 * into the bindable properties at construction, ValidateFields and ValidateSettings check them,
 * and ReadAsSettings builds a new settings object directly from the properties and the tag picker.
 * Unlike the input variant, it never creates tags, and a data source is always required.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Resources;
using DalneTec.Tags;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using Prism.Mvvm;
using SystemColors = System.Windows.SystemColors;
using System.Windows.Media;
using MediaColor = System.Windows.Media.Color;
using SystemWindow = System.Windows.Window;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class SimpleValueSettingsViewModel : BindableBase
    {
        private const int RoundDigitsMin = 0;
        private const int RoundDigitsMax = 4;
        private string _displayTitle;
        private bool _showDisplayTitle;
        private int _roundDigits;
        private readonly TagStore _tagStore;
        private string _errorMessage;
        /// <summary>
        /// Starts as true and changes only through its public setter.
        /// </summary>
        private bool _allowDataSourceChange = true;
        private Brush _textBackgroundColor;
        private Brush _textColor;

        public SimpleValueSettingsViewModel(SimpleValueControlSettings settings)
        {
            _tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();
            // The picker is created without arguments and without the user-data filter that the
            // input dialog applies.
            TagSelectionVM = new SelectDataTagControlViewModel();
            UpdateFromSettings(settings);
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

        public int RoundDigits
        {
            get => _roundDigits;
            set
            {
                // Out-of-range values are ignored and the previous value is kept. For example, a
                // saved 9 leaves RoundDigits at 0 after UpdateFromSettings.
                if (value >= RoundDigitsMin && value <= RoundDigitsMax)
                {
                    _roundDigits = value;
                    RaisePropertyChanged(nameof(RoundDigits));
                }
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
        public Brush TextBackgroundColor
        {
            get => _textBackgroundColor;
            set
            {
                _textBackgroundColor = value;
                RaisePropertyChanged(nameof(TextBackgroundColor));
            }
        }

        public Brush TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                RaisePropertyChanged(nameof(TextColor));
            }
        }
        public bool AllowDataSourceChange
        {
            get => _allowDataSourceChange;
            set
            {
                _allowDataSourceChange = value;
                RaisePropertyChanged(nameof(AllowDataSourceChange));
            }
        }
        private void UpdateFromSettings(SimpleValueControlSettings settings)
        {
            // The tag is held only in the picker, and ReadAsSettings reads it back from there.
            TagSelectionVM.SetSelectedTag(settings.SelectedTagId);

            DisplayTitle = settings.DisplayTitle;

            ShowDisplayTitle = settings.ShowDisplayTitle;

            RoundDigits = settings.RoundDigits;

            // The brushes are copied as references, so the dialog and the settings it was built
            // from point to the same Brush objects.
            TextBackgroundColor = settings.TextBackgroundColor;

            TextColor = settings.TextColor;

        }

        /// <summary>
        /// Returns true at the first failed check and leaves that check's message in ErrorMessage.
        /// A visible title must be non-empty, and then a tag must be picked.
        /// </summary>
        private bool ValidateFields()
        {

            if (_showDisplayTitle && string.IsNullOrEmpty(_displayTitle))
            {
                ErrorMessage = StringResources.SimpleValueControl_Settings_Title;

                return true;
            }
            if (TagSelectionVM.SelectedTag == null)
            {
                ErrorMessage = StringResources.SimpleValueControl_Settings_DataSource;

                return true;
            }
            return false;
        }
        /// <summary>
        /// Reverses the error flag, so true means both checks passed.
        /// </summary>
        internal bool ValidateSettings()
        {
            if (ValidateFields())
            {
                return false;
            }
            return true;
        }


        internal SimpleValueControlSettings ReadAsSettings()
        {
            // The tag comes from the picker's current selection, not from a cached copy, so the
            // tag chosen last in the dialog is the one saved.
            var settings = new SimpleValueControlSettings(
                TagSelectionVM.SelectedTag,
                DisplayTitle,
                ShowDisplayTitle,
                RoundDigits,
                TextBackgroundColor,
                TextColor);
            return settings;
        }
    }
}
