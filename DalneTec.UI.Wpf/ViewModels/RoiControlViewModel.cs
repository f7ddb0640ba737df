/*
 * Drives the ROI drawing toolbar and ROI file handling for a Telerik RadDiagram. Each drawing
 * command finishes any shape still being drawn and deactivates the current diagram tool. It then
 * activates a named shape tool through the diagram's ToolService and refreshes the Is...Checked
 * flags so the toggle buttons follow the active tool. The shape tools are created and added to the
 * tool list only when HostDiagram is set, and Dispose undoes this; the drawing commands read the
 * tool service, so HostDiagram must be assigned first. Import, export, settings and delete work on
 * the RoiConfiguration and RoiSettings given to the constructor, and they look up the device by
 * DeviceName through the service locator. Results go out through the ShapeComplete,
 * ZoomDiagramChanged, RoiSettingsChanged and ImportRoiFunctionCalled events.
 */
namespace DalneTec.UI.Wpf.ViewModels
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Linq;

    using CommonServiceLocator;

    using DalneTec.Common;
    using DalneTec.Common.Enumerations;
    using DalneTec.Common.Licensing;
    using DalneTec.Common.Roi;
    using DalneTec.Common.Settings;
    using DalneTec.Common.Settings.SlagDetection;
    using DalneTec.Devices.Api;
    using DalneTec.Devices.Api.Level2;
    using DalneTec.UI.Wpf.AOI;
    using DalneTec.UI.Wpf.DisplaySettings;
    using DalneTec.UI.Wpf.Resources;
    using DalneTec.UI.Wpf.Views;

    using Microsoft.Win32;

    using Prism.Commands;
    using DelegateCommand = Prism.Commands.DelegateCommand;
    using Prism.Mvvm;

    using Telerik.Windows.Controls;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// ViewModel for Region of interest communication with GUI
    /// </summary>
    public class RoiControlViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Tool names. Each shape tool is built with one of these names in RegisterTools, and
        /// ActivateTool later asks the tool service for a tool by the same string, so a name here
        /// must match the name the tool was constructed with.
        /// </summary>
        private const string PointTool = "PointShapeTool";
        private const string PolyLineTool = "PolyLineShapeTool";
        private const string RectangleTool = "RectangleTool";
        private const string DetectorTool = "DetectorTool";
        private const string EllipseTool = "EllipseTool";
        private const string LineTool = "LineTool";
        private const string CustomTool = "CustomTool";
        /// <summary>
        /// Name passed by the select command; IsSelectChecked expects the tool returned for it to
        /// be a PointerTool.
        /// </summary>
        private const string TelerikPointerTool = "Pointer Tool";

        /// <summary>
        /// Last tool returned by ToolService.ActivateTool; the eight Is...Checked properties test
        /// its runtime type. DeactivatePreviousActivatedTool does not clear it; only ActivateTool
        /// replaces it.
        /// </summary>
        private ITool _activeTool;
        /// <summary>
        /// Taken from the host diagram's service locator with an "as" cast, so it stays null until
        /// a diagram is assigned, or if the service is not a ToolService; RegisterTools and
        /// ActivateTool then do nothing.
        /// </summary>
        private ToolService _toolService;

        private RoiSettings _roiSettings;
        private RoiConfiguration _roiConfiguration;
        /// <summary>
        /// Holds the configuration most recently built by ExportAllRois for OnExport or
        /// ExportROIConfiguration; the XML file is written from this field.
        /// </summary>
        private RoiConfiguration _deviceRoiConfigurationForExport;
        private UserDefinedConfigurationList _userDefinedConfigurationList;

        /// <summary>
        /// Shape tools created in RegisterTools. _detectorTool stays null unless
        /// IsDetectorRoiEnabled was true when the tools were registered, which is why
        /// DeactivatePreviousActivatedTool null-checks each tool.
        /// </summary>
        private PointShapeTool _pointTool;
        private PolylineShapeTool _polyTool;
        private RectangleShapeTool _rectTool;
        private DetectorShapeTool _detectorTool;
        private EllipseShapeTool _ellipseTool;
        private LineShapeTool _lineTool;
        private CustomShapeTool _customTool;

        /// <summary>
        /// Application settings resolved from the service locator; IsOverspillRoisSelected reads
        /// the slag detection settings string from it.
        /// </summary>
        private SettingsBase _settings;

        /// <summary>
        /// Raised with this view model as sender whenever any registered shape tool reports a
        /// finished shape.
        /// </summary>
        public event EventHandler<ShapeCompleteEventArgs> ShapeComplete;

        public event Action ZoomDiagramChanged;

        public event Action RoiSettingsChanged;

        /// <summary>
        /// Raised part way through ImportROIConfiguration, after the device's ROI groups are
        /// deleted and before the camera type check, so it fires even when the import is then
        /// rejected.
        /// </summary>
        public event EventHandler ImportRoiFunctionCalled;

        /// <summary>
        /// Flag to enable or disable group display dropdown button
        /// </summary>
        public bool IsRoiGroupEnabled { get; set; } = true;

        /// <summary>
        /// Initialize a new class of RoiControlViewModel
        /// </summary>
        /// <param name="roiSettings">roiSettings</param>
        /// <param name="roiConfiguration">roiConfiguration</param>
        /// <param name="userDefinedConfigurationList">userDefinedConfigurationList</param>
        /// <param name="isDetectorROIEnabled">flag to enable detector ROI</param>
        public RoiControlViewModel(
            RoiSettings roiSettings,
            RoiConfiguration roiConfiguration,
            UserDefinedConfigurationList userDefinedConfigurationList = null,
            bool isDetectorROIEnabled = false)
        {
            _roiSettings = roiSettings;
            _roiConfiguration = roiConfiguration;
            _userDefinedConfigurationList = userDefinedConfigurationList;
            // ProductCode and _settings both come from the same locator lookup; ProductCode is
            // read once here and not refreshed.
            ProductCode = ServiceLocator.Current.GetInstance<SettingsBase>().ProductCode;
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            // Must be set before HostDiagram is assigned, because RegisterTools and Dispose both
            // read this flag to decide whether the detector tool exists.
            IsDetectorRoiEnabled = isDetectorROIEnabled;

            SelectCommand = new DelegateCommand(OnSelect);
            PointCommand = new DelegateCommand(OnPoint);
            LineCommand = new DelegateCommand(OnLine);
            RectangleCommand = new DelegateCommand(OnRectangle);
            DetectorCommand = new DelegateCommand(OnDetector);
            EllipseCommand = new DelegateCommand(OnEllipse);
            CustomShapeCommand = new DelegateCommand(OnCustomShape);
            PolyLineCommand = new DelegateCommand(OnPolyLine);
            ImportCommand = new DelegateCommand(OnImport);
            ExportCommand = new DelegateCommand(OnExport);
            SettingsCommand = new DelegateCommand(OnSettings);
            DeleteCommand = new DelegateCommand(OnDelete);
            EditableRoiCommand = new DelegateCommand(OnEditableRoi);
            // Sets the initial enabled state of the editor button from the starting configuration;
            // a false result also closes the editor through the EditableRoiIsEnabled setter.
            IsEditableRoiEnabled();
        }

        /// <summary>
        /// Gets or sets the roi settings dialog
        /// </summary>
        public IDialogService RoiSettingsDialog { get; set; }

        /// <summary>
        /// Gets or sets the exception window dialog
        /// </summary>
        public IDialogService ExceptionWindowDialog { get; set; }

        /// <summary>
        /// Command to activate the selection tool.
        /// </summary>
        public ICommand SelectCommand { get; private set; }

        /// <summary>
        /// Command to activate the point tool.
        /// </summary>
        public ICommand PointCommand { get; private set; }

        /// <summary>
        /// Command to activate the text tool.
        /// </summary>
        public ICommand TextCommand { get; private set; }

        /// <summary>
        /// Command to activate the line tool.
        /// </summary>
        public ICommand LineCommand { get; private set; }

        /// <summary>
        /// Command to activate the rectangle tool.
        /// </summary>
        public ICommand RectangleCommand { get; private set; }

        /// <summary>
        /// Command to activate the detector ROI tool.
        /// </summary>
        public ICommand DetectorCommand { get; private set; }

        /// <summary>
        /// Command to activate the elipse tool.
        /// </summary>
        public ICommand EllipseCommand { get; private set; }

        /// <summary>
        /// Command to activate the custom shape tool.
        /// </summary>
        public ICommand CustomShapeCommand { get; private set; }

        /// <summary>
        /// Command to activate the polyline tool.
        /// </summary>
        public ICommand PolyLineCommand { get; private set; }

        /// <summary>
        /// Command to import the roi configuration
        /// </summary>
        public ICommand ImportCommand { get; private set; }

        /// <summary>
        /// Command to export the roi configuration
        /// </summary>
        public ICommand ExportCommand { get; private set; }

        /// <summary>
        /// Command to edit the roi settings
        /// </summary>
        public ICommand SettingsCommand { get; private set; }

        /// <summary>
        /// Command to delete the current roi
        /// </summary>
        public ICommand DeleteCommand { get; private set; }

        /// <summary>
        /// Command to edit the current roi
        /// </summary>
        public ICommand EditableRoiCommand { get; private set; }

        /// <summary>
        /// Flag to indicate if the roi are visible
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                // Hiding the ROIs clears the diagram selection so no hidden shape stays selected;
                // only ShowRois is announced, because that is the property that depends on this
                // flag.
                _isVisible = value;

                if (!_isVisible)
                {
                    UpdateSelection();
                }

                RaisePropertyChanged("ShowRois");
            }
        }

        private bool _isVisible;

        /// <summary>
        /// Gets or sets a value indicating if a diagram shape is selected
        /// </summary>
        public bool HasSelection
        {
            get
            {
                return _hasSelection;
            }

            set
            {
                _hasSelection = value;
                RaisePropertyChanged("HasSelection");
            }
        }

        private bool _hasSelection;

        /// <summary>
        /// Returns the license code of the host application
        /// </summary>
        public ProductCode ProductCode { get; private set; }

        /// <summary>
        /// Returns a bool to enable or disable Detector ROI
        /// </summary>
        public bool IsDetectorRoiEnabled { get; set; }

        /// <summary>
        /// Gets or sets the video width for Absolute roi
        /// </summary>
        public int VideoWidth { get; set; }

        /// <summary>
        /// Gets or sets the video height for Absolute roi
        /// </summary>
        public int VideoHeight { get; set; }

        /// <summary>
        /// Gets or sets the reference to the diagram used for AOI
        /// </summary>
        public RadDiagram HostDiagram
        {
            get
            {
                return _hostDiagram;
            }

            set
            {
                _hostDiagram = value;

                // Assigning null leaves the tool service and registered tools as they were.
                if (_hostDiagram != null)
                {
                    // Tools are registered against this service; if the cast gives null,
                    // RegisterTools skips everything.
                    _toolService = _hostDiagram.ServiceLocator.GetService<IToolService>() as ToolService;
                    // Keeps HasSelection in step with the diagram; Dispose removes this handler.
                    _hostDiagram.SelectionChanged += HostDiagram_SelectionChanged;

                    RegisterTools();
                }
            }
        }

        private RadDiagram _hostDiagram;

        /// <summary>
        /// Gets or sets the current Device Name
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets a value indicating whether the select tool is checked
        /// </summary>
        public bool IsSelectChecked
        {
            get
            {
                // Each Is...Checked flag is true only while _activeTool has that exact tool type,
                // so at most one of the shape flags is true at once.
                return _activeTool is PointerTool;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the point tool is checked
        /// </summary>
        public bool IsPointChecked
        {
            get
            {
                return _activeTool is PointShapeTool;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the line tool is checked
        /// </summary>
        public bool IsLineChecked
        {
            get
            {
                return _activeTool is LineShapeTool;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the rectangle tool is checked
        /// </summary>
        public bool IsRectangleChecked
        {
            get
            {
                return _activeTool is RectangleShapeTool;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the detector tool is checked
        /// </summary>
        public bool IsDetectorChecked
        {
            get
            {
                return _activeTool is DetectorShapeTool;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the ellipse tool is checked
        /// </summary>
        public bool IsEllipseChecked
        {
            get
            {
                return _activeTool is EllipseShapeTool;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the custom shape tool is checked
        /// </summary>
        public bool IsCustomShapeChecked
        {
            get
            {
                return _activeTool is CustomShapeTool;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the polyline tool is checked
        /// </summary>
        public bool IsPolyLineChecked
        {
            get
            {
                return _activeTool is PolylineShapeTool;
            }
        }

        /// <summary>
        /// Gets or sets the camera type
        /// </summary>
        public Cameras CameraType
        {
            get
            {
                return _cameraType;
            }

            set
            {
                if (_cameraType != value)
                {
                    _cameraType = value;
                    RaisePropertyChanged("CameraType");
                }
            }
        }

        private Cameras _cameraType;

        /// <summary>
        /// Gets a brush with the roi display color
        /// </summary>
        public Brush DisplayColor
        {
            get
            {
                // When ROIs are shown the stored color is used unchanged, alpha included.
                if (_roiSettings.ShowRois)
                {
                    return new SolidColorBrush(_roiSettings.DisplayColor);
                }

                // When ROIs are hidden, alpha is forced to 128 and the stored alpha is dropped;
                // for example, opaque red (255, 0, 0) becomes a half-transparent red with ARGB
                // (128, 255, 0, 0).
                Color color = _roiSettings.DisplayColor;
                return new SolidColorBrush(Color.FromArgb(128, color.R, color.G, color.B));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the display is enabled
        /// </summary>
        public bool ShowRois
        {
            get
            {
                // True when either the local visibility flag or the settings flag is on; turning
                // off one of them alone does not hide the ROIs.
                return _isVisible || _roiSettings.ShowRois;
            }
        }

        /// <summary>
        /// Gets or sets a flag to show roi editor or not
        /// </summary>
        public bool ShowRoiEditor
        {
            get
            {
                return _showRoiEditor;
            }

            set
            {
                _showRoiEditor = value;
                RaisePropertyChanged("ShowRoiEditor");
            }
        }

        private bool _showRoiEditor;

        /// <summary>
        /// Gets or sets a flag to show roi groups or not
        /// </summary>
        public bool ShowRoiGroup
        {
            get
            {
                return _showRoiGroup;
            }

            set
            {
                _showRoiGroup = value;
                RaisePropertyChanged("ShowRoiGroup");
            }
        }

        private bool _showRoiGroup;

        /// <summary>
        /// Gets or sets a flag to enable the roi editor button or not
        /// </summary>
        public bool EditableRoiIsEnabled
        {
            get
            {
                return _editableRoiIsEnabled;
            }

            set
            {
                _editableRoiIsEnabled = value;
                RaisePropertyChanged("EditableRoiIsEnabled");

                // Disabling the editor button also closes an open editor; enabling it leaves
                // ShowRoiEditor as it was.
                if (!value)
                {
                    ShowRoiEditor = value;
                }
            }
        }

        private bool _editableRoiIsEnabled;

        /// <summary>
        /// Gets or sets the temperature range for drag-and-drop effect
        /// </summary>
        public double TemperatureRangeMin { get; set; }

        /// <summary>
        /// Gets or sets the temperature range for drag-and-drop effect
        /// </summary>
        public double TemperatureRangeMax { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether tap is in progress or not
        /// </summary>
        public bool IsTapInProgress { get; set; } = false;

        /// <summary>
        /// Disable roi config contains disabled roi for edit config
        /// </summary>
        public RoiConfiguration DisabledRoiConfiguration { get; set; }

        private void UpdateSelection()
        {
            if (HostDiagram != null)
            {
                // Clearing SelectedItem drops the diagram's current selection, which in turn fires
                // SelectionChanged and updates HasSelection.
                HostDiagram.SelectedItem = null;
            }
        }

        private RoiConfiguration ExportAllRois()
        {
            // Uses the device configuration only when DeviceName resolves to a CameraBase; any
            // other device or no device falls back to the local configuration.
            if (ServiceLocator.Current.GetInstance<DeviceService>().GetDevice(DeviceName) is CameraBase device)
            {
                device.RoiConfiguration.CameraType = CameraType;
                // Rebuilds a RoiConfiguration from the device configuration's XML form, so the
                // disabled ROIs below are added to the rebuilt object.
                var allRoiConfiguration = RoiConfiguration.FromXml(device.DeviceConfiguration.RoiConfiguration.AsXml(), DeviceName);
                if (DisabledRoiConfiguration != null)
                {
                    // Distinct drops repeated entries by the type's equality, so the same disabled
                    // ROI is added once; ToList takes a snapshot before AddRoi runs.
                    foreach (RegionOfInterest disabledRoi in DisabledRoiConfiguration.Rois.Distinct().ToList())
                    {
                        allRoiConfiguration.AddRoi(disabledRoi);
                    }
                }

                return allRoiConfiguration;
            }
            else
            {
                // The fallback returns the live local configuration without adding any disabled
                // ROIs.
                return _roiConfiguration;
            }
        }

        private void OnExport()
        {
            try
            {
                // Built here only to test whether anything exists to export;
                // ExportROIConfiguration builds it again after the user picks a file.
                RoiConfiguration exportAllRoiConfiguration = ExportAllRois();
                _deviceRoiConfigurationForExport = exportAllRoiConfiguration;

                // An empty configuration shows a warning and never opens the save dialog.
                if (exportAllRoiConfiguration.Rois.Any() == true)
                {
                    // Configure save file dialog box
                    var dialog = new SaveFileDialog
                    {
                        DefaultExt = ".landroi",
                        Filter = "Land ROI (*.landroi)|*.landroi",
                        Title = Resources.StringResources.Roi_ExportRoiConfig,
                    };

                    // Show save file dialog box
                    bool? result = dialog.ShowDialog();

                    // Process save file dialog box results
                    if (result == true)
                    {
                        // A cancelled or closed dialog returns false or null and writes nothing.
                        ExportROIConfiguration(dialog.FileName);
                    }
                }
                else
                {
                    // The box has no cancel button and cannot be closed by the window's close
                    // control, so the user must acknowledge the warning.
                    var exportMessageBox = new RadMessageBox
                    {
                        CanClose = false,
                        CancelButtonVisibility = Visibility.Hidden,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };

                    exportMessageBox.DisplayDialog(Resources.StringResources.Roi_ExportRoiWarning);
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Error while exporting ROI settings", e, "OnExport");
                var vm = new ExceptionWindowViewModel(e);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        private void OnImport()
        {
            try
            {
                // Configure open file dialog box
                var dialog = new OpenFileDialog
                {
                    DefaultExt = ".landroi",
                    Filter = "Land ROI (*.landroi)|*.landroi",
                    Title = Resources.StringResources.Roi_ImportRoiConfig,
                };

                // Show open file dialog box
                bool? result = dialog.ShowDialog();

                // Process open file dialog box results
                if (result == true)
                {
                    // A missing file, invalid XML or failed device lookup throws here and reaches
                    // the catch below, which logs the error and shows a generic import error
                    // message instead of the exception window.
                    ImportROIConfiguration(dialog.FileName);
                    // Raised after every import that returns normally, including the camera-type
                    // mismatch case, which returns after showing its own warning.
                    OnZoomDiagramChanged();
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Error while importing ROI settings", e, "OnImport");
                var importMessageBox = new RadMessageBox
                {
                    CanClose = false,
                    CancelButtonVisibility = Visibility.Hidden,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                importMessageBox.DisplayDialog(Resources.StringResources.Roi_ImportRoiError);
            }
        }

        private void OnPolyLine()
        {
            // Every drawing command follows the same two steps: first complete any shape in
            // progress and deactivate the current tool, then activate the requested tool by name.
            DeactivatePreviousActivatedTool();
            ActivateTool(PolyLineTool);
        }

        private void OnCustomShape()
        {
            DeactivatePreviousActivatedTool();
            ActivateTool(CustomTool);
        }

        private void OnEllipse()
        {
            DeactivatePreviousActivatedTool();
            ActivateTool(EllipseTool);
        }

        private void OnRectangle()
        {
            DeactivatePreviousActivatedTool();
            ActivateTool(RectangleTool);
        }

        private void OnDetector()
        {
            DeactivatePreviousActivatedTool();
            ActivateTool(DetectorTool);
        }

        private void OnLine()
        {
            DeactivatePreviousActivatedTool();
            ActivateTool(LineTool);
        }

        private void OnPoint()
        {
            DeactivatePreviousActivatedTool();
            ActivateTool(PointTool);
        }

        private void OnSelect()
        {
            DeactivatePreviousActivatedTool();
            ActivateTool(TelerikPointerTool);
        }

        /// <summary>
        /// Completes at most one in-progress shape, checking in this order: line, rectangle,
        /// ellipse, custom, polyline, detector. The point tool is not checked; whatever tool is
        /// active is then deactivated.
        /// </summary>
        private void DeactivatePreviousActivatedTool()
        {
            if (_lineTool != null && _lineTool.IsActiveConnection())
            {
                _lineTool.ShapeCompleted();
            }
            else if (_rectTool != null && _rectTool.IsActiveConnection())
            {
                _rectTool.ShapeCompleted();
            }
            else if (_ellipseTool != null && _ellipseTool.IsActiveConnection())
            {
                _ellipseTool.ShapeCompleted();
            }
            else if (_customTool != null && _customTool.IsActiveConnection())
            {
                _customTool.ShapeCompleted();
            }
            else if (_polyTool != null && _polyTool.IsActiveConnection())
            {
                _polyTool.ShapeCompleted();
            }
            else if (_detectorTool != null && _detectorTool.IsActiveConnection())
            {
                _detectorTool.ShapeCompleted();
            }

            // Throws a NullReferenceException when no tool service was obtained, because this step
            // is not guarded like ActivateTool.
            _toolService.ActiveTool.DeactivateTool();
        }

        private void OnSettings()
        {
            try
            {
                // The dialog gets the user-defined configuration collection when a list was
                // supplied, otherwise null.
                var dialogViewModel =
                    _userDefinedConfigurationList != null
                        ? new RoiSettingsWindowViewModel(_roiSettings, _roiConfiguration, _userDefinedConfigurationList.UserDefinedConfigurations)
                        : new RoiSettingsWindowViewModel(_roiSettings, _roiConfiguration, null);

                // Copies the temperature range, detector-tab flag and video size used for absolute
                // ROIs into the dialog before it opens.
                dialogViewModel.TemperatureRangeMin = TemperatureRangeMin;
                dialogViewModel.TemperatureRangeMax = TemperatureRangeMax;
                dialogViewModel.ShowSDSRoiTab = IsDetectorRoiEnabled;
                dialogViewModel.VideoWidth = VideoWidth;
                dialogViewModel.VideoHeight = VideoHeight;

                // Sets HasSelection to false without changing the diagram's selection; the next
                // SelectionChanged recomputes the flag from SelectedItems.
                HasSelection = false;

                // Only an explicit true result applies the dialog's values and raises
                // RoiSettingsChanged; a cancel or a null result leaves the settings untouched.
                if (RoiSettingsDialog.ShowNewDialog(dialogViewModel) == true)
                {
                    SetSettings(dialogViewModel);
                    OnRoiSettingsChanged();
                }

                // Disposed after its values have been copied out by SetSettings.
                dialogViewModel.Dispose();
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Error while showing ROI display settings", e, "OnSettings");
                var vm = new ExceptionWindowViewModel(e);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        private void OnDelete()
        {
            try
            {
                // The overspill check comes first, so its message wins even when a tap is in
                // progress and an SDS ROI is also selected.
                if (IsOverspillRoisSelected())
                {
                    ShowMessageBox(StringResources.SlagSettings_Overspill_Rois_Delete_Validation);
                }
                else if (AllowedToDelete())
                {
                    // Deletes whatever the diagram currently has selected.
                    _hostDiagram.Delete();
                }
                else
                {
                    // Reached only while a tap is in progress and the selection contains an SDS
                    // ROI.
                    ShowMessageBox(StringResources.Roi_SDSROI_Delete_Error_Message);
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Error deleting ROI", e, "OnDelete");
                var vm = new ExceptionWindowViewModel(e);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        private void OnEditableRoi()
        {
            // Toggles the editor panel; the button bound here is enabled only when
            // EditableRoiIsEnabled is true.
            ShowRoiEditor = !ShowRoiEditor;
        }

        private void SetSettings(RoiSettingsWindowViewModel settingsVm)
        {
            // Lets the dialog commit its ROI edits before its display flags and color are copied
            // out.
            settingsVm.UpdateRois();
            // The settings object and the local IsVisible flag both take the inverse of HideRois;
            // setting IsVisible to false also clears the diagram selection.
            _roiSettings.ShowRois = !settingsVm.HideRois;
            IsVisible = !settingsVm.HideRois;
            _roiSettings.DisplayColor = settingsVm.DisplayColor;
            _roiConfiguration.DisplayColor = settingsVm.DisplayColor;
            // ShowRois takes the inverse of HideRois, as on the settings object above.
            _roiConfiguration.ShowRois = !settingsVm.HideRois;
            // The rate-of-change period and parameter are handed over together in a single call.
            _roiConfiguration.SetRocTimePeriod(settingsVm.RocTimePeriod, settingsVm.RocParameter);

            if (_userDefinedConfigurationList != null)
            {
                // Replaces the collection reference with the dialog's collection, so later lookups
                // by ID use the edited list.
                _userDefinedConfigurationList.UserDefinedConfigurations = settingsVm.UserDefinedConfigurations;
            }

            // The DisplayColor brush is computed on each read, so bindings need these
            // notifications to pick up the new color and visibility.
            RaisePropertyChanged("DisplayColor");
            RaisePropertyChanged("ShowRois");
        }

        private void ActivateTool(string name)
        {
            try
            {
                // Without a tool service this does nothing and the toggle flags are not refreshed.
                if (_toolService != null)
                {
                    // The tool service returns the tool it activated; storing it drives the
                    // Is...Checked flags.
                    _activeTool = _toolService.ActivateTool(name);
                    RaiseToolChanged();
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Error while activating ROI tool " + name, e, "ActivateTool");
                var vm = new ExceptionWindowViewModel(e);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        /// <summary>
        /// Creates one instance of each shape tool, subscribes it to OnShapeComplete and adds it to
        /// the diagram's tool list so ActivateTool can find it by name.
        /// </summary>
        private void RegisterTools()
        {
            if (_toolService != null)
            {
                _pointTool = new PointShapeTool(PointTool);
                _pointTool.ShapeComplete += OnShapeComplete;
                _polyTool = new PolylineShapeTool(PolyLineTool);
                _polyTool.ShapeComplete += OnShapeComplete;
                _rectTool = new RectangleShapeTool(RectangleTool);
                _rectTool.ShapeComplete += OnShapeComplete;
                // The detector tool exists only when detector ROIs were enabled before this ran;
                // the same flag guards its use in Dispose.
                if (IsDetectorRoiEnabled)
                {
                    _detectorTool = new DetectorShapeTool(DetectorTool);
                    _detectorTool.ShapeComplete += OnShapeComplete;
                }

                _ellipseTool = new EllipseShapeTool(EllipseTool);
                _ellipseTool.ShapeComplete += OnShapeComplete;
                _lineTool = new LineShapeTool(LineTool);
                _lineTool.ShapeComplete += OnShapeComplete;
                _customTool = new CustomShapeTool(CustomTool);
                _customTool.ShapeComplete += OnShapeComplete;

                // Adding to ToolList is what makes each tool's name resolvable by
                // ToolService.ActivateTool.
                _toolService.ToolList.Add(_pointTool);
                _toolService.ToolList.Add(_polyTool);
                _toolService.ToolList.Add(_rectTool);
                if (IsDetectorRoiEnabled)
                {
                    _toolService.ToolList.Add(_detectorTool);
                }

                _toolService.ToolList.Add(_ellipseTool);
                _toolService.ToolList.Add(_lineTool);
                _toolService.ToolList.Add(_customTool);
            }
        }

        private void RaiseToolChanged()
        {
            // Switching tools clears the diagram selection first, and then all eight flags are
            // raised because any of them may have changed.
            UpdateSelection();
            RaisePropertyChanged("IsSelectChecked");
            RaisePropertyChanged("IsPointChecked");
            RaisePropertyChanged("IsLineChecked");
            RaisePropertyChanged("IsRectangleChecked");
            RaisePropertyChanged("IsDetectorChecked");
            RaisePropertyChanged("IsEllipseChecked");
            RaisePropertyChanged("IsCustomShapeChecked");
            RaisePropertyChanged("IsPolyLineChecked");
        }

        /// <summary>
        /// Blocks deletion only while a tap is in progress and at least one selected item is an SDS
        /// ROI; with no tap in progress any selection may be deleted.
        /// </summary>
        private bool AllowedToDelete()
        {
            if (IsTapInProgress)
            {
                // Cast throws an InvalidCastException if a selected item is not an
                // IRegionOfInterestNode, and OnDelete's handler catches it and shows it in the
                // exception window.
                return !_hostDiagram.SelectedItems.Cast<IRegionOfInterestNode>().Any(item => item.RoiApplicationType == RoiApplicationType.SDS);
            }

            return true;
        }

        /// <summary>
        /// Shows a message in a box that has no cancel button and cannot be closed by the window's
        /// close control.
        /// </summary>
        private void ShowMessageBox(string message)
        {
            var messageBox = new RadMessageBox
            {
                CanClose = false,
                CancelButtonVisibility = Visibility.Hidden,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            messageBox.DisplayDialog(message);
        }

        private void OnShapeComplete(object sender, ShapeCompleteEventArgs e)
        {
            // Forwards the finished shape to listeners before the tool is activated again.
            ShapeComplete?.Invoke(this, e);
            // Activates the tool named in the event arguments, which also clears the selection and
            // refreshes the toggle flags.
            ActivateTool(e.ToolName);
        }

        private void OnZoomDiagramChanged()
        {
            ZoomDiagramChanged?.Invoke();
        }

        private void OnRoiSettingsChanged()
        {
            RoiSettingsChanged?.Invoke();
        }

        private void HostDiagram_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // True as soon as at least one item is selected.
            HasSelection = _hostDiagram.SelectedItems.Any();
        }

        /// <summary>
        /// Reverses HostDiagram and RegisterTools by removing the selection handler, each tool's
        /// ShapeComplete handler and each tool's tool-list entry. This expects the tools to have
        /// been registered and IsDetectorRoiEnabled to hold the same value it had then.
        /// </summary>
        public void Dispose()
        {
            if (_hostDiagram != null)
            {
                _hostDiagram.SelectionChanged -= HostDiagram_SelectionChanged;
                _pointTool.ShapeComplete -= OnShapeComplete;
                _polyTool.ShapeComplete -= OnShapeComplete;
                _rectTool.ShapeComplete -= OnShapeComplete;
                if (IsDetectorRoiEnabled)
                {
                    _detectorTool.ShapeComplete -= OnShapeComplete;
                }

                _ellipseTool.ShapeComplete -= OnShapeComplete;
                _lineTool.ShapeComplete -= OnShapeComplete;
                _customTool.ShapeComplete -= OnShapeComplete;

                _toolService.ToolList.Remove(_pointTool);
                _toolService.ToolList.Remove(_polyTool);
                _toolService.ToolList.Remove(_rectTool);
                if (IsDetectorRoiEnabled)
                {
                    _toolService.ToolList.Remove(_detectorTool);
                }

                _toolService.ToolList.Remove(_ellipseTool);
                _toolService.ToolList.Remove(_lineTool);
                _toolService.ToolList.Remove(_customTool);
            }
        }

        /// <summary>
        /// Enables the show roi editor tool button
        /// </summary>
        public void IsEditableRoiEnabled()
        {
            // A null configuration leaves EditableRoiIsEnabled unchanged.
            if (_roiConfiguration != null)
            {
                // Enables the editor button only when at least one ROI is both an ImagePro ROI and
                // a Line ROI; with none, the setter also closes the editor.
                EditableRoiIsEnabled = _roiConfiguration.Rois.Where(x => x.RoiApplicationType == RoiApplicationType.ImagePro && x.RoiType == RoiType.Line).Any();
            }
        }

        /// <summary>
        /// Update with current configuration
        /// </summary>
        internal void UpdateRoiConfiguration(RoiConfiguration roiConfiguration)
        {
            // Replaces the configuration used later by settings, import, remove and the export
            // fallback; EditableRoiIsEnabled is not recomputed here.
            _roiConfiguration = roiConfiguration;
        }

        /// <summary>
        /// Imports the ROI from the given file and adds it to current configuration
        /// </summary>
        /// <param name="filePath">Path of the roi import file</param>
        internal void ImportROIConfiguration(string filePath)
        {
            // A missing file throws FileNotFoundException before anything is changed.
            string file = filePath;
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(Resources.StringResources.Roi_ImportFileException, file);
            }

            // Parsing happens before any state changes, so a malformed file throws with the
            // device's ROI groups still intact.
            RoiConfiguration newRoiConfig = RoiConfiguration.FromXml(XDocument.Load(file).Root, DeviceName);
            if (ServiceLocator.Current.GetInstance<DeviceService>().GetDevice(DeviceName) is CameraBase device)
            {
                // All ROI groups on the device are deleted whether or not the camera types match
                // below.
                device.DeviceConfiguration.RoiGroupSettings.DeleteAllRoiGroups();
            }

            // Listeners are notified before the camera type check, so they hear about the import
            // even when it is rejected.
            ImportRoiFunctionCalled?.Invoke(this, EventArgs.Empty);

            // The file is imported only when its camera type equals this view model's CameraType;
            // otherwise only a warning is shown.
            if (newRoiConfig.CameraType == CameraType)
            {
                if (DisabledRoiConfiguration != null)
                {
                    // Clearing the disabled ROIs means ExportAllRois no longer adds them after
                    // this import.
                    DisabledRoiConfiguration.ClearRois();
                }

                // Imports the file's ROIs into the existing configuration object.
                _roiConfiguration.ImportRois(newRoiConfig);
            }
            else
            {
                // On a camera type mismatch the configuration is left unchanged, but the group
                // deletion above has already run.
                var messageBox = new RadMessageBox
                {
                    CanClose = false,
                    CancelButtonVisibility = Visibility.Hidden,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                messageBox.DisplayDialog(Resources.StringResources.Roi_ImportRoiWarning);
            }
        }

        /// <summary>
        /// Remove the ROI results from the roi configuration view model
        /// </summary>
        /// <param name="filePath">filePath</param>
        internal void RemoveROIConfiguration(string filePath)
        {
            // Counterpart of ImportROIConfiguration with no camera type check, no group deletion
            // and no events.
            string file = filePath;

            if (!File.Exists(file))
            {
                throw new FileNotFoundException(Resources.StringResources.Roi_UnloadROIFileException, file);
            }

            // The file is parsed in the same way as on import, and its ROIs are then removed from
            // the current configuration.
            RoiConfiguration newRoiConfig = RoiConfiguration.FromXml(XDocument.Load(file).Root, DeviceName);
            // Only the local configuration changes; the device configuration is not touched here.
            _roiConfiguration.RemoveRois(newRoiConfig);
        }

        /// <summary>
        /// Exports the ROI from current configuration as a landroi file
        /// </summary>
        /// <param name="filePath">Path of the landroi export file</param>
        internal void ExportROIConfiguration(string filePath)
        {
            // Stamping the camera type here means that, when ExportAllRois falls back to the local
            // configuration, the file still carries the current camera type.
            _roiConfiguration.CameraType = CameraType;
            // When the device is a camera, the file contains the device's ROIs plus any disabled
            // ROIs, not the local configuration.
            RoiConfiguration exportRoiConfiguration = ExportAllRois();
            _deviceRoiConfigurationForExport = exportRoiConfiguration;

            // The configuration's XML element becomes the document root; ImportROIConfiguration
            // reads it back from that root.
            var doc = new XDocument(_deviceRoiConfigurationForExport.AsXml());
            doc.Save(filePath);
        }

        internal void ApplyUserDefinedConfigurations(int id)
        {
            // Reads the collection through _userDefinedConfigurationList, so this call needs a
            // list to have been passed to the constructor.
            if (_userDefinedConfigurationList.UserDefinedConfigurations != null)
            {
                // FirstOrDefault takes the first entry with a matching ID; an unknown ID does
                // nothing.
                UserDefinedConfiguration userDefinedConfigItem = _userDefinedConfigurationList.UserDefinedConfigurations.FirstOrDefault(item => item.ID == id);
                if (userDefinedConfigItem != null)
                {
                    string roiPath = userDefinedConfigItem.ROIConfigurationPath;
                    // A stored path that no longer exists is skipped without any message.
                    if (File.Exists(roiPath) == true)
                    {
                        ImportROIConfiguration(roiPath);
                    }
                }
            }
        }

        internal void UnloadUserDefinedConfigurations(int id)
        {
            if (_userDefinedConfigurationList.UserDefinedConfigurations != null)
            {
                // Same lookup as ApplyUserDefinedConfigurations; an unknown ID or a missing file
                // does nothing.
                UserDefinedConfiguration userDefinedConfigItem = _userDefinedConfigurationList.UserDefinedConfigurations.FirstOrDefault(item => item.ID == id);
                if (userDefinedConfigItem != null)
                {
                    string roiPath = userDefinedConfigItem.ROIConfigurationPath;
                    // Removes the file's ROIs instead of importing them.
                    if (File.Exists(roiPath) == true)
                    {
                        RemoveROIConfiguration(roiPath);
                    }
                }
            }
        }

        internal void OnDeleteFromKeyBoard()
        {
            // The keyboard route runs the same overspill and SDS checks as the toolbar delete.
            OnDelete();
        }

        private bool IsOverspillRoisSelected()
        {
            // The slag settings come from the application setting named by
            // SlagSettings.SettingsName; an unparsable value that yields null blocks nothing.
            SlagSettings slagSetting = SlagSettings.FromString(_settings.ApplicationSettings.GetSetting(SlagSettings.SettingsName).Value);

            if (slagSetting == null)
            {
                return false;
            }

            SlagOverspillDetectionSettings overspillDetection = slagSetting.OverspillDetectionSettings;

            // True only when overspill detection exists and is enabled, both ROI names are
            // non-empty, and a selected ROI node has either name. For example, with EvaluationRoi
            // "A" and OverspillRoi "B", selecting a node named "B" blocks the delete. OfType skips
            // selected items that are not ROI nodes.
            return overspillDetection != null &&
                   overspillDetection.IsOverspillEnabled &&
                    !string.IsNullOrEmpty(overspillDetection.EvaluationRoi) &&
                    !string.IsNullOrEmpty(overspillDetection.OverspillRoi) &&
                   _hostDiagram.SelectedItems.OfType<IRegionOfInterestNode>().Any(item => item.DisplayName == overspillDetection.EvaluationRoi || item.DisplayName == overspillDetection.OverspillRoi);
        }
    }
}
