/*
 * Backs an ROI settings dialog for one named camera. It wraps the configuration's ROIs in
 * RoiSelection rows, with ordinary ROIs in PCRois and the first SDS ROI in SDSRoi. The user picks
 * reference ROIs by label, and the rows are checked against IO-pair bindings, temperature limits
 * and name length before OK closes the dialog. The constructor's order matters, because the
 * reference labels and the tag list must exist before each row's selected references are resolved.
 * Import replaces the rows from a .landroi XML file when its camera type matches the device,
 * export writes the camera's ROIs plus any disabled ones to such a file, and UpdateRois turns the
 * chosen labels back into ROI Ids.
 */
namespace DalneTec.UI.Wpf.VideoDisplay
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;
  using System.Linq;
  using System.Windows;
  using System.Windows.Input;
  using System.Xml.Linq;
  using System.Resources;

  using Common;
  using Common.Enumerations;
  using Common.Roi;
  using Common.Settings;

  using CommonServiceLocator;

  using Devices.Api;
  using Devices.Api.IO;
  using Devices.Api.Level2;

  using Microsoft.Win32;

  using Prism.Commands;

  using Tags;

  using UI.Wpf.DisplaySettings;
  using UI.Wpf.ViewModels;

  using Views;
  using UI.Wpf.Resources;

  /// <summary>
  /// Dialog view model. It closes through the base class's OnCloseRequest, passing true only after
  /// ValidateRois passes, and Dispose releases the RoiSelection rows it holds.
  /// </summary>
  public class RoiSettingVM : MessageViewModel
  {
    #region Private Fields

    /// <summary>
    /// Configuration the rows were built from. OnExport and ExportROIConfiguration replace it with
    /// the result of ExportAllRois.
    /// </summary>
    private RoiConfiguration _roiConfiguration;

    /// <summary>
    /// Resolved from the service locator by the field initializer, before the constructor body
    /// runs. It is used to find the device named by DeviceName.
    /// </summary>
    private readonly DeviceService _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();

    /// <summary>
    /// Answers whether a tag is bound to an IO pair, which decides several of the validation rules.
    /// </summary>
    private readonly IOServer _ioServer = ServiceLocator.Current.GetInstance<IOServer>();

    /// <summary>
    /// Reference labels built from the ROI numbers, so ROI numbers 1 and 2 give "ROI 1" and "ROI
    /// 2". They are handed to every RoiSelection as background reference choices.
    /// </summary>
    private List<string> _roiBackgroundTempIds;

    /// <summary>
    /// Assigned the same list instance as the background labels in both the constructor and import,
    /// so the two choice lists match.
    /// </summary>
    private List<string> _roiEmissivityTempIds;

    /// <summary>
    /// Lets Dispose run its body only once.
    /// </summary>
    private bool _disposed;

    private bool _isValid;

    private string _errorStatus;

    private TimeSpan _rocTimePeriod;

    private AlarmParameter _rocParameter;

    /// <summary>
    /// Built by CreateDefaults, which returns a list on every path and makes new entries, so
    /// uploads and clears change these entries rather than the caller's objects.
    /// </summary>
    private readonly List<UserDefinedConfiguration> _userDefinedConfigurationList;

    #endregion Private Fields

    #region Constructors

    /// <summary>
    /// Builds the view state in a fixed order: labels, then PCRois, then the tag list, and only
    /// then SetSelectedReferences, which reads all three. The ROC period and parameter come from
    /// the configuration through one call with an out value.
    /// </summary>
    public RoiSettingVM(RoiConfiguration roiConfiguration, string deviceName, IEnumerable<UserDefinedConfiguration> userDefinedConfigurations)
    {
      ErrorStatus = string.Empty;
      _roiConfiguration = roiConfiguration;
      DeviceName = deviceName;

      //Initializing the default properties
      _roiBackgroundTempIds = _roiConfiguration.Rois.Select(x => @"" + @"ROI" + @" " + x.Number).ToList();
      _roiEmissivityTempIds = _roiBackgroundTempIds;

      InitializePCRois(_roiConfiguration.Rois);

      ReferenceTagList = GetReferenceTagList();

      SetSelectedReferences();
      // Only the first SDS ROI is wrapped. With none, SDSRoi stays null and HasSDSRois is false.
      // SDSRoi is not passed through SetSelectedReferences.
      SDSRoi = _roiConfiguration.Rois.Where(a => a.RoiApplicationType == RoiApplicationType.SDS).Select(x => new RoiSelection(x, _roiBackgroundTempIds, _roiEmissivityTempIds)).FirstOrDefault();

      AlarmParameter rocParameter;
      RocTimePeriod = _roiConfiguration.GetRocTimePeriod(out rocParameter);
      RocParameter = rocParameter;

      _userDefinedConfigurationList = CreateDefaults(userDefinedConfigurations);

      InitializeCommands();
    } 

    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// Raised by ImportROIConfiguration after ImportedRois is set and its names trimmed, but before
    /// PCRois is rebuilt. Handlers therefore see the new ImportedRois alongside the old rows.
    /// </summary>
    public event EventHandler ImportRoiFunctionCalled;

    public ICommand OKCommand { get; private set; }

    public ICommand CancelCommand { get; private set; }

    public ICommand ImportCommand { get; private set; }

    public ICommand ExportCommand { get; private set; }

    public ICommand UploadCommand { get; private set; }

    public ICommand ClearCommand { get; private set; }

    public bool IsValid
    {
      get { return _isValid; }
      set
      {
        _isValid = value;
        RaisePropertyChanged(nameof(IsValid));
      }
    }

    public string ErrorStatus
    {
      get { return _errorStatus; }
      set
      {
        _errorStatus = value;
        RaisePropertyChanged(nameof(ErrorStatus));
      }
    }

    /// <summary>
    /// PCRois is assigned in the constructor, so it is set before any binding reads this.
    /// </summary>
    public bool HasPCRois => PCRois.Count != 0;

    public bool HasSDSRois => SDSRoi != null;

    public List<RoiSelection> PCRois { get; private set; }

    public RoiSelection SDSRoi { get; private set; }

    public RoiConfiguration ImportedRois { get; private set; }

    /// <summary>
    /// Set from outside. Its ROIs are appended to exports, and it is emptied after a successful
    /// import.
    /// </summary>
    public RoiConfiguration DisabledRoiConfiguration { get; set; }

    public string[] ReferenceTagList { get; private set; }

    public TimeSpan RocTimePeriod
    {
      get
      {
        return _rocTimePeriod;
      }
      set
      {
        _rocTimePeriod = value;
        RaisePropertyChanged(nameof(RocTimePeriod));
      }
    }

    public AlarmParameter RocParameter
    {
      get
      {
        return _rocParameter;
      }
      set
      {
        _rocParameter = value;
        RaisePropertyChanged(nameof(RocParameter));
      }
    }

    public string DeviceName { get; set; }

    /// <summary>
    /// Set from outside. OnExport shows caught exceptions through it.
    /// </summary>
    public IDialogService ExceptionWindowDialog { get; set; }

    public List<UserDefinedConfiguration> UserDefinedConfigurations { get { return _userDefinedConfigurationList; } }

    /// <summary>
    /// CreateDefaults never returns null, so this is true once the constructor has run.
    /// </summary>
    public bool ShowUserDefinedConfigurations => _userDefinedConfigurationList != null;

    public bool ShowSDSRoiTab { get; set; }

    public bool IsAdvancedRoiSettingsEnabled => !ru.ApplicationSettings.IsBasicMode;

    /// <summary>
    /// Bounds for the correction thresholds checked in ValidateRois. Both ends are allowed: with 0
    /// and 500, a threshold of 500 passes and 600 fails.
    /// </summary>
    public double TemperatureRangeMin { get; set; }

    public double TemperatureRangeMax { get; set; }

    public int VideoWidth { get; set; }

    public int VideoHeight { get; set; }
    #endregion Public Properties

    #region Public Methods and Operators

    /// <summary>
    /// For the PC rows and the SDS row, each selected reference label is looked up among PCRois by
    /// Name, and that row's Id is stored; a label with no match stores null. Each row's UpdateRoi
    /// then applies its values. References resolve only against PCRois, which never holds the SDS
    /// ROI.
    /// </summary>
    public void UpdateRois()
    {
      var allRois = new List<RoiSelection>();

      if (HasPCRois)
      {
        allRois.AddRange(PCRois);
      }

      if (HasSDSRois)
      {
        allRois.Add(SDSRoi);
      }

      foreach (var rs in allRois)
      {
        rs.RoiBackgroundReferenceId = PCRois.FirstOrDefault(x => x.Name == rs.SelectedRoiBackgroundReference)?.Id;
        rs.RoiEmissivityReferenceId = PCRois.FirstOrDefault(x => x.Name == rs.SelectedRoiEmissivityReference)?.Id;
        rs.UpdateRoi();
      }
    }

    #endregion Public Methods and Operators

    #region Methods

    /// <summary>
    /// When validation fails, ErrorStatus holds the first failure and the dialog stays open.
    /// </summary>
    private void OnOK()
    {
      if (ValidateRois())
      {
        OnCloseRequest(true);
      }
    }

    /// <summary>
    /// Stores the chosen .landroi path on the entry in this view model's list that has the same ID.
    /// A cancelled dialog, or a parameter that is not a UserDefinedConfiguration, leaves everything
    /// unchanged.
    /// </summary>
    private void OnUpload(object selectedConfiguration)
    {
      if (selectedConfiguration is UserDefinedConfiguration config)
      {
        var openFileDialog = new OpenFileDialog();
        openFileDialog.DefaultExt = ".landroi";
        openFileDialog.Filter = "Land ROI (*.landroi)|*.landroi";
        openFileDialog.Title = StringResources.Roi_ImportRoiConfig;
        if (openFileDialog.ShowDialog() == true)
        {
          var item = _userDefinedConfigurationList.FirstOrDefault(item => item.ID == config.ID);
          if (item != null)
          {
            item.ROIConfigurationPath = openFileDialog.FileName;
          }
        }
      }
    }

    private void OnCancel()
    {
      OnCloseRequest(false);
    }

    /// <summary>
    /// Empties the ROI path of the entry with the same ID. Parameters of any other type are
    /// ignored.
    /// </summary>
    private void OnClear(object selectedConfiguration)
    {
      if (selectedConfiguration is UserDefinedConfiguration config)
      {
        var item = _userDefinedConfigurationList.FirstOrDefault(item => item.ID == config.ID);
        if (item != null)
        {
          item.ROIConfigurationPath = "";
        }
      }
    }

    /// <summary>
    /// Turns stored reference Ids into labels for selection. An Id found among PCRois gives that
    /// row's Name. A missing or unmatched Id falls back to the row's first emissivity choice or
    /// first background choice. PCRois and ReferenceTagList must both be set before this runs.
    /// </summary>
    private void SetSelectedReferences()
    {
      foreach (var pcRoi in PCRois)
      {
        pcRoi.ReferenceTagList = ReferenceTagList;

        if (!string.IsNullOrEmpty(pcRoi.RoiEmissivityReferenceId))
        {
          pcRoi.SelectedRoiEmissivityReference = PCRois.FirstOrDefault(x => x.Id == pcRoi.RoiEmissivityReferenceId)?.Name ?? pcRoi.RoiEmissivityIds.FirstOrDefault();
        }
        else
        {
          pcRoi.SelectedRoiEmissivityReference = pcRoi.RoiEmissivityIds.FirstOrDefault();
        }

        if (!string.IsNullOrEmpty(pcRoi.RoiBackgroundReferenceId))
        {
          pcRoi.SelectedRoiBackgroundReference = PCRois.FirstOrDefault(x => x.Id == pcRoi.RoiBackgroundReferenceId)?.Name ?? pcRoi.RoiIds.FirstOrDefault();
        }
        else
        {
          pcRoi.SelectedRoiBackgroundReference = pcRoi.RoiIds.FirstOrDefault();
        }
      }
    }

    /// <summary>
    /// Returns the Ids of logging-visible tags that hold TimedDouble, double, int or short values.
    /// The Ids are sorted as strings, so "Tag10" comes before "Tag2".
    /// </summary>
    private static string[] GetReferenceTagList()
    {
      var tagReferences = ServiceLocator.Current.GetInstance<TagStore>().TagList.Values
        .Where(tag => tag.LoggingVisible &&
                      (tag.DataType == typeof(TimedDouble) || tag.DataType == typeof(double) ||
                       tag.DataType == typeof(int) || tag.DataType == typeof(short)))
        .Select(tag => $"{tag.Id}")
        .OrderBy(id => id);

      return tagReferences.ToArray();
    }

    /// <summary>
    /// Upload and Clear receive the selected configuration as their parameter; the other commands
    /// take none.
    /// </summary>
    private void InitializeCommands()
    {
      OKCommand = new DelegateCommand(OnOK);
      CancelCommand = new DelegateCommand(OnCancel);
      UploadCommand = new DelegateCommand<object>(OnUpload);
      ClearCommand = new DelegateCommand<object>(OnClear);
      ImportCommand = new DelegateCommand(OnImport);
      ExportCommand = new DelegateCommand(OnExport);
    }

    /// <summary>
    /// Checks each PC row in turn and stops at the first failure, setting ErrorStatus and returning
    /// false; SDSRoi is not checked. The emissivity modes Emissivity, ReferenceRoi and
    /// ExternalTemperature need the emissivity tag to be unbound, IO mode needs it bound, and
    /// ExternalTemperature also needs its external temperature tag bound. Background modes follow
    /// the same rule using the background temperature tag.
    /// </summary>
    private bool ValidateRois()
    {

      foreach (var pcRoi in PCRois)
      {
        if (pcRoi.RoiEmissivityMode == RoiEmissivityMode.Emissivity || pcRoi.RoiEmissivityMode == RoiEmissivityMode.ReferenceRoi || pcRoi.RoiEmissivityMode == RoiEmissivityMode.ExternalTemperature)
        {
          bool isBinded = _ioServer.CheckIfTagIsBindedToIOPair(pcRoi.EmissivityTagId);

          if (isBinded)
          {
            ErrorStatus = pcRoi.Name + " " + StringResources.RoiSettings_IOPair_Validation_Emissivity_Warning;
            return !isBinded;
          }
        }
        if (pcRoi.RoiEmissivityMode == RoiEmissivityMode.IO)
        {
          bool isBinded = _ioServer.CheckIfTagIsBindedToIOPair(pcRoi.EmissivityTagId);
          if (!isBinded)
          {
            ErrorStatus = pcRoi.Name + " " + StringResources.RoiSettings_IOPair_Validation_Emissivity_Warning1;
            return isBinded;
          }
        }
        if (pcRoi.RoiEmissivityMode == RoiEmissivityMode.ExternalTemperature)
        {
          bool isBinded = _ioServer.CheckIfTagIsBindedToIOPair(pcRoi.ExternalTemperatureTagId);
          if (!isBinded)
          {
            ErrorStatus = pcRoi.Name + " " + StringResources.RoiSettings_IOPair_Validation_Emissivity_Warning2;
            return isBinded;
          }
        }
        if (pcRoi.RoiEmissivityMode == RoiEmissivityMode.ReferenceRoi)
        {
          bool isValid = ValidateRoiEmissivityCorrection(pcRoi);
          if (!isValid)
          {
            return isValid;
          }
        }
        if (pcRoi.RoiBackgroundMode == RoiBackgroundMode.Background || pcRoi.RoiBackgroundMode == RoiBackgroundMode.ReferenceRoi)
        {
          bool isBinded = _ioServer.CheckIfTagIsBindedToIOPair(pcRoi.BackgroundTempTagId);

          if (isBinded)
          {
            ErrorStatus = pcRoi.Name + " " + StringResources.RoiSettings_IOPair_Validation_Background_Warning;
            return !isBinded;
          }
        }
        if (pcRoi.RoiBackgroundMode == RoiBackgroundMode.IO)
        {
          bool isBinded = _ioServer.CheckIfTagIsBindedToIOPair(pcRoi.BackgroundTempTagId);
          if (!isBinded)
          {
            ErrorStatus = pcRoi.Name + " " + StringResources.RoiSettings_IOPair_Validation_Background_Warning1;
            return isBinded;
          }
        }
        if (pcRoi.RoiBackgroundMode == RoiBackgroundMode.ReferenceRoi)
        {
          bool isValid = ValidateRoiBackgroundCorrection(pcRoi);
          if (!isValid)
          {
            return isValid;
          }
        }
        // Enabled low and high thresholds must both lie within TemperatureRangeMin to
        // TemperatureRangeMax.
        if (pcRoi.IsCorrectionLowThreshold)
        {
          if (pcRoi.CorrectionLowThreshold < TemperatureRangeMin || pcRoi.CorrectionLowThreshold > TemperatureRangeMax)
          {
            ErrorStatus = $"{pcRoi.Name}: {StringResources.RoiSettings_LowLimitColHeader} {StringResources.ROISettings_Thresholds_Validation_Error} {TemperatureRangeMin} - {TemperatureRangeMax}";
            return false;
          }
        }
        if (pcRoi.IsCorrectionHighThreshold)
        {
          if (pcRoi.CorrectionHighThreshold < TemperatureRangeMin || pcRoi.CorrectionHighThreshold > TemperatureRangeMax)
          {
            ErrorStatus = $"{pcRoi.Name}: {StringResources.RoiSettings_HighLimitColHeader} {StringResources.ROISettings_Thresholds_Validation_Error} {TemperatureRangeMin} - {TemperatureRangeMax}";
            return false;
          }
        }

        // Display names must have between 1 and 30 characters, the same limit that import trims
        // names to.
        if (string.IsNullOrEmpty(pcRoi.DisplayName) || pcRoi.DisplayName.Length > 30)
        {
          ErrorStatus = pcRoi.Name + ": " + StringResources.RoiSettings_Validation_DisplayName;
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Requires a chosen emissivity reference and rejects a direct two-way loop. If ROI 1 refers to
    /// ROI 2, and ROI 2 has its emissivity reference enabled and refers back to ROI 1, then ROI 1
    /// fails. Only that pair is compared.
    /// </summary>
    private bool ValidateRoiEmissivityCorrection(RoiSelection roiSelection)
    {
      if (string.IsNullOrEmpty(roiSelection.SelectedRoiEmissivityReference))
      {
        ErrorStatus = roiSelection.Name + " " + StringResources.RoiSettings_Reference_Validation_Null_Check;
        return false;
      }

      var selectRoiAsReference = PCRois.FirstOrDefault(x => x.Name == roiSelection.SelectedRoiEmissivityReference);
      if (selectRoiAsReference != null && selectRoiAsReference.IsRoiEmissivityReferenceSelected && selectRoiAsReference.SelectedRoiEmissivityReference == roiSelection.Name)
      {
        ErrorStatus = StringResources.RoiSettings_Cyclic_Reference_Validation_Error + " " + roiSelection.Name;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Applies the same rule as the emissivity check to background references, with its own message
    /// for a missing choice.
    /// </summary>
    private bool ValidateRoiBackgroundCorrection(RoiSelection roiSelection)
    {
      if (string.IsNullOrEmpty(roiSelection.SelectedRoiBackgroundReference))
      {
        ErrorStatus = roiSelection.Name + " " + StringResources.RoiSettings_Reference_Validation_Null_Check1;
        return false;
      }

      var selectRoiAsReference = PCRois.FirstOrDefault(x => x.Name == roiSelection.SelectedRoiBackgroundReference);
      if (selectRoiAsReference != null && selectRoiAsReference.IsRoiBackgroundReferenceSelected && selectRoiAsReference.SelectedRoiBackgroundReference == roiSelection.Name)
      {
        ErrorStatus = StringResources.RoiSettings_Cyclic_Reference_Validation_Error + " " + roiSelection.Name;
        return false;
      }

      return true;
    }

    /// <summary>
    /// With null or empty input, builds ten entries with IDs 1 to 10 and both paths set to a single
    /// space. Otherwise it makes a new entry per input, keeping its ID and both paths.
    /// </summary>
    private static List<UserDefinedConfiguration> CreateDefaults(IEnumerable<UserDefinedConfiguration> userDefinedConfigurations)
    {
      if (userDefinedConfigurations == null || userDefinedConfigurations.Any() == false)
      {
        var list = new List<UserDefinedConfiguration>();
        for (var i = 1; i <= 10; i++)
        {
          var configuration = new UserDefinedConfiguration(i, " ", " ");
          list.Add(configuration);
        }
        return list;
      }
      else
      {
        return userDefinedConfigurations.Select(item => new UserDefinedConfiguration(item.ID, item.ROIConfigurationPath, item.PaletteConfigurationPath)).ToList();
      }
    }

    /// <summary>
    /// For a CameraBase device, stamps the camera type and rebuilds a configuration from the XML of
    /// the device configuration's ROIs. It then appends each distinct disabled ROI and removes the
    /// ROI whose Id matches the first dynamic ROI. For any other device it returns the current
    /// configuration as it is.
    /// </summary>
    private RoiConfiguration ExportAllRois()
    {
      if (_deviceService.GetDevice(DeviceName) is CameraBase cam)
      {
        cam.RoiConfiguration.CameraType = GetCameraType();
        var roiConfiguration = RoiConfiguration.FromXml(cam.DeviceConfiguration.RoiConfiguration.AsXml(), DeviceName);
        if (DisabledRoiConfiguration != null)
        {
          var disabledRois = DisabledRoiConfiguration.Rois.Distinct().ToList();
          foreach (var Roi in disabledRois)
          {
            roiConfiguration.AddRoi(Roi);
          }
        }

        var dynamicRoi = cam.DeviceConfiguration.RoiConfiguration.Rois.FirstOrDefault(roi => roi.IsDynamicRoi);
        if (dynamicRoi != null)
        {
          var roiToRemove = roiConfiguration.Rois.FirstOrDefault(roi => roi.Id == dynamicRoi.Id);
          roiConfiguration.RemoveRoi(roiToRemove);
        }
        return roiConfiguration;
      }
      else
      {
        return _roiConfiguration;
      }
    }

    /// <summary>
    /// Stamps the camera type on the current configuration, replaces that configuration with the
    /// result of ExportAllRois, and saves it as XML, overwriting any existing file at filePath.
    /// </summary>
    internal void ExportROIConfiguration(string filePath)
    {
      _roiConfiguration.CameraType = GetCameraType();
      _roiConfiguration = ExportAllRois();
      var document = new XDocument(_roiConfiguration.AsXml());
      document.Save(filePath);
    }

    /// <summary>
    /// Import compares against this type and export stamps it onto configurations.
    /// </summary>
    private Cameras GetCameraType()
    {
      var cam = _deviceService.GetDevice(DeviceName) as CameraBase;
      return cam.GetCameraType();
    }

    /// <summary>
    /// Builds the export first, so an empty result shows a warning instead of a save dialog. The
    /// save runs ExportAllRois again through ExportROIConfiguration. Any exception is logged and
    /// shown in the exception window.
    /// </summary>
    private void OnExport()
    {
      try
      {
        _roiConfiguration = ExportAllRois();
        if (_roiConfiguration.Rois.Any())
        {
          var dialog = new SaveFileDialog();
          dialog.DefaultExt = ".landroi";
          dialog.Filter = @"Land ROI (*.landroi)|*.landroi";
          dialog.Title = StringResources.Roi_ExportRoiConfig;

          if (dialog.ShowDialog() == true)
          {
            ExportROIConfiguration(dialog.FileName);
          }
        }
        else
        {
          RadMessage().DisplayDialog(StringResources.Roi_ExportRoiWarning);
        }
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error while exporting ROI settings", ex, nameof(OnExport));
        var viewModel = new ExceptionWindowViewModel(ex);
        ExceptionWindowDialog.ShowDialog(viewModel);
      }
    }

    /// <summary>
    /// Any exception from reading the file, such as a missing file or bad XML, is logged and
    /// reported with one general error message.
    /// </summary>
    private void OnImport()
    {
      try
      {
        var dialog = new OpenFileDialog();
        dialog.DefaultExt = ".landroi";
        dialog.Filter = @"Land ROI (*.landroi)|*.landroi";
        dialog.Title = StringResources.Roi_ImportRoiConfig;

        if (dialog.ShowDialog() == true)
        {
          ImportROIConfiguration(dialog.FileName);
        }
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error while importing ROI settings", ex, nameof(OnImport));
        RadMessage().DisplayDialog(StringResources.Roi_ImportRoiError);
      }
    }

    /// <summary>
    /// Accepts the file only when its camera type equals the device's; otherwise it shows a warning
    /// and the current rows stay. In an accepted file, each display name longer than 30 characters
    /// keeps only its first 30, and each ROI gets its label position. Listeners are then notified,
    /// the disabled ROIs are cleared, and the labels, rows and tag list are rebuilt as in the
    /// constructor.
    /// </summary>
    internal void ImportROIConfiguration(string filePath)
    {
      // Check if file exists or not.
      var path = filePath;
      if (!File.Exists(path))
      {
        throw new FileNotFoundException(StringResources.Roi_ImportFileException, path);
      }

      // Load the rois from the selected .landroi file.
      var importedRois = RoiConfiguration.FromXml(XDocument.Load(path).Root, DeviceName);

      // Identify which camera the device is pointing to right now.
      var videoSource = GetCameraType();
      if (importedRois.CameraType == videoSource)
      {
        // .landroi file is valid for the selected camera.
        ImportedRois = importedRois;
        foreach (var roi in ImportedRois.Rois)
        {
            // Ensure the display name is within 30 characters
            if (roi.DisplayName.Length > 30)
            {
                // Trim the display name to 30 characters
                roi.RoiLabel.DisplayName = roi.DisplayName = roi.DisplayName.Substring(0, 30);
            }
            RoiConfiguration.AssignRoiLabelPosition(roi);
        }

        ImportRoiFunctionCalled?.Invoke(this, EventArgs.Empty);
        DisabledRoiConfiguration?.ClearRois();

        // The labels come from the imported configuration, so reference choices list the numbers
        // of the imported ROIs.
        _roiBackgroundTempIds = ImportedRois.Rois.Select(x => "ROI" + " " + x.Number).ToList();
        _roiEmissivityTempIds = _roiBackgroundTempIds;
        InitializePCRois(ImportedRois.Rois);
        ReferenceTagList = GetReferenceTagList();

        SetSelectedReferences();
        // PCRois has a private setter with no change notification, so the view is told here that
        // the list was replaced.
        RaisePropertyChanged("PCRois");
      }
      else
      {
        // .landroi file is not supported for the camera.
        RadMessage().DisplayDialog(StringResources.Roi_ImportRoiWarning);
      }
    }

    /// <summary>
    /// Custom Roi represents a collection of roi selections which is summary of rois, background,
    /// emissivity settings
    /// </summary>
    private void InitializePCRois(IEnumerable<RegionOfInterest> rois)
    {
      PCRois = new List<RoiSelection>();

      // SDS and dynamic ROIs are left out. Each remaining ROI gets a RoiSelection that shares the
      // current label lists.
      var pcRois = rois.Where(a => a.RoiApplicationType != RoiApplicationType.SDS && !a.IsDynamicRoi).Select(x => new RoiSelection(x, _roiBackgroundTempIds, _roiEmissivityTempIds));

      PCRois.AddRange(pcRois);
    }

    /// <summary>
    /// Each call creates a new message box with no cancel button, centred on its owner window.
    /// </summary>
    private static RadMessageBox RadMessage()
    {
      return new RadMessageBox
      {
        CanClose = false,
        CancelButtonVisibility = Visibility.Collapsed,
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
      };
    }

    /// <summary>
    /// Disposes each row and SDSRoi, then the base class. The flag makes any later call return at
    /// once.
    /// </summary>
    public override void Dispose()
    {
      if (_disposed)
      {
        return;
      }

      _disposed = true;

      if (PCRois != null)
      {
        foreach (var item in PCRois)
        {
          item?.Dispose();
        }

        PCRois.Clear();
      }

      SDSRoi?.Dispose();

      base.Dispose();
    }

    #endregion Methods
  }
}
