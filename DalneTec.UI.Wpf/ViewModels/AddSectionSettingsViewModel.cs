/*
 * Backs the dialog that adds a report section or edits one, holding its name, title and header.
 * Initialize copies the section's values into the bound properties and keeps the report
 * configuration for the name check. ValidateSettings stops at the first failing rule and sets
 * ErrorMessage, and ReadAsSettings then writes the values back into the same section object. In
 * edit mode the name is neither validated nor written back, so an existing section keeps its name.
 */
using DalneTec.Common.Settings;
using DalneTec.Common;
using DalneTec.UI.Wpf.Resources;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Class for add/edit section view model.
    /// </summary>
    public class AddSectionSettingsViewModel : BindableBase
    {
        #region Fields
        /// <summary>
        /// Used only to look up existing section names when adding.
        /// </summary>
        private ReportConfiguration _reportSectionConfiguration;
        private SectionSettings _section;

        private string _name;
        private string _title;
        private string _header;
        private string? _errorMessage;
        #endregion
        #region Constructor
        /// <summary>
        /// To add new section
        /// </summary>
        /// <param name="settings"></param>
        public AddSectionSettingsViewModel(SettingsBase settings)
        {
            Initialize(settings, new SectionSettings());
        }

        /// <summary>
        /// To edit existing section
        /// </summary>
        /// <param name="section"></param>
        /// <param name="settings"></param>
        public AddSectionSettingsViewModel(SectionSettings section, SettingsBase settings)
        {            
            Initialize(settings, section);
            IsModified = true;
        }

        private void Initialize(SettingsBase settings, SectionSettings section)
        {
            // The section is kept by reference, so ReadAsSettings updates the caller's object when
            // editing.
            _section = section;
            _reportSectionConfiguration = settings.ReportConfiguration;
            _name = section.Name;
            _title = section.Title;
            _header = section.Header;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Is in edit mode?
        /// </summary>
        public bool IsModified { get; private set; }
        /// <summary>
        /// Gets name of the section.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Gets title of the section.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Gets header of the section.
        /// </summary>
        public string? Header
        {
            get => _header;
            set
            {
                _header = value;
                RaisePropertyChanged(nameof(Header));
            }
        }

        /// <summary>
        /// Gets or sets error meassage.
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Inverts ValidateFields so that true means the values are valid.
        /// </summary>
        public bool ValidateSettings()
        {
            if (ValidateFields())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true when a rule fails. The name rules apply only when adding: the name must be
        /// non-empty and must not match an existing section. Title and header must be non-empty in
        /// both modes, and text made only of spaces counts as entered because IsNullOrEmpty is
        /// used.
        /// </summary>
        private bool ValidateFields()
        {
            if (!IsModified)
            {
                if(string.IsNullOrEmpty(Name))
                {
                    ErrorMessage = StringResources.ReportManagement_Enter_SectionName;
                    return true;
                }
                if(CheckSectionNameExist())
                {
                    ErrorMessage = StringResources.ReportManagement_SectionName_AlreadyExist;
                    return true;
                }
            }
            if(string.IsNullOrEmpty(Title))
            {
                ErrorMessage = StringResources.ReportManagement_Enter_SectionTitle;
                return true;
            }
            if (string.IsNullOrEmpty(Header))
            {
                ErrorMessage = StringResources.ReportManagement_Enter_SectionHeader;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Exact, case-sensitive match against every configured section name, e.g. "Summary"
        /// clashes with "Summary" but not with "summary".
        /// </summary>
        private bool CheckSectionNameExist()
        {
            foreach (SectionSettings sectionSettings in _reportSectionConfiguration.Sections)
            {
                if (sectionSettings.Name == Name)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Method Record
        /// <summary>
        /// Call after ValidateSettings returns true. Returns the same section object it was given,
        /// updated in place.
        /// </summary>
        public SectionSettings ReadAsSettings()
        {
            if(!IsModified)
            {
                _section.Name = Name;
            }
            _section.Title = Title;
            _section.Header = Header;
            return _section;
        }
        #endregion
    }
}
