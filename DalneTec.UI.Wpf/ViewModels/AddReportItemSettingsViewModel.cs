/*
 * Backs the dialog that adds a report item or edits one, letting the user pick a section, a meter
 * or vibration view, a page orientation and a note. Both constructors run Initialize, which takes
 * the sections from the report configuration, keeps only views of the Meter, IpMeter, Vibration
 * and IpVibration types, and stores the item that will receive the result. After ValidateSettings
 * returns true, ReadAsSettings writes the chosen view, note and orientation into that item and
 * returns it. The selected section is not written into the item and is left on SelectedSection.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Resources;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Class for add. report item window view model.
    /// </summary>
    public class AddReportItemSettingsViewModel:BindableBase
    {
        #region Fields
        /// <summary>
        /// The item being filled is a new instance when adding and the caller's own instance when
        /// editing, so ReadAsSettings changes it in place.
        /// </summary>
        private ReportItemSettings _reportItemSettings;

        private List<string> _orientations;
        private string _selectedOrientation;
        private List<SectionSettings> _sections;
        private SectionSettings _selectedSection;
        
        private List<ViewConfiguration> _configuredViews;
        private ViewConfiguration _selectedView;

        private string _note;
        private string _errorMessage;

        #endregion 

        #region Constructor
        /// <summary>
        /// To add new report item
        /// </summary>
        /// <param name="settings"></param>
        public AddReportItemSettingsViewModel(SettingsBase settings)
        {
            // New items default to the first section, view and orientation, and each selection is
            // null when its list is empty.
            Initialize(settings, new ReportItemSettings());
            SelectedSection = _sections.FirstOrDefault();
            SelectedView = _configuredViews.FirstOrDefault();
            SelectedOrientation = _orientations.FirstOrDefault();
        }

        /// <summary>
        /// To edit existing report item
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="reportItem"></param>
        /// <param name="sectionName"></param>
        public AddReportItemSettingsViewModel(SettingsBase settings, ReportItemSettings reportItem, string sectionName)
        {
            Initialize(settings, reportItem);
            // The view is matched by ViewId and the section by name. A view outside the meter and
            // vibration types, or a section name that is not found, leaves that selection null.
            _selectedView = _configuredViews.FirstOrDefault(x => x.ViewId == reportItem.ViewId);
            SelectedSection = _sections.FirstOrDefault(x => x.Name == sectionName);
            _note = reportItem.Note;
            SelectedOrientation = reportItem.Orientation.ToString();
            // Marks edit mode for the bound view.
            IsModified = true;
        }

        private void Initialize(SettingsBase settings, ReportItemSettings reportItem)
        {
            _sections = settings.ReportConfiguration.Sections;
            _configuredViews = settings.ViewSettings.Views.Where(x => x.ViewType == DisplayView.Meter ||
                x.ViewType == DisplayView.IpMeter || x.ViewType == DisplayView.Vibration ||
                x.ViewType == DisplayView.IpVibration).ToList();
            _reportItemSettings = reportItem;
            AddOrientation();
        }

        /// <summary>
        /// Orientations are kept as the enum names, which ReadAsSettings converts back to the enum.
        /// </summary>
        private void AddOrientation()
        {
            _orientations = new List<string>();
            _orientations.Add(Orientation.Landscape.ToString());
            _orientations.Add(Orientation.Portrait.ToString());
        }

        #endregion

        #region Properties
        /// <summary>
        /// Is in edit mode?
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// Gets or sets the list of available orientations.
        /// </summary>
        public List<string> Orientations
        {
            get => _orientations;
            set
            {
                _orientations = value;
                RaisePropertyChanged(nameof(Orientations));
            }
        }

        /// <summary>
        /// Gets or sets the selected orientation.
        /// </summary>
        public string SelectedOrientation
        {
            get => _selectedOrientation;
            set
            {
                _selectedOrientation = value;
                RaisePropertyChanged(nameof(SelectedOrientation));
            }
        }

        /// <summary>
        /// Gets or sets the list of sections.
        /// </summary>
        public List<SectionSettings> Sections
        {
            get => _sections;
            set
            {
                _sections = value;
                RaisePropertyChanged(nameof(Sections));
            }
        }

        /// <summary>
        /// Gets or sets the selected section.
        /// </summary>
        public SectionSettings SelectedSection
        {
            get => _selectedSection;
            set
            {
                _selectedSection = value;
                RaisePropertyChanged(nameof(SelectedSection));
            }
        }
        
        /// <summary>
        /// Gets or sets the list of configured views.
        /// </summary>
        public List<ViewConfiguration> ConfiguredViews
        {
            get => _configuredViews;
            set
            {
                _configuredViews = value;
                RaisePropertyChanged(nameof(ConfiguredViews));
            }
        }

        /// <summary>
        /// Gets or sets the selected configured view.
        /// </summary>
        public ViewConfiguration SelectedView
        {
            get => _selectedView;
            set
            {
                _selectedView = value;
                RaisePropertyChanged(nameof(SelectedView));
            }
        }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                RaisePropertyChanged(nameof(Note));
            }
        }

        /// <summary>
        /// Gets or sets error message.
        /// </summary>
        public string? ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }
        #endregion

        #region Public method
        /// <summary>
        /// Returns true when the settings can be saved. ValidateFields reports the opposite, with
        /// true meaning a problem was found and ErrorMessage set.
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
        /// The only rule is that a view must be selected.
        /// </summary>
        private bool ValidateFields()
        {
            if (_selectedView == null)
            {
                ErrorMessage = StringResources.ReportManagement_Select_ReportItem;
                return true;
            }          
            return false;
        }

        private bool CheckIfViewAlreadyExist()
        {
            foreach (ReportItemSettings reportItemSettings in _selectedSection.ReportItemsSettings)
            {
                if(reportItemSettings.ViewId == _selectedView.ViewId)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Method Record
        /// <summary>
        /// Expects a selected view, which ValidateSettings ensures. The orientation text maps back
        /// by name: the Landscape name gives Landscape, and any other text, including null, gives
        /// Portrait.
        /// </summary>
        public ReportItemSettings ReadAsSettings()
        {
            _reportItemSettings.ViewId = _selectedView.ViewId;
            _reportItemSettings.Note = Note;
            if (SelectedOrientation == ((Orientation)Orientation.Landscape).ToString())
            {
                _reportItemSettings.Orientation = Orientation.Landscape;
            }
            else
            {
                _reportItemSettings.Orientation = Orientation.Portrait;
            }
            return _reportItemSettings;
        }
        #endregion
    }
}
