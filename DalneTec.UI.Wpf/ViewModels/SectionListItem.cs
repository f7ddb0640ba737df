/*
 * Represents one section as a list row. It holds the section's SectionSettings, the display
 * collection of its report item rows, and the selected item. Each of its five commands calls the
 * matching callback with this row. The owner fills the report item rows through AddReportItem, and
 * Name is recomputed from the settings only when UpdateDescription is called.
 */
using DalneTec.Common.Settings;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class SectionListItem : BindableBase
    {
        #region private members

        private SectionSettings _sectionSettings;
        private ObservableCollection<ReportListItem> _reportListItems;
        private ReportListItem _selectedReportListItem;
        #endregion

        #region constructor
        /// <summary>
        /// SectionListItem constructor.
        /// </summary>
        /// <param name="sectionSettings">Section Settings</param>
        /// <param name="editCallback">Callback function for Edit command</param>
        /// <param name="deleteCallback">Callback function for Delete command</param>
        /// <param name="moveUpCallback">Callback function for MoveUp command</param>
        /// <param name="moveDownCallback">Callback function for MoveDown command</param>
        /// <param name="previewWindowCallback">Callback function for PreviewWindow command</param>
        public SectionListItem(SectionSettings sectionSettings, Action<SectionListItem> editCallback, Action<SectionListItem> deleteCallback, 
            Action<SectionListItem> moveUpCallback, Action<SectionListItem> moveDownCallback, Action<SectionListItem> previewWindowCallback)
        {
            _sectionSettings = sectionSettings;
            // Each lambda captures this row, so one handler in the owner serves every row and
            // learns which row raised the command.
            EditCommand = new DelegateCommand(() => editCallback(this));
            DeleteCommand = new DelegateCommand(() => deleteCallback(this));
            MoveUpCommand = new DelegateCommand(() => moveUpCallback(this));
            MoveDownCommand = new DelegateCommand(() => moveDownCallback(this));
            PreviewWindowCommand = new DelegateCommand(() => previewWindowCallback(this));

            _reportListItems = new ObservableCollection<ReportListItem>();
            // The collection was created on the line above, so the selection always starts as
            // null.
            _selectedReportListItem = _reportListItems.FirstOrDefault();
            
            // Called here so Name is filled from the settings before the row is first shown.
            UpdateDescription();
        }

        #endregion

        #region public properties
        /// <summary>
        /// A read-only reference to one collection that the owner adds to, removes from and swaps
        /// within. Changes to it do not touch SectionSettings.
        /// </summary>
        public ObservableCollection<ReportListItem> ReportListItems { get { return _reportListItems; } }

        public ReportListItem SelectedReportListItem
        {
            get { return _selectedReportListItem; }
            set
            {
                _selectedReportListItem = value;
                RaisePropertyChanged(nameof(SelectedReportListItem));
            }
        }

        /// <summary>
        /// Adds only to the display collection and does not touch SectionSettings; the owner adds
        /// the item to the settings separately.
        /// </summary>
        public void AddReportItem(ReportListItem reportListItem)
        {
            _reportListItems.Add(reportListItem);
        }

        /// <summary>
        /// Fixed at construction; the owner finds rows by comparing this reference.
        /// </summary>
        public SectionSettings SectionSettings
        {
            get { return _sectionSettings; }
        }
        #endregion

        #region public commands
        public ICommand EditCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        public ICommand MoveUpCommand { get; private set; }

        public ICommand MoveDownCommand { get; private set; }

        public ICommand PreviewWindowCommand { get; private set; }
        #endregion

        #region public methods
        public string Name { get; private set; }

        public string Description { get; private set; }

        public void UpdateDescription()
        {
            // Update Name
            StringBuilder stringBuilder = new StringBuilder();
            if (this._sectionSettings != null)
            {
                // Name becomes the section name followed by a space, for example "Summary " for a
                // section named Summary, or an empty string when there are no settings.
                stringBuilder.Append(this._sectionSettings.Name + " ");
            }
            this.Name = stringBuilder.ToString();
            
            // Updated Description
            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(Description));
        }
        #endregion
    }
}
