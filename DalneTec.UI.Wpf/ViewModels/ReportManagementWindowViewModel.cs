/*
 * Lets the user edit the report layout and produce PDF previews and the report file. The layout is
 * made of sections, the report items in each section, and the output settings. The constructor
 * mirrors the configuration's sections into SectionListItems; each row holds ReportListItems and
 * callbacks into this class, so edit, delete, move and preview actions raised from a row arrive
 * here. Add and edit actions open a dialog through a DialogService, and they change the
 * configuration objects and the rows only when that dialog returns true. Pages are built by
 * resolving each report item's view through ViewService and asking ReportHelper for bitmap and
 * analysis pages.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Reports;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Telerik.Windows.Documents.Fixed.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DalneTec.Devices.Api.Level1;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Edits ru.ReportConfiguration in place and mirrors it in SectionListItems for
    /// display; preview and export render views through ViewService.
    /// </summary>
    public class ReportManagementWindowViewModel : MessageViewModel
    {
        #region private members
        /// <summary>
        /// Extension passed to the file name generator for the exported report.
        /// </summary>
        private const string PdfExtn = ".pdf";
        /// <summary>
        /// The rows' SectionSettings are the same objects as this configuration's sections, so
        /// adding or removing report items on them changes the configuration.
        /// </summary>
        private ReportConfiguration _reportConfiguration;
        /// <summary>
        /// Display mirror of the sections. It starts in configuration order, and rows are matched
        /// back to sections by reference.
        /// </summary>
        private ObservableCollection<SectionListItem> _sectionListItems;
        private SectionListItem _selectedSectionListItem;
        /// <summary>
        /// Used here only to look up view names for report item rows by ViewId.
        /// </summary>
        private ViewSettings _viewSettings;
        /// <summary>
        /// Resolves a report item's ViewId to a live view object that may supply report pages.
        /// </summary>
        private ViewService _viewService;
        #endregion

        #region constructor
        public ReportManagementWindowViewModel() : base()
        {
            _reportConfiguration = ru.ReportConfiguration;
            _viewSettings = ru.ViewSettings;
            _viewService = ServiceLocator.Current.GetInstance<ViewService>();

            AddSectionSettingsCommand = new DelegateCommand(AddSectionSettings);
            PreviewWindowSectionCommand = new DelegateCommand(PreviewWindowSection);
            AddReportItemSettingsCommand = new DelegateCommand(AddReportItemSettings);
            ReportManagementSettingsCommand = new DelegateCommand(AddReportManagementSettings);

            SectionSettingsWindowDialog = new DialogService<AddSectionSettingsWindow>();
            ReportItemSettingsWindowDialog = new DialogService<AddReportItemSettingsWindow>();
            ReportPreviewWindowDialog = new DialogService<ReportManagementPreviewWindow>();
            ReportManagementSettingsWindowDialog = new DialogService<ReportManagementSettingsWindow>();

            _sectionListItems = new ObservableCollection<SectionListItem>();

            // Each section gets a row whose callbacks are this class's handlers. The row then gets
            // one ReportListItem per configured report item, in configuration order.
            foreach (var sectionSettings in _reportConfiguration.Sections)
            {
                var sectionListItem = new SectionListItem(sectionSettings, EditSection, DeleteSection, MoveUp, MoveDown, PreviewWindowReportItem);
                _sectionListItems.Add(sectionListItem);

                foreach (var reportItem in sectionSettings.ReportItemsSettings)
                {
                    // A report item that refers to a view id missing from ViewSettings gets a null
                    // view name.
                    var viewName = _viewSettings.Views.FirstOrDefault(x => x.ViewId == reportItem.ViewId)?.ViewName;
                    sectionListItem.AddReportItem(new ReportListItem(sectionSettings.Name, viewName, reportItem, EditReportItem, DeleteReportItem));
                }

                // The first item becomes the row's selection. A section with no items gets a null
                // selection, which MoveUp, MoveDown and item preview treat as nothing to do.
                sectionListItem.SelectedReportListItem = sectionListItem.ReportListItems.FirstOrDefault();
            }

            // Set through the field, so no change notification is raised; an empty configuration
            // leaves no section selected.
            _selectedSectionListItem = _sectionListItems.FirstOrDefault();
        }

        #endregion

        #region public properties
        public IDialogService SectionSettingsWindowDialog { get; set; }

        public IDialogService ReportItemSettingsWindowDialog { get; set; }

        public IDialogService ReportPreviewWindowDialog { get; set; }

        public IDialogService ReportManagementSettingsWindowDialog { get; set; }

        public ICommand AddSectionSettingsCommand { get; private set; }

        public ICommand PreviewWindowSectionCommand { get; private set; }

        public ICommand AddReportItemSettingsCommand { get; private set; }

        public ICommand ReportManagementSettingsCommand { get; private set; }

        public ObservableCollection<SectionListItem> SectionListItems => _sectionListItems;

        /// <summary>
        /// Computed from the collection, so any code that adds or removes rows must raise this
        /// notification itself, as AddSectionSettings and DeleteSection do.
        /// </summary>
        public bool IsSectionsAvailable => _sectionListItems != null && _sectionListItems.Count > 0;

        public SectionListItem SelectedSectionListItem
        {
            get { return _selectedSectionListItem; }
            set
            {
                _selectedSectionListItem = value;
                RaisePropertyChanged(nameof(SelectedSectionListItem));
            }
        }
        #endregion

        #region private methods
        private void AddReportManagementSettings()
        {
            // The settings dialog receives copies of the current values, and nothing is written
            // back unless the dialog returns true.
            var reportManagementSettingsViewModel = new ReportManagementSettingsViewModel(_reportConfiguration.ReportPath,
                _reportConfiguration.CustomerLogoFilePath, _reportConfiguration.ReportFrequency, _reportConfiguration.Time,
                _reportConfiguration.SelectedDayOfWeek, _reportConfiguration.Day);

            if (ReportManagementSettingsWindowDialog.ShowNewDialog(reportManagementSettingsViewModel) == true)
            {
                _reportConfiguration.ReportPath = reportManagementSettingsViewModel.ReportPath;
                _reportConfiguration.CustomerLogoFilePath = reportManagementSettingsViewModel.CustomerLogoFilePath;

                ReportFrequency reportFrequency;
                // SelectedMode holds an enum member name. If it does not parse, the stored
                // frequency is left unchanged, while the other values are still copied.
                if (Enum.TryParse(reportManagementSettingsViewModel.SelectedMode, out reportFrequency))
                {
                    _reportConfiguration.ReportFrequency = reportFrequency;
                }

                _reportConfiguration.Time = reportManagementSettingsViewModel.Time;
                _reportConfiguration.SelectedDayOfWeek = reportManagementSettingsViewModel.SelectedDayOfWeek;
                _reportConfiguration.Day = reportManagementSettingsViewModel.Day;
            }
        }

        private void AddSectionSettings()
        {
            var addSectionSettingsViewModel = new AddSectionSettingsViewModel(ru);

            if (SectionSettingsWindowDialog.ShowNewDialog(addSectionSettingsViewModel) == true)
            {
                // The new section is added to the configuration and gets a row that starts with no
                // report items. IsSectionsAvailable is raised because it is computed.
                var sectionSettings = addSectionSettingsViewModel.ReadAsSettings();
                _reportConfiguration.AddSection(sectionSettings);
                
                _sectionListItems.Add(new SectionListItem(sectionSettings, EditSection, DeleteSection, MoveUp, MoveDown, 
                    PreviewWindowReportItem));
                RaisePropertyChanged(nameof(IsSectionsAvailable));
            }
        }

        private void AddReportItemSettings()
        {
            var addReportItemSettingsViewModel = new AddReportItemSettingsViewModel(ru);
            if (ReportItemSettingsWindowDialog.ShowNewDialog(addReportItemSettingsViewModel) == true)
            {
                var reportItem = addReportItemSettingsViewModel.ReadAsSettings();
                // The item goes into whichever section the dialog selected, which need not be the
                // selected row. The row is then found by reference to that SectionSettings; if
                // none matches, only the configuration changes.
                var sectionSettings = addReportItemSettingsViewModel.SelectedSection;
                sectionSettings.AddReportItem(reportItem);

                var viewName = _viewSettings.Views.FirstOrDefault(x => x.ViewId == reportItem.ViewId).ViewName;
                var sectionListItem = _sectionListItems.FirstOrDefault(x => x.SectionSettings == sectionSettings);
                if (sectionListItem != null)
                {
                    sectionListItem.AddReportItem(new ReportListItem(sectionSettings.Name, viewName, reportItem, EditReportItem, DeleteReportItem));
                }
            }
        }

        private void EditSection(SectionListItem sectionListItem)
        {
            // The existing settings object is handed to the dialog. On acceptance the value
            // returned by ReadAsSettings is not used, and the row's Name is refreshed from its
            // SectionSettings.
            var addSectionSettingsViewModel = new AddSectionSettingsViewModel(sectionListItem.SectionSettings, ru);

            if (SectionSettingsWindowDialog.ShowNewDialog(addSectionSettingsViewModel) == true)
            {
                addSectionSettingsViewModel.ReadAsSettings();
                sectionListItem.UpdateDescription();
            }
        }

        private void DeleteSection(SectionListItem sectionListItem)
        {
            // Removed from both the configuration and the display so the two stay matched.
            _reportConfiguration.RemoveSection(sectionListItem.SectionSettings);
            _sectionListItems.Remove(sectionListItem);
            RaisePropertyChanged(nameof(IsSectionsAvailable));
        }

        private void EditReportItem(ReportListItem reportListItem)
        {
            // The dialog receives the existing item and the name of its section. On acceptance,
            // the row's description is refreshed.
            var addReportItemSettingsViewModel = new AddReportItemSettingsViewModel(ru, reportListItem.ReportItem, reportListItem.SectionName);

            if (ReportItemSettingsWindowDialog.ShowNewDialog(addReportItemSettingsViewModel) == true)
            {
                // Override the existing reportItems after the changes.
                addReportItemSettingsViewModel.ReadAsSettings();
                reportListItem.UpdateDescription();
            }
        }
        
        private void DeleteReportItem(ReportListItem reportListItem)
        {
            // Looks up the section that displays this report item.
            var sectionListItem = _sectionListItems.FirstOrDefault(x => x.ReportListItems.Contains(reportListItem));
            // If no row contains the item, neither the display nor the configuration changes.
            if (sectionListItem == null) return;
            sectionListItem.ReportListItems.Remove(reportListItem);
            // The display entry is removed first, then the settings entry; both refer to the same
            // ReportItem object.
            sectionListItem.SectionSettings.RemoveReportItem(reportListItem.ReportItem);
        }

        private void MoveUp(SectionListItem sectionListItem)
        {
            // Reorders only the row's ReportListItems. Section preview walks ReportListItems, so
            // it follows the new order, while the PDF export walks the configuration and keeps the
            // configured order. For example, with items A, B, C and B selected, index 1 swaps with
            // index 0, giving B, A, C.
            var selectedItem = sectionListItem.SelectedReportListItem;
            int index = sectionListItem.ReportListItems.IndexOf(selectedItem);

            SwapPairs(index, index - 1, sectionListItem.ReportListItems);

            // Reassigning the selection after the swap keeps the moved item selected and raises a
            // change notification.
            sectionListItem.SelectedReportListItem = selectedItem;
        }

        private void MoveDown(SectionListItem sectionListItem)
        {
            var selectedItem = sectionListItem.SelectedReportListItem;
            int index = sectionListItem.ReportListItems.IndexOf(selectedItem);

            // At the last item, index + 1 equals Count, so SwapPairs does nothing.
            SwapPairs(index, index + 1, sectionListItem.ReportListItems);

            sectionListItem.SelectedReportListItem = selectedItem;
        }

        /// <summary>
        /// Previews only the row's selected item. The bitmap becomes a whole document through
        /// GetRadFixedDocument, then an analysis page, if the view supplies one, is appended.
        /// Unlike section preview, no page numbers are added.
        /// </summary>
        private void PreviewWindowReportItem(SectionListItem sectionListItem)
        {
            var reportListItem = sectionListItem.SelectedReportListItem;

            if (reportListItem != null)
            {
                var sectionSettings = sectionListItem.SectionSettings;
                var reportItem = reportListItem.ReportItem;
                // ResolveView may return null or a view that offers no report output; either case
                // produces no preview.
                var viewConfiguration = _viewService.ResolveView(reportItem.ViewId);

                // Check whether the view is present & implements in the IReportableView interface.
                if (viewConfiguration != null && viewConfiguration is IReportableView)
                {
                    IReportableView reportableView = viewConfiguration as IReportableView;

                    if (reportableView != null)
                    {
                        RadFixedDocument radFixedDocument = null;
                        BitmapSource bitmapSource = reportableView.GetBitmapSource();
                        if (bitmapSource != null)
                        {
                            // Create a radFixedDocument from a bitmapSource.
                            radFixedDocument = ReportHelper.GetRadFixedDocument(_reportConfiguration.CustomerLogoFilePath, bitmapSource,
                                sectionSettings.Title, sectionSettings.Header, reportItem);
                        }

                        if (viewConfiguration is IReportAnalysisConfiguration)
                        {
                            IReportAnalysisConfiguration analysisConfiguration = viewConfiguration as IReportAnalysisConfiguration;
                            if (analysisConfiguration != null)
                            {
                                var analysisConfigurationInformation = analysisConfiguration.GetAnalysisConfiguration();
                                if (analysisConfigurationInformation != null)
                                {
                                    var radFixedPage = ReportHelper.GetRadFixedPage(_reportConfiguration.CustomerLogoFilePath, analysisConfigurationInformation.Item1,
                                        analysisConfigurationInformation.Item2, sectionSettings.Title, sectionSettings.Header, reportItem);

                                    if (radFixedPage != null)
                                    {
                                        // The analysis page is added to the document created from
                                        // the bitmap, or to a new one when there is no bitmap.
                                        if (radFixedDocument == null) radFixedDocument = new RadFixedDocument();
                                        radFixedDocument.Pages.Add(radFixedPage);
                                    }
                                }
                            }
                        }

                        // Nothing is shown when neither a bitmap nor an analysis page was
                        // produced.
                        if (radFixedDocument != null)
                        {
                            var reportManagementPreviewWindowViewModel = new ReportManagementPreviewWindowViewModel(radFixedDocument);
                            ReportPreviewWindowDialog.ShowNewDialog(reportManagementPreviewWindowViewModel);
                        }
                    }
                }
            }
        }

        private void PreviewWindowSection()
        {
            // Uses the selected section row and its displayed item order. Each item adds up to two
            // pages: the bitmap page first, then the analysis page.
            var sectionListItem = _selectedSectionListItem;

            if (sectionListItem != null)
            {
                var reportListItems = sectionListItem.ReportListItems;

                if (reportListItems != null && reportListItems.Count >0)
                {
                    var sectionSettings = sectionListItem.SectionSettings;

                    // Initialize a new RadFixedDocument object to hold the RadFixedPage which are generated from the chosen reportItems.
                    RadFixedDocument radFixedDocument = new RadFixedDocument();

                    // Loop through each report item in the selected section.
                    foreach (var reportListItem in reportListItems)
                    {
                        var reportItem = reportListItem.ReportItem;
                        // An item whose view cannot be resolved, or is not an IReportableView,
                        // adds no pages and is skipped without notice.
                        var viewConfiguration = _viewService.ResolveView(reportItem.ViewId);

                        // Check whether the view is present & implements IReportableView interface.
                        if (viewConfiguration != null && viewConfiguration is IReportableView)
                        {
                            IReportableView reportableView = viewConfiguration as IReportableView;

                            if (reportableView != null)
                            {
                                RadFixedPage radFixedPage = null;

                                // Get BitmapSource object from the corresponding view.
                                BitmapSource bitmapSource = reportableView.GetBitmapSource();
                                if (bitmapSource != null)
                                {
                                    // Create a RadFixedPage object from this bitmap source object.
                                    radFixedPage = ReportHelper.GetRadFixedPage(_reportConfiguration.CustomerLogoFilePath, bitmapSource,
                                        sectionSettings.Title, sectionSettings.Header, reportItem);
                                }

                                if (radFixedPage != null)
                                {
                                    // Add this RadFixedPage to the current document.
                                    radFixedDocument.Pages.Add(radFixedPage);
                                }

                                // Check whether the view is present & implements IReportAnalysisConfiguration interface.
                                if (viewConfiguration is IReportAnalysisConfiguration)
                                {
                                    IReportAnalysisConfiguration analysisConfiguration = viewConfiguration as IReportAnalysisConfiguration;
                                    if (analysisConfiguration != null)
                                    {
                                        var analysisConfigurationInformation = analysisConfiguration.GetAnalysisConfiguration();
                                        if (analysisConfigurationInformation != null)
                                        {
                                            var analysisRadFixedPage = ReportHelper.GetRadFixedPage(_reportConfiguration.CustomerLogoFilePath,
                                                analysisConfigurationInformation.Item1,
                                                analysisConfigurationInformation.Item2, sectionSettings.Title, sectionSettings.Header, 
                                                reportItem);

                                            if (analysisRadFixedPage != null)
                                            {
                                                // Add the RadFixedPage object to the current document.
                                                radFixedDocument.Pages.Add(analysisRadFixedPage);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Add footer to divide pages with page number to this final document.
                    ReportHelper.DisplayPageNumberToDocument(radFixedDocument);

                    // The preview opens even when no item produced a page, in which case it shows
                    // a document with no pages.
                    var reportManagementPreviewWindowViewModel = new ReportManagementPreviewWindowViewModel(radFixedDocument);
                    ReportPreviewWindowDialog.ShowNewDialog(reportManagementPreviewWindowViewModel);
                }
            }
        }

        /// <summary>
        /// Swaps two positions of the display collection. Equal or out-of-range indexes return
        /// without change. This is how moving the first item up, the last item down, or an
        /// unselected item (index -1) does nothing.
        /// </summary>
        private void SwapPairs(int index1, int index2, ObservableCollection<ReportListItem> reportListItems)
        {
            if (index1 == index2) return;
            if (index1 < 0 || index1 >= reportListItems.Count) return;
            if (index2 < 0 || index2 >= reportListItems.Count) return;

            // The order of the items got changed only in the UI StackPanel where collection items are bound.
            // Do not get confused with the reportConfiguration object which holds the actual configuration.
            // Assign temporary variables to hold the items to be swapped from the bound collection.
            var item1 = reportListItems[index1];
            var item2 = reportListItems[index2];

            // Swap the 2 items specified by the index.
            reportListItems[index1] = item2;
            reportListItems[index2] = item1;
        }

        #endregion

        #region public methods
        /// <summary>
        /// Ensures the folder exists before writing the PDF, then commits the configuration back to
        /// the settings.
        /// </summary>
        public void SaveReportConfigurationSettings()
        {
            // Save changes done in Report Management window to local configuration.
            DalneTec.Common.Helper.CreateDirectoryIfNotExist(_reportConfiguration.ReportPath);
            // The folder is created before export so the PDF has somewhere to be written. The
            // configuration is written back only after the export returns, so the write-back is
            // skipped if either step throws.
            ExportReportItemToSinglePdfFile();

            // Cascade the modified reportConfiguration back to the user setting.
            ru.ReportConfiguration = _reportConfiguration;
        }

        /// <summary>
        /// Walks every section and item in configuration order, not display order. It uses the same
        /// page rules as section preview but adds no page numbers, and writes one PDF whose name
        /// comes from GenerateReportFilePath under ReportPath. A configuration with no items yields
        /// a document with no pages.
        /// </summary>
        private void ExportReportItemToSinglePdfFile()
        {
            string filePath = DalneTec.Common.Helper.GenerateReportFilePath(_reportConfiguration.ReportPath, PdfExtn);

            // Initialize a new RadFixedDocument object to hold the RadFixedPage which are generated from the chosen reportItems.
            RadFixedDocument radFixedDocument = new RadFixedDocument();

            // Loop through each section.
            foreach (var sectionSettings in _reportConfiguration.Sections)
            {
                // Loop through each report item in every section.
                foreach (var reportItem in sectionSettings.ReportItemsSettings)
                {
                    // Items with an unresolvable or non-reportable view contribute no pages.
                    var viewConfiguration = _viewService.ResolveView(reportItem.ViewId);

                    // Check whether the view is present & implements IReportableView interface.
                    if (viewConfiguration != null && viewConfiguration is IReportableView)
                    {
                        IReportableView reportableView = viewConfiguration as IReportableView;

                        if (reportableView != null)
                        {
                            RadFixedPage radFixedPage = null;

                            // Get BitmapSource object from the corresponding view.
                            BitmapSource bitmapSource = reportableView.GetBitmapSource();
                            if (bitmapSource != null)
                            {
                                // Create a RadFixedPage object from this bitmap source object.
                                radFixedPage = ReportHelper.GetRadFixedPage(_reportConfiguration.CustomerLogoFilePath, bitmapSource,
                                    sectionSettings.Title, sectionSettings.Header, reportItem);
                            }

                            if (radFixedPage != null)
                            {
                                // Add this RadFixedPage to the current document.
                                radFixedDocument.Pages.Add(radFixedPage);
                            }

                            // Check whether the view is present & implements IReportAnalysisConfiguration interface.
                            if (viewConfiguration is IReportAnalysisConfiguration)
                            {
                                IReportAnalysisConfiguration analysisConfiguration = viewConfiguration as IReportAnalysisConfiguration;
                                if (analysisConfiguration != null)
                                {
                                    // The analysis page follows the item's bitmap page, so each
                                    // item fills at most two consecutive pages.
                                    var analysisConfigurationInformation = analysisConfiguration.GetAnalysisConfiguration();
                                    if (analysisConfigurationInformation != null)
                                    {
                                        var analysisRadFixedPage = ReportHelper.GetRadFixedPage(_reportConfiguration.CustomerLogoFilePath,
                                            analysisConfigurationInformation.Item1,
                                            analysisConfigurationInformation.Item2, sectionSettings.Title, sectionSettings.Header, 
                                            reportItem);

                                        if (analysisRadFixedPage != null)
                                        {
                                            // Add the RadFixedPage object to the current document.
                                            radFixedDocument.Pages.Add(analysisRadFixedPage);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Export the final RadFixedDocument object into PDF file.
            ReportHelper.ExportToPdf(filePath, radFixedDocument);
        }
        #endregion
    }
}
