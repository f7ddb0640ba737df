/*
 * Plays back recorded thermal video for slag detection, either replaying slag results stored in
 * the file's metadata or pushing each shown frame into a slag detection processor for fresh
 * analysis. On file load, settings come from the file's slag metadata (or defaults), are seeded
 * into tags, passed to the processor and saved under the playback settings name. On each frame
 * change, UpdateFrameValues either reads that frame's recorded block from a byte stream, moving
 * the SDS region and republishing result tags, or pushes the live frame. Processor results move
 * the SDS region, and tag store updates of IsTapInProgress become PlayOrPauseChanged events.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.Processors.Applications.SlagDetection;
using DalneTec.Tags;
using DalneTec.UI.Wpf.AOI;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.ViewModels.SlagDetection;
using DalneTec.UI.Wpf.Views;
using DalneTec.UI.Wpf.Views.SlagDetection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.Diagrams.Extensions;

namespace DalneTec.UI.Wpf.ViewModels;

public class SlagPlayBackVideoControlViewModel : VideoPlayBackControlViewModel, ISlowObserver<Tag>
{
    /// <summary>
    /// Raised from PlayOrPause only in replay mode, and from OnNext when a tap is in progress while
    /// playing; Dispose clears all handlers.
    /// </summary>
    public event Action<bool> PlayOrPauseChanged;

    /// <summary>
    /// Current slag settings, replaced on file load, on a playback setting change and on dialog
    /// confirmation, and written back by UpdateSlagSettingsFile.
    /// </summary>
    private SlagSettings _slagSettings;

    private IDialogService _slagSettingsDialog;

    /// <summary>
    /// Recorded per-frame results from the file metadata; frame n starts at byte offset n ×
    /// StreamDataBlockSize.
    /// </summary>
    private byte[] _sdsInformationForAllFrames;

    private SlagResults _slagResults;

    /// <summary>
    /// Replaced in the constructor by the processor's own map, so the tag ids written here match
    /// the processor's; indexing a missing id throws KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<SlagDetectionTagId, TagId> _slagDetectionTagIds = new Dictionary<SlagDetectionTagId, TagId>();

    /// <summary>
    /// Null when the loaded file has no slag metadata, which UpdateFrameValues and
    /// ProcessFrameValues use to choose between replay and live processing.
    /// </summary>
    private SlagMetaData _slagMetaData;

    private bool _isPlaybackSlagSettingsOpenedPreviously;

    private SlagDetectionTagConfiguration _slagTags;

    private TagStore _tagStore;

    /// <summary>
    /// Handle from the tag store subscription made in Start; disposed and nulled in Dispose.
    /// </summary>
    private IDisposable _subscriber;

    private SlagDetectionProcessorNew _slagDetectionPlaybackProcessor;

    public IDialogService SlagSettingsDialog
    {
        get
        {
            return _slagSettingsDialog;
        }
        set
        {
            _slagSettingsDialog = value;
        }
    }

    public ICommand SlagSettingsEditCommand { get; private set; }

    /// <summary>
    /// The base constructor must run first because _displaySettings and RoiControlVM come from it.
    /// Isotherm palettes start disabled, and the processor and settings handlers attached here are
    /// detached in Dispose.
    /// </summary>
    public SlagPlayBackVideoControlViewModel(string viewId, string viewName, SlagDetectionProcessorNew slagDetectionProcessor)
        : base(viewId, viewName)
    {
        _slagResults = new SlagResults();
        SlagSettingsDialog = new DialogService<SlagSettingsWindowView>();
        ShowPlaybackSlagSettings = true;
        PaletteControlVM = new SlagPaletteControlViewModel(_displaySettings.PaletteSettings, _displaySettings.UserDefinedConfigurations, true);
        PaletteControlVM.PaletteSettingsDialog = new DialogService<PaletteSettingsWindow>();
        PaletteControlVM.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
        PaletteControlVM.IsothermVM.ColorGroup1.IsIsothermPaletteEnabled = false;
        PaletteControlVM.IsothermVM.ColorGroup2.IsIsothermPaletteEnabled = false;
        SlagSettingsEditCommand = new Prism.Commands.DelegateCommand(ShowEditSlagSettings);
        base.DeviceName = "SDSPlayer";
        base.Name = "SDSPlayer";
        base.RoiControlVM.IsDetectorRoiEnabled = true;
        _slagDetectionPlaybackProcessor = slagDetectionProcessor;
        // Overwrites the empty dictionary from the field initializer with the processor's tag id
        // map.
        _slagDetectionTagIds = _slagDetectionPlaybackProcessor.TagConfiguration.SlagDetectionTagIds;
        // Subscribes this object to the tag store so OnNext receives tag updates.
        Start();
        _slagDetectionPlaybackProcessor.NewResultsAvailable += _newProcessor_NewResultsAvailable;
        ru.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;
    }

    private void Start()
    {
        _slagTags = _slagDetectionPlaybackProcessor.TagConfiguration;
        _tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();
        _subscriber = _tagStore.Subscribe(this);
    }

    /// <summary>
    /// Handles processor results: while a tap is in progress the SDS region cannot be deleted. When
    /// results report a moved region, only X and width are taken from them and Y is kept, and the
    /// results' detection region is aligned to the node and flagged so its pixels are recalculated.
    /// </summary>
    private void _newProcessor_NewResultsAvailable(SlagDetectionProcessorNew processor, SlagResults results)
    {
        if (base.RoiGraphSource != null)
        {
            base.RoiGraphSource.SetSDSRoiNodeIsAllowedToDelete(!results.IsTapInProgress);
            IRegionOfInterestNode regionOfInterestNode = base.RoiGraphSource.GetSDSRoiNode();
            if (regionOfInterestNode != null && results.RoiChanged)
            {
                regionOfInterestNode.Position = new Point(results.RoiLeft, regionOfInterestNode.Position.Y);
                regionOfInterestNode.Width = results.RoiWidth;
                if (results.DetectionRegion != null)
                {
                    results.DetectionRegion.Position = regionOfInterestNode.Position;
                    results.DetectionRegion.Width = regionOfInterestNode.Width;
                    results.DetectionRegion.IsRoiPixelsCalculationNeeded = true;
                }
            }
        }
    }

    /// <summary>
    /// Only the playback settings entry matters here; it is reparsed from application settings so
    /// the processor and the isotherm palette follow external changes.
    /// </summary>
    private void ApplicationSettings_SettingChanged(object sender, SettingChangedEventArgs e)
    {
        if (e.SettingName == SlagSettings.PlaybackSettingsName)
        {
            if (_slagDetectionPlaybackProcessor != null)
            {
                _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(SlagSettings.PlaybackSettingsName).Value);
                _slagDetectionPlaybackProcessor.SetDetectionSettings(_slagSettings);
            }
            PaletteControlVM.UpdateIsothermPalette(_slagSettings.DisplaySettings.UseSlagColor, _slagSettings.DisplaySettings.UseSteelColor);
        }
    }

    /// <summary>
    /// SDS regions are drawn as region shapes on the UI thread through a synchronous
    /// Dispatcher.Invoke; all other application types go to the base drawing.
    /// </summary>
    internal override void DrawRoi(RegionOfInterest roi)
    {
        if (roi.RoiApplicationType == RoiApplicationType.SDS)
        {
            RegionOfInterestShape roiNode = new RegionOfInterestShape(roi);
            Application.Current.Dispatcher.Invoke(() => base.RoiGraphSource?.AddRoi(roiNode));
        }
        else
        {
            base.DrawRoi(roi);
        }
    }

    /// <summary>
    /// After the base work, files with slag metadata get a default detector region if none exists,
    /// a reset tap run time, and the recorded results loaded from frame 0.
    /// </summary>
    protected override void ProcessFrameValues()
    {
        base.ProcessFrameValues();
        if (_slagMetaData != null)
        {
            AddDefaultDetectorRoi();
            _slagResults.TapRunTime = 0;
            LoadSDSDisplayValues(_slagMetaData);
        }
    }

    internal override void UnloadPlaybackFile()
    {
        // Tells the processor the previous file is gone before the base unload runs.
        _slagDetectionPlaybackProcessor.IsPreviousFileUnloaded = true;
        base.UnloadPlaybackFile();
    }

    /// <summary>
    /// The base call must come first because it fills _rfReader, whose metadata is parsed next.
    /// Files without slag metadata get default settings with the detection area selected and replay
    /// turned off, so frames go to the processor live. Settings are then seeded into tags, given to
    /// the processor and saved to application settings.
    /// </summary>
    protected override void LoadDataFromPlaybackFile()
    {
        base.LoadDataFromPlaybackFile();
        _isPlaybackSlagSettingsOpenedPreviously = false;
        _slagMetaData = SlagMetaData.FromApplicationMetaData(_rfReader.MetaData.ApplicationMetaData);
        if (_slagMetaData != null)
        {
            _slagSettings = _slagMetaData.SlagSettings;
        }
        else
        {
            _slagSettings = new SlagSettings();
            _slagSettings.TrackingSettings.IsDetectionAreaSelected = true;
            DisplaySettings.PlaybackSettings.LoadSteelSlagResults = false;
            UpdatePaletteSettings(DisplaySettings.PlaybackSettings.LoadFilePaletteSettings);
        }
        // Region editing is enabled only when recorded results are not being replayed.
        IsRoiEnabled = !DisplaySettings.PlaybackSettings.LoadSteelSlagResults;
        base.RoiGraphSource.DetectorROIColor = new SolidColorBrush(_slagSettings.DisplaySettings.DetectionColor);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.TapTemperature], new TimedDouble(_slagSettings.DetectionSettings.TapTemperatureInput, DateTime.Now, isValid: true, TagDataContext.TemperatureC));
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.TapNumber], _slagSettings.RecordingSettings.DefaultTapNumber);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.UserDataTag1], _slagSettings.UserDataTagSettings.UserDataTag1);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.UserDataTag2], _slagSettings.UserDataTagSettings.UserDataTag2);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.UserDataTag3], _slagSettings.UserDataTagSettings.UserDataTag3);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.UserDataTag4], _slagSettings.UserDataTagSettings.UserDataTag4);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.UserDataTag5], _slagSettings.UserDataTagSettings.UserDataTag5);
        _slagDetectionPlaybackProcessor.SetDetectionSettings(_slagSettings);
        UpdateSlagSettingsFile();
    }

    /// <summary>
    /// Creates a 200 × 100 rectangle at (100, 100) as the SDS detector region, but only when the
    /// graph has none yet, and adds it to RoiConfiguration rather than to the graph directly.
    /// </summary>
    private void AddDefaultDetectorRoi()
    {
        if (base.RoiGraphSource != null && base.RoiGraphSource.GetSDSRoiNode() == null)
        {
            RegionOfInterest regionOfInterest = new RegionOfInterest(Guid.NewGuid().ToString(), base.RoiGraphSource.NextRoiNumber, base.DeviceName, RoiType.Rectangle);
            // DisplayName and MetaData.RoiName both become "SDS" followed by the region's existing
            // display name.
            regionOfInterest.DisplayName = (regionOfInterest.MetaData.RoiName = "SDS" + regionOfInterest.DisplayName);
            regionOfInterest.Position = new Point(100.0, 100.0);
            regionOfInterest.Width = 200.0;
            regionOfInterest.Height = 100.0;
            regionOfInterest.RotationAngle = 0.0;
            regionOfInterest.RoiApplicationType = RoiApplicationType.SDS;
            base.RoiConfiguration.AddRoi(regionOfInterest);
        }
    }

    /// <summary>
    /// Writes slag and steel isotherm colors either into the file's palette metadata or into the
    /// display palette. Isotherm 1 spans the slag range; isotherm 2 runs from steel range start up
    /// to slag range start, so with steel start 1400 and slag start 1500 it covers 1400 to 1500.
    /// </summary>
    private void UpdatePaletteSettings(bool loadFilePaletteSettings)
    {
        if (loadFilePaletteSettings)
        {
            _rfReader.MetaData.PaletteSettings.SelectedPalette = 0;
            _rfReader.MetaData.PaletteSettings.IsothermColor1.IsEnabled = true;
            _rfReader.MetaData.PaletteSettings.IsothermColor2.IsEnabled = true;
            _rfReader.MetaData.PaletteSettings.IsothermColor1.Color = _slagSettings.DisplaySettings.SlagColor;
            _rfReader.MetaData.PaletteSettings.IsothermColor2.Color = _slagSettings.DisplaySettings.SteelColor;
            _rfReader.MetaData.PaletteSettings.IsothermColor1.Min = _slagSettings.DetectionSettings.ApparentSlagTempRangeStart;
            _rfReader.MetaData.PaletteSettings.IsothermColor1.Max = _slagSettings.DetectionSettings.ApparentSlagTempRangeEnd;
            _rfReader.MetaData.PaletteSettings.IsothermColor2.Min = _slagSettings.DetectionSettings.ApparentSteelTempRangeStart;
            _rfReader.MetaData.PaletteSettings.IsothermColor2.Max = _slagSettings.DetectionSettings.ApparentSlagTempRangeStart;
        }
        else
        {
            DisplaySettings.PaletteSettings.SelectedPalette = 0;
            DisplaySettings.PaletteSettings.IsothermColor1.IsEnabled = true;
            DisplaySettings.PaletteSettings.IsothermColor2.IsEnabled = true;
            DisplaySettings.PaletteSettings.IsothermColor1.Color = _slagSettings.DisplaySettings.SlagColor;
            DisplaySettings.PaletteSettings.IsothermColor2.Color = _slagSettings.DisplaySettings.SteelColor;
            DisplaySettings.PaletteSettings.IsothermColor1.Min = _slagSettings.DetectionSettings.ApparentSlagTempRangeStart;
            DisplaySettings.PaletteSettings.IsothermColor1.Max = _slagSettings.DetectionSettings.ApparentSlagTempRangeEnd;
            DisplaySettings.PaletteSettings.IsothermColor2.Min = _slagSettings.DetectionSettings.ApparentSteelTempRangeStart;
            DisplaySettings.PaletteSettings.IsothermColor2.Max = _slagSettings.DetectionSettings.ApparentSlagTempRangeStart;
            // Assigns the same instance back so the property setter runs again.
            DisplaySettings.PaletteSettings = DisplaySettings.PaletteSettings;
        }
    }

    /// <summary>
    /// Forwards play or pause only when replaying recorded results; in live mode nothing is raised.
    /// </summary>
    public override void PlayOrPause(bool IsPlaying)
    {
        if (DisplaySettings.PlaybackSettings.LoadSteelSlagResults)
        {
            this.PlayOrPauseChanged?.Invoke(obj: IsPlaying);
        }
    }

    /// <summary>
    /// Recorded results that are present and non-empty are either replayed from the byte stream or
    /// ignored in favor of pushing the live frame, depending on LoadSteelSlagResults. Files without
    /// metadata push live frames only past frame 0 and when replay is off. Metadata with no results
    /// does nothing.
    /// </summary>
    protected override void UpdateFrameValues(int currentFrameIndex)
    {
        base.UpdateFrameValues(currentFrameIndex);
        if (_slagMetaData != null && _slagMetaData.SlagResults != null && _slagMetaData.SlagResults.Length != 0)
        {
            if (DisplaySettings.PlaybackSettings.LoadSteelSlagResults)
            {
                // Loads the byte stream lazily if ProcessFrameValues has not done so.
                if (_sdsInformationForAllFrames == null || _sdsInformationForAllFrames.Length == 0)
                {
                    LoadSDSDisplayValues(_slagMetaData);
                }
                ReadFrameValuesFromStream(currentFrameIndex, isLoadPlayBack: false);
            }
            else
            {
                UpdateLiveFrameInProcessor();
            }
        }
        else if (_slagMetaData == null && !DisplaySettings.PlaybackSettings.LoadSteelSlagResults && CurrentFrameIndex > 0)
        {
            UpdateLiveFrameInProcessor();
        }
    }

    /// <summary>
    /// Raises play then pause, so listeners in replay mode see a pause after every frame jump.
    /// </summary>
    public override void CurrentFrameIndexChanged()
    {
        PlayOrPause(IsPlaying: true);
        PlayOrPause(IsPlaying: false);
    }

    private void UpdateLiveFrameInProcessor()
    {
        _slagDetectionPlaybackProcessor.PushFrame(_currentFrame);
    }

    /// <summary>
    /// Replaces the stream and settings from metadata, applies the isotherm colors, then reads
    /// frame 0 in load mode.
    /// </summary>
    private void LoadSDSDisplayValues(SlagMetaData slagMetaData)
    {
        _sdsInformationForAllFrames = slagMetaData.SlagResults;
        LoadDisplaySettings(slagMetaData);
        ApplyDisplaySettings();
        if (_sdsInformationForAllFrames != null)
        {
            ReadFrameValuesFromStream(0, isLoadPlayBack: true);
        }
    }

    /// <summary>
    /// Reads the block at StreamDataBlockSize × currentFrameIndex into _slagResults and the
    /// recorded detection area; frame 4 reads from 4 × StreamDataBlockSize. Only the first SDS
    /// shape is moved, and tags are republished even when no SDS shape exists.
    /// </summary>
    private void ReadFrameValuesFromStream(int currentFrameIndex, bool isLoadPlayBack)
    {
        SlagStreamReadHelper.Read(offset: SlagStreamReadHelper.StreamDataBlockSize * currentFrameIndex, sdsInformation: _sdsInformationForAllFrames, slagResults: _slagResults, detectionAreaX: out var readPositionX, detectionAreaY: out var readPositionY, detectionAreaWidth: out var readDetectionRegion, isLoad: isLoadPlayBack);
        Point readROIPosition = new Point
        {
            X = readPositionX,
            Y = readPositionY
        };
        int readROIWidth = readDetectionRegion;
        RegionOfInterestShape regionOfInterestShape = base.RoiGraphSource.InternalItems.Where((RegionOfInterestShape item) => item.RoiApplicationType == RoiApplicationType.SDS).FirstOrDefault();
        if (regionOfInterestShape != null)
        {
            regionOfInterestShape.Width = readROIWidth;
            regionOfInterestShape.Position = readROIPosition;
            _slagResults.DetectionRegion = regionOfInterestShape.RegionOfInterest;
        }
        UpdateTags();
    }

    /// <summary>
    /// Publishes the current results to the tags, attaches the current frame and its LUT
    /// temperature correction, then pushes the results into the processor.
    /// </summary>
    private void UpdateTags()
    {
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.SlagPercentage], _slagResults.SlagPercentage);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.SteelPercentage], _slagResults.SteelPercentage);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.TotalSlagPercentage], _slagResults.TotalSlagPercentage);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.TotalSteelPercentage], _slagResults.TotalSteelPercentage);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.AlarmStatus], _slagResults.AlarmStatus);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.WarningStatus], _slagResults.WarningStatus);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.IsTapInProgress], _slagResults.IsTapInProgress);
        _tagCreator.UpdateTag(_slagDetectionTagIds[SlagDetectionTagId.TapRunTime], _slagResults.TapRunTime);
        _slagResults.DetectionFrame = _currentFrame;
        if (_slagResults.TemperatureCorrection != _currentFrame.MetaData.FrameLUT.Correction)
        {
            _slagResults.TemperatureCorrection = _currentFrame.MetaData.FrameLUT.Correction;
        }
        _slagDetectionPlaybackProcessor.PushResults(_slagResults);
    }

    private void LoadDisplaySettings(SlagMetaData slagMetaData)
    {
        _slagSettings = slagMetaData.SlagSettings;
    }

    private void ApplyDisplaySettings()
    {
        // Steel goes to isotherm color 2 and slag to isotherm color 3, and the image palette is
        // rebuilt afterwards.
        PaletteControlVM.PaletteSettings.IsothermColor2 = new IsothermColorSettings(_slagSettings.DisplaySettings.UseSteelColor, _slagSettings.DisplaySettings.SteelColor, _slagSettings.DetectionSettings.ApparentSteelTempRangeStart, _slagSettings.DetectionSettings.ApparentSlagTempRangeStart);
        PaletteControlVM.PaletteSettings.IsothermColor3 = new IsothermColorSettings(_slagSettings.DisplaySettings.UseSlagColor, _slagSettings.DisplaySettings.SlagColor, _slagSettings.DetectionSettings.ApparentSlagTempRangeStart, _slagSettings.DetectionSettings.ApparentSlagTempRangeEnd);
        PaletteControlVM.UpdateImagePalette();
    }

    /// <summary>
    /// Applies the file's isotherm colors, then edits the settings stored in application settings.
    /// Only a true dialog result hands the edited settings to the processor and saves them. Any
    /// exception is logged as fatal and shown in an exception window.
    /// </summary>
    private void ShowEditSlagSettings()
    {
        try
        {
            if (_slagMetaData != null)
            {
                LoadDisplaySettings(_slagMetaData);
            }
            ApplyDisplaySettings();
            _isPlaybackSlagSettingsOpenedPreviously = true;
            _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(SlagSettings.PlaybackSettingsName).Value);
            SlagSettingsWindowViewModel slagSettingsWindowViewModel = new SlagSettingsWindowViewModel(_slagSettings, isLiveMode: false, DisplaySettings.PlaybackSettings.LoadSteelSlagResults, GetTemperatureCorrection());
            if (_slagSettingsDialog.ShowNewDialog(slagSettingsWindowViewModel) == true)
            {
                _slagSettings = slagSettingsWindowViewModel.AsSettings();
                _slagDetectionPlaybackProcessor.SetDetectionSettings(_slagSettings);
                slagSettingsWindowViewModel.Dispose();
                UpdateSlagSettingsFile();
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Fatal(GetType(), "Unable to open the window", ex, "ShowEditSlagSettings");
            ExceptionWindowViewModel viewModel = new ExceptionWindowViewModel(ex);
            base.ExceptionWindowDialog.ShowDialog(viewModel);
        }
    }

    /// <summary>
    /// Serializes the current settings under the playback settings name, then reassigns
    /// ApplicationSettings to itself so its setter runs.
    /// </summary>
    private void UpdateSlagSettingsFile()
    {
        ru.ApplicationSettings.UpdateSetting(new SimpleConfiguration(SlagSettings.PlaybackSettingsName, _slagSettings.AsString()));
        ru.ApplicationSettings = ru.ApplicationSettings;
    }

    /// <summary>
    /// Saves settings if any were loaded, ends the tag subscription, clears event handlers and
    /// detaches from the processor and application settings before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        if (_slagSettings != null)
        {
            UpdateSlagSettingsFile();
        }
        if (_subscriber != null)
        {
            _subscriber.Dispose();
            _subscriber = null;
        }
        PlayOrPauseChanged = null;
        _slagDetectionPlaybackProcessor.NewResultsAvailable -= _newProcessor_NewResultsAvailable;
        ru.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;
        base.Dispose();
    }

    /// <summary>
    /// Completion and errors from the tag store are ignored.
    /// </summary>
    public void OnCompleted()
    {
    }

    public void OnError(Exception error)
    {
    }

    /// <summary>
    /// Only the IsTapInProgress tag matters; true is raised only when a tap is in progress and
    /// playback is running, otherwise false.
    /// </summary>
    public void OnNext(Tag tag)
    {
        if (tag.Id == _slagTags[SlagDetectionTagId.IsTapInProgress])
        {
            bool isTapInProgress = tag.GetValue<bool>();
            this.PlayOrPauseChanged?.Invoke((isTapInProgress && IsPlaying) ? true : false);
        }
    }
}
