/*
 * Lets a user draw, select, delete, import, export and configure regions of interest over a video
 * display, and keeps a drawable edit layer in step with a RoiConfiguration model. When the host is
 * assigned, the plugin inserts an edit layer, a min/max marker layer and a profile marker layer
 * above the thermal image layer and wires the edit layer's events. Shapes the user draws come back
 * through NewRegionCreated and become RegionOfInterest objects added to the configuration. The
 * configuration's change event then adds, updates or removes the matching renderables. Each
 * incoming frame refills the marker layers from that frame's ROI metadata, while the settings
 * dialog and user-defined configuration files feed the same configuration through import and
 * removal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.UI.Wpf.D2D;
using DalneTec.UI.Wpf.D2D.Roi;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.VideoDisplay.Events;
using DalneTec.UI.Wpf.Views;

using Prism.Commands;
using Prism.Events;

using CommonServiceLocator;

namespace DalneTec.UI.Wpf.VideoDisplay;

/// <summary>
/// Plugin implementing the ROI panel controls in VideoDisplayControl
/// </summary>
internal sealed class RoiControlPlugin : VideoDisplayPluginWithContent
{
    #region Fields
    /// <summary>
    /// Carries play/pause notifications from the analysis control plugin; subscribed in the
    /// constructor and unsubscribed in Dispose.
    /// </summary>
    private readonly IEventAggregator _eventAggregator;

    /// <summary>
    /// The hosting instance of the actual VideoDisplayControl
    /// </summary>
    private IVideoDisplayPluginHost _pluginHost;

    /// <summary>
    /// The ROI editor layer that will be added to the hosting VideoDisplayControl when needed.
    /// </summary>
    private readonly RoiViewEditLayer _roiViewEditLayer;
    #region is used for Roi Min/Max display state
    /// <summary>
    /// Assigned only through the RoiConfiguration property, which moves the change-event
    /// subscription to the new instance and rebuilds the edit layer's renderables from it.
    /// </summary>
    private RoiConfiguration _roiConfiguration;
    /// <summary>
    /// Only stored and returned by the RoiSettings property; nothing else in this class reads it.
    /// </summary>
    private RoiSettings _roiSettings;
    /// <summary>
    /// Supplies the temperature units shown by the edit layer; its SettingChanged handler is
    /// attached when the host is set.
    /// </summary>
    private readonly SettingsBase _settingsBase;
    /// <summary>
    /// Its MinMaxPoints are cleared and refilled from ROI metadata on every frame in OnNewFrame.
    /// </summary>
    private readonly RoiMinMaxMarkerLayer _roiMinMaxMarkerLayer;
    /// <summary>
    /// Its ProfilePoints are rebuilt per frame, and are also cleared when a line or polyline ROI is
    /// removed while the video is paused.
    /// </summary>
    private readonly ProfilelineMarkerLayer _profilelineMarkerLayer;
    #endregion is used for Roi Min/Max display state
    /// <summary>
    /// ShowRoiPanel is switched on and off as the content is activated and deactivated; the
    /// user-defined configuration list is also read from it.
    /// </summary>
    private readonly VideoDisplayControlSettingsBase _displaySettings;
    /// <summary>
    /// Passed to each RoiSettingVM and has its inner list replaced by SetSettings after the
    /// settings dialog is accepted.
    /// </summary>
    private readonly UserDefinedConfigurationList _userDefinedConfigurationList;
    /// <summary>
    /// The displayable UserControl of this plugin
    /// </summary>
    private readonly RoiControlPluginContent _roiControlUI;

    /// <summary>
    /// Created on demand by import and export, replaced by a fresh instance on each ShowSettings
    /// call, and disposed in Dispose.
    /// </summary>
    private RoiSettingVM _roiSettingsVM;

    private bool _disposed;
    private bool _hasSelection;

    #endregion Fields
    #region Events

    /// <summary>
    /// Raised after an accepted settings dialog has been applied to the configuration.
    /// </summary>
    public event Action RoiSettingsChanged;
    public event EventHandler<RenderableRoi> RoiLabelSelectionChanged;
    public event EventHandler<RenderableRoi> SingleRoiSelected;

    /// <summary>
    /// Raised after a manipulated renderable's geometry has been written back into its linked
    /// region.
    /// </summary>
    public event EventHandler<RenderableRoi> SelectedRoiManipulated;
    #endregion  Events
    #region Properties

    public override bool IsIconVisible { get; set; } = true;
    public override bool IsIconEnabled { get; set; } = true;

    /// <summary>
    /// Updated only from play/pause events for this host's device; while false, change events for
    /// dynamic ROIs are ignored and removing a line or polyline clears profile points directly.
    /// </summary>
    public bool IsVideoPlaying { get; set; } = true;

    /// <summary>
    /// Starts true because the select tool is the default mode.
    /// </summary>
    private bool _selectChecked = true;
    #endregion //Properties

    #region Construction and Initialization

    /// <summary>
    /// Plugin type constructor
    /// </summary>
    public RoiControlPlugin(VideoDisplayControlSettingsBase DisplaySettings, IEventAggregator eventAggregator, SettingsBase settingsBase)
    {
        _displaySettings = DisplaySettings;
        _roiControlUI = new RoiControlPluginContent();

        // Setting DataContext to the plugin lets the content bind to the commands and to
        // IsSelectChecked and HasSelection.
        PluginContent = _roiControlUI;
        _roiControlUI.DataContext = this;

        _settingsBase = settingsBase;

        // toolbar icon from external Path
        var ploy = Geometry.Parse(
            "F1M13,9.5C13,10.881 11.881,12 10.5,12 9.119,12 8,10.881 8,9.5 8,8.119 9.119,7 10.5,7 11.881,7 13,8.119 13,9.5 M13,4C13,4.553 12.552,5 12,5 11.447,5 11,4.553 11,4 11,3.448 11.447,3 12,3 12.552,3 13,3.448 13,4 M7,5.5C7,6.328 6.328,7 5.5,7 4.672,7 4,6.328 4,5.5 4,4.672 4.672,4 5.5,4 6.328,4 7,4.672 7,5.5 M6,11C6,11.552 5.552,12 5,12 4.448,12 4,11.552 4,11 4,10.447 4.448,10 5,10 5.552,10 6,10.447 6,11 M14,13L2,13 2,2 14,2z M14.997,1L1,1 1,14 15,14z"
        );
        // A frozen geometry is immutable, so WPF can skip change tracking and share it across
        // threads.
        ploy.Freeze();
        var polygon = new System.Windows.Shapes.Path { Data = ploy };

        // The brush comes from the content control's resources; the "as" cast yields null if the
        // resource is not a SolidColorBrush, leaving the path unpainted.
        polygon.Fill = _roiControlUI.FindResource("GrayClr") as SolidColorBrush;
        polygon.Stroke = _roiControlUI.FindResource("GrayClr") as SolidColorBrush;
        polygon.StrokeThickness = 0.01;
        polygon.Margin = new Thickness(1, 0.4, 1.9, 1);

        // The Viewbox scales the path to whatever space the toolbar gives the icon.
        ToolbarIcon = new Viewbox { Child = polygon };

        InitializeDelegateCommands();
        _userDefinedConfigurationList = _displaySettings.UserDefinedConfigurations;
        #region initialize editor layers
        // The readonly layer fields are still null at this point, so each check creates its layer;
        // readonly fields can only be assigned in the constructor.
        if (_roiViewEditLayer == null)
            _roiViewEditLayer = new RoiViewEditLayer();
        if (_roiMinMaxMarkerLayer == null)
            _roiMinMaxMarkerLayer = new RoiMinMaxMarkerLayer();
        if(_profilelineMarkerLayer == null)
            _profilelineMarkerLayer = new ProfilelineMarkerLayer();
        #endregion initialize editor layers
        
        _eventAggregator = eventAggregator;
        // The handler compares the event's device with the host's device name, so only events for
        // this display change IsVideoPlaying.
        _eventAggregator.GetEvent<AnalysisControlPluginIconClickEvent>().Subscribe(RecordingControlPlayingIcon_Click);
    }

    void RecordingControlPlayingIcon_Click(AnalysisControlPluginIconClickEventArgs args)
    {
        if (_pluginHost.DeviceName == args.Device)
        {
            IsVideoPlaying = args.IsPlaying;
        }
    }


    /// <summary>
    /// Remaining initialization of delegate commands EXCLUDING those symply proxying commands from the underlying ViewManipulationLayer
    /// </summary>
    private void InitializeDelegateCommands()
    {
        // Each command bound by the panel maps to exactly one handler in this class.
        RectangleCommand = new DelegateCommand(AddRectangleRoi);
        LineCommand = new DelegateCommand(AddLineRoi);
        SelectCommand = new DelegateCommand(ActivateSelectTool);
        DeleteCommand = new DelegateCommand(DeletePressed);
        PolyLineCommand = new DelegateCommand(AddPolyLine);
        CustomShapeCommand = new DelegateCommand(AddPolygonRoi);
        EllipseCommand = new DelegateCommand(AddEllipseRoi);
        PointCommand = new DelegateCommand(AddPointRoi);
        SettingsCommand = new DelegateCommand(ShowSettings);
    }
    #endregion Construction and Initialization


    /// <summary>
    /// Subscribe and Unsubscribe attach and detach the same six handlers, so the host setter can
    /// detach first and never leave duplicates on reassignment.
    /// </summary>
    private void SubscribeToRoiEditLayerEvents()
    {
        _roiViewEditLayer.EditModeChanged += RoiViewEditLayer_EditModeChanged;
        _roiViewEditLayer.NewRegionCreated += RoiViewEditLayer_NewRegionCreated;
        _roiViewEditLayer.SelectedRegionChanged += RoiViewEditLayer_SelectedRegionChanged;
        _roiViewEditLayer.RoiLabelSelected += RoiViewEditLayer_RoiLabelSelected;
        _roiViewEditLayer.RoiSelected += RoiViewEditLayer_RoiSelected;
        _roiViewEditLayer.RoiLimitCountExceeded += RoiViewEditLayer_RoiLimitCountExceeded;
    }

    private void UnsubscribeFromRoiEditLayerEvents()
    {
        _roiViewEditLayer.EditModeChanged -= RoiViewEditLayer_EditModeChanged;
        _roiViewEditLayer.NewRegionCreated -= RoiViewEditLayer_NewRegionCreated;
        _roiViewEditLayer.SelectedRegionChanged -= RoiViewEditLayer_SelectedRegionChanged;
        _roiViewEditLayer.RoiLabelSelected -= RoiViewEditLayer_RoiLabelSelected;
        _roiViewEditLayer.RoiSelected -= RoiViewEditLayer_RoiSelected;
        _roiViewEditLayer.RoiLimitCountExceeded -= RoiViewEditLayer_RoiLimitCountExceeded;
    }

    #region Icon, Content, and Perspective
    /// <inherit/>
    public override string IconToolTip => StringResources.VideoControl_ROIButtonTooltip;
    #endregion Icon, Content, and Perspective

    #region IDisposable pattern
    /// <inherit/>
    public override void Dispose()
    {
        // The flag makes a second Dispose call return at once.
        if (_disposed) return;
        _disposed = true;
        if (_roiConfiguration != null)
            _roiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;

        if (_roiViewEditLayer != null)
        {
            UnsubscribeFromRoiEditLayerEvents();
        }

        if (_settingsBase != null)
        {
            // Removing a handler that was never added is a no-op for C# events, so this is fine
            // even if no host was ever set.
            _settingsBase.SettingChanged -= Settings_SettingChanged;
        }

        _roiSettingsVM?.Dispose();
        _roiSettingsVM = null;
        _eventAggregator?.GetEvent<AnalysisControlPluginIconClickEvent>().Unsubscribe(RecordingControlPlayingIcon_Click);
    }
    #endregion IDisposable pattern


    /// <summary>
    /// Gets custom plugin content location within the entire VideoDisplayControl UI
    /// </summary>
    public override PluginContentLocation ContentLocation => PluginContentLocation.RightFloating;

    /// <summary>
    /// Gets or sets the hosting VideoDisplayControl and adds the ROI layers to its display layers
    /// </summary>
    public override IVideoDisplayPluginHost PluginHost
    {
        get => _pluginHost;
        set
        {
            _pluginHost = value;
            // Inserting above ThermalImageLayer draws ROI outlines over the image.
            _pluginHost.DisplayLayers.InsertAbove(_roiViewEditLayer, typeof(ThermalImageLayer));
            if (_roiViewEditLayer != null)
            {
                // Detaching before attaching keeps one handler per event when PluginHost is
                // assigned more than once.
                UnsubscribeFromRoiEditLayerEvents();
            }
            // The edit layer renders labels with the same font family as the panel content.
            _roiViewEditLayer.FontFamilyName = _roiControlUI.FontFamily.ToString();
            _roiViewEditLayer.Visible = true;
            SubscribeToRoiEditLayerEvents();

            _pluginHost.DisplayLayers.InsertAbove(_roiMinMaxMarkerLayer, typeof(ThermalImageLayer));
            _roiMinMaxMarkerLayer.Visible = true;
            _pluginHost.DisplayLayers.InsertAbove(_profilelineMarkerLayer, typeof(ThermalImageLayer));
            _profilelineMarkerLayer.Visible = true;

            if (_settingsBase != null)
            {
                // Same detach-then-attach pattern as for the edit layer, so repeated host
                // assignment leaves one SettingChanged handler.
                _settingsBase.SettingChanged -= Settings_SettingChanged;
            }
            _settingsBase.SettingChanged += Settings_SettingChanged;
            if (_settingsBase != null)
            {
                // Copies the current units once so labels match before any setting changes.
                _roiViewEditLayer.DisplayUnits = _settingsBase.DisplaySettings.TemperatureUnits;
            }
        }
    }

    /// <summary>
    /// Called around when new frame arrives
    /// Attention! Called on non-UI thread
    /// </summary>
    /// <param name="frame">New video frame</param>
    public override void OnNewFrame(ImageFrame frame)
    {
        // clear Roi min/max points
        if(_roiMinMaxMarkerLayer.MinMaxPoints.Count > 0)
            _roiMinMaxMarkerLayer.MinMaxPoints.Clear();
        // Marker points are rebuilt from scratch for every frame, so clearing first drops points
        // left from the previous frame.
        if (_profilelineMarkerLayer.ProfilePoints.Count > 0)
            _profilelineMarkerLayer.ProfilePoints.Clear();

        // Only regions with ShowRoi set contribute markers; profile markers and min/max points are
        // gathered independently per region.
        foreach (var metaData in frame.RoiMetaData)
        {
            var region = metaData.Roi;
            if (region.ShowRoi && region.ProfileMarkers != null)
            {
                foreach (var markerVal in region.ProfileMarkers)
                {
                    // Each profile marker value is passed together with the frame width.
                    _profilelineMarkerLayer.UpdateProfileMarkers(markerVal.Value, frame.MetaData.FrameWidth);
                }
            }
            if (region.ShowRoi && region.ShowRoiMinMax)
                _roiMinMaxMarkerLayer.GetRoiMinAndMaxPoint(metaData.MinIndex, metaData.MaxIndex, frame.MetaData.FrameWidth);
        }
        // The edit layer is notified only after both marker layers have been refilled for this
        // frame.
        _roiViewEditLayer.NotifyFrameChanged();
    }

    protected override void ContentActivated()
    {
        // Activation returns the layer to the select tool and shows the ROI panel; deactivation
        // hides it and puts the layer into view-only mode.
        ActivateSelectTool();
        _displaySettings.ShowRoiPanel = true;
    }

    protected override void ContentDeactivated()
    {
        _displaySettings.ShowRoiPanel = false;
        _roiViewEditLayer.SetViewOnly();
    }

    /// <summary>
    /// Gets or sets the RoiConfiguration instance of this plugin
    /// </summary>
    public RoiConfiguration RoiConfiguration
    {
        get => _roiConfiguration;
        set
        {
            // Detaching from the old configuration keeps it from driving this layer after it is
            // replaced.
            if (_roiConfiguration != null)
                _roiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;

            _roiConfiguration = value;

            if (_roiConfiguration != null)
                _roiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
            // Runs even when value is null; the reload then only clears the layer's list.
            LoadRoisFromDisplaysettings();
        }
    }
    public RoiSettings RoiSettings
    {
        get => _roiSettings;
        set => _roiSettings = value;
    }

    #region Bindable properties

    public bool IsSelectChecked
    {
        get => _selectChecked;
        private set
        {
            _selectChecked = value;
            // Raising PropertyChanged updates the select icon bound to this property.
            RaisePropertyChanged(nameof(IsSelectChecked));
        }
    }

    public bool HasSelection
    {
        get => _hasSelection;
        private set
        {
            _hasSelection = value;
            RaisePropertyChanged(nameof(HasSelection));
        }
    }

    public ICommand RectangleCommand { get; private set; }

    public ICommand SelectCommand { get; private set; }

    public ICommand DeleteCommand { get; private set; }

    public ICommand LineCommand { get; private set; }
    public ICommand PolyLineCommand { get; private set; }
    public ICommand CustomShapeCommand { get; private set; }
    public ICommand EllipseCommand { get; private set; }
    public ICommand PointCommand { get; private set; }

    public ICommand SettingsCommand { get; private set; }

    #endregion Bindable properties

    #region RoiViewEditLayer events
    /// <summary>
    /// Creates a RegionOfInterest for the newly drawn ROI and adds it to the RoiConfiguration.
    /// </summary>
    /// <param name="roi"></param>
    private void RoiViewEditLayer_NewRegionCreated(RenderableRoi roi)
    {
        // The region gets a fresh GUID as its id, the next free number from the configuration, and
        // this host's device name.
        var newRoi = new RegionOfInterest(
            Guid.NewGuid().ToString(),
            _roiConfiguration.GetNextFreeRoiNumberFromConfig(),
            _pluginHost.DeviceName,
            roi.CompatibleRoiType,
            null);

        // Linking first lets ToRoi copy the drawn geometry into the new region.
        roi.LinkedRoi = newRoi;

        roi.ToRoi(newRoi);

        // The label starts at the region's own position.
        newRoi.RoiLabel.Position = roi.LinkedRoi.Position;

        // The drawn renderable is removed before AddRoi; the configuration's Add change is handled
        // by creating a renderable from the region, which supplies the one that stays displayed.
        _roiViewEditLayer.DeleteRoi(roi);
        
        _roiConfiguration.AddRoi(newRoi);
    }



    private void RoiViewEditLayer_SelectedRegionChanged(RenderableRoi roi)
    {
        // Unlinked renderables are ignored; linked ones have their current geometry written back
        // into the region on each change.
        if (roi.LinkedRoi != null)
        {
            roi.ToRoi(roi.LinkedRoi);
            SelectedRoiManipulated?.Invoke(this,roi );
        }
    }

    private void RoiViewEditLayer_RoiLabelSelected(object sender, RenderableRoi roiLabelSelected)
    {
        RoiLabelSelectionChanged?.Invoke(this, roiLabelSelected);
    }

    private void RoiViewEditLayer_RoiSelected(object sender, RenderableRoi roiSelected)
    {
        SingleRoiSelected?.Invoke(this,roiSelected);
    }

    private void RoiViewEditLayer_RoiLimitCountExceeded(object sender, EventArgs e)
    {
        // Queues the limit dialog on the application dispatcher without waiting for it; the
        // message is formatted with InterfaceConstants.MaxRoiPerDevice.
        _ = Application.Current.Dispatcher.BeginInvoke(
            new Action(
                () =>
                    CreateRadMessageBox().DisplayDialog(
                        string.Format(
                            StringResources.RoiGraphSource_RoiLimit,
                                // Max allowed roi for graph feature
                                InterfaceConstants.MaxRoiPerDevice)
                        )
            )
        );
    }
    
    /// <summary>
    /// Keeps the renderable ROIs of the edit layer in line with changes of the RoiConfiguration.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RoiConfiguration_RoiConfigurationChanged(
        object sender,
        RoiConfigurationChangedEventArgs e)
    {
        switch (e.RoiChangeType)
        {
            case RoiChangeType.Change:
                var renderable = GetRenderableRoiForRegion(e.Roi);
                // While the user is manipulating this same selected renderable, model updates are
                // skipped so they do not overwrite the shape being dragged.
                if (_roiViewEditLayer.GetSelectedRois().Contains(renderable)
                    && _roiViewEditLayer.ManipulationActive)
                {
                    return;
                }
                // MAIN-13579 if dynamic ROI, ignore change events when not playing.
                if (e.Roi.IsDynamicRoi && !IsVideoPlaying)
                {
                    return;
                }
                if (renderable != null)
                {
                    // The renderable is refreshed from the region and redrawn at once instead of
                    // waiting for the next frame.
                    renderable.UpdateFromRoi(e.Roi);
                    _roiViewEditLayer.RedrawNow();
                }
                break;
            case RoiChangeType.Add:
                // GetRenderableFromRoi links the renderable to its region.
                var  newRenderableRoi = RenderableRoi.GetRenderableFromRoi(e.Roi);
                _roiViewEditLayer.AddRoi(newRenderableRoi);
                break;
            case RoiChangeType.Remove:
                var removedRoi = GetRenderableRoiForRegion(e.Roi);
                if (removedRoi != null)
                {
                    _roiViewEditLayer.DeleteRoi(removedRoi);
                }

                // While paused, no frame arrives to rebuild profile points in OnNewFrame, so
                // removing a line or polyline clears them here and redraws; while playing, the
                // next frame rebuilds them.
                if (!IsVideoPlaying)
                {
                    if (e.Roi.RoiType == RoiType.Line || e.Roi.RoiType == RoiType.Polyline)
                    {
                        _profilelineMarkerLayer.ProfilePoints.Clear();
                        _profilelineMarkerLayer.RedrawNow();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Moves a region's label by a drag offset and stores the result; it returns without change
    /// when the region has no renderable or the renderable has no label.
    /// </summary>
    internal void OnNotifyRoiLabelPositionChanged(RegionOfInterest roi, Vector offset, ThermalImageLayer thermalLayer)
    {
        var renderable = GetRenderableRoiForRegion(roi);
        if (renderable?.RoiRenderableLabel == null)
            return;
        // The WPF vector is converted to a SharpDX float vector because the label moves in the
        // Direct2D layer's terms.
        var offsetVector = new SharpDX.Vector2((float)offset.X,(float)offset.Y);
        renderable.RoiRenderableLabel.MoveLabelBy(offsetVector, thermalLayer);
        // Writing the new label location back to the region keeps the model in step with what is
        // drawn.
        renderable.LinkedRoi.RoiLabel.Position = renderable.RoiRenderableLabel.LabelLocation.ToWPFPoint();
    }
    #endregion

    /// <summary>
    /// To update the select Icon state
    /// </summary>
    /// <param name="newMode"></param>
    private void RoiViewEditLayer_EditModeChanged(RoiViewEditLayer.RoiEditModes newMode)
    {
        // Select, Selected and MultiSelected check the select icon; other modes leave
        // IsSelectChecked unchanged.
        if (newMode == RoiViewEditLayer.RoiEditModes.Select || newMode == RoiViewEditLayer.RoiEditModes.Selected || newMode == RoiViewEditLayer.RoiEditModes.MultiSelected)
        {
            IsSelectChecked = true;
        }

        // Only Selected and MultiSelected count as a selection; for example Select checks the icon
        // but sets HasSelection to false.
        if (newMode == RoiViewEditLayer.RoiEditModes.Selected || newMode == RoiViewEditLayer.RoiEditModes.MultiSelected)
        {
            HasSelection = true;
            return;
        }
        HasSelection = false;
    }


    /// <summary>
    /// Keyboard delete runs the same reference and target validations as the Delete command.
    /// </summary>
    internal void OnDeleteFromKeyBoard()
    {
        DeletePressed();
    }

    internal void OnSelectAllFromKeyBoard()
    {
        _roiViewEditLayer?.SelectAllRois();
    }

    internal void ImportROIsCommand(string filePath)
    { 
        // The view model is created only if none exists yet and reused otherwise.
        if (_roiSettingsVM == null)
        {
            _roiSettingsVM = new RoiSettingVM(_roiConfiguration, _pluginHost.DeviceName, _userDefinedConfigurationList.UserDefinedConfigurations);
        }

        // validate and import ROI configuration from the specifiedpath
        _roiSettingsVM.ImportROIConfiguration(filePath);

        // if it is a valid ROI configuartion xml file,  apply it.
        if (_roiSettingsVM.ImportedRois != null)
        {
            // A null ImportedRois means the file was not accepted, and nothing is applied.
            _roiConfiguration.ImportRois(_roiSettingsVM.ImportedRois, null);
        }
    }
    internal void ExportROIsCommand(string filePath)
    {
        if (_roiSettingsVM == null)
        {
            _roiSettingsVM = new RoiSettingVM(_roiConfiguration, _pluginHost.DeviceName, _userDefinedConfigurationList.UserDefinedConfigurations);
        }

        _roiSettingsVM.ExportROIConfiguration(filePath);
    }

    internal void HandleUserDefinedConfigurations(int id, bool isApply)
    {
        // Looks up the configuration by ID; a null list or no match leaves everything unchanged.
        UserDefinedConfiguration selectedConfig = _userDefinedConfigurationList.UserDefinedConfigurations?.FirstOrDefault(item => item.ID == id );
        if (selectedConfig != null)
        {
            var filePath = selectedConfig.ROIConfigurationPath;
            // A missing file is ignored here rather than reported.
            if (File.Exists(filePath))
            {
                if (isApply)
                {
                    // isApply true imports the file's ROIs; false removes from the current
                    // configuration every ROI whose id appears in the file.
                    ImportROIsCommand(filePath);
                }
                else
                {
                    RemoveROIConfiguration(filePath);     
                }
            }
        }
    }

    #region Create new ROIs
    /// <summary>
    /// Activates select mode of RoiViewEditLayer
    /// </summary>
    private void ActivateSelectTool()
    {
        // Switches the layer to selection and checks the select icon directly.
        _roiViewEditLayer.EnableRoiSelection();
        IsSelectChecked = true;
    }

    private void AddRectangleRoi()
    {
        // Each Add method hands a new empty shape to the layer; the finished shape comes back
        // through NewRegionCreated.
        _roiViewEditLayer.CreateRoi(new RectangleRoi(), true);
    }

    private void AddEllipseRoi()
    {
        _roiViewEditLayer.CreateRoi(new EllipseRoi(), true);
    }

    private void AddPointRoi()
    {
        _roiViewEditLayer.CreateRoi(new PointRoi(), true);
    }

    private void AddLineRoi()
    {
        _roiViewEditLayer.CreateRoi(new LineRoi(), true);
    }

    private void AddPolyLine()
    {
        _roiViewEditLayer.CreateRoi(new MultiLineRoi(), true);
    }

    private void AddPolygonRoi()
    {
        _roiViewEditLayer.CreateRoi(new PolygonRoi(), true);
    }

    #endregion Create new ROIs

    private void LoadRoisFromDisplaysettings()
    {
        // Clearing before the null check means a null configuration leaves the layer empty.
        _roiViewEditLayer.ClearRoiList();

        if (_roiConfiguration == null)
            return;

        foreach (var roi in _roiConfiguration.Rois)
        {
            var newRoi = RenderableRoi.GetRenderableFromRoi(roi);
            // Regions with no renderable form are skipped.
            if (newRoi != null)
            {
                newRoi.LinkedRoi = roi;
                _roiViewEditLayer.AddRoi(newRoi);
            }
        }
    }

    /// <summary>
    /// Find the RenderableRoi instance in the _roiViewEditLayer matching the specified RegionOfInterest
    /// </summary>
    /// <param name="roi">The RegionOfInterest for which to locate the corresponding RenderableRoi</param>
    /// <returns>The corresponding RenderableRoi from the _roiViewEditLayer</returns>
    private RenderableRoi GetRenderableRoiForRegion(RegionOfInterest roi)
    {
        // Linear scan comparing LinkedRoi by reference; returns null when no renderable is linked
        // to the region.
        for (var index = 0; index < _roiViewEditLayer.RoiCount; index++)
        {
            var renderable = _roiViewEditLayer.GetRoi(index);
            if (renderable.LinkedRoi == roi)
            {
                return renderable;
            }
        }

        return null;
    }

    /// <summary>
    /// Bring up the settings dialog
    /// </summary>
    private void ShowSettings()
    {
        try
        {
            //End roi selection edit mode while opening dialog.
            _roiViewEditLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.Select, null);
            
            _roiSettingsVM = new RoiSettingVM(_roiConfiguration, _pluginHost.DeviceName, _userDefinedConfigurationList.UserDefinedConfigurations);
            // The device's temperature range is fetched through the service locator for the
            // current host device.
            var temperatureRange = ServiceLocator.Current.GetInstance<DeviceService>().GetDevice(_pluginHost.DeviceName).GetTemperatureRange();

            // Min and Max are taken because the two entries are not assumed to be ordered; for
            // example [500, -20] gives a range of -20 to 500.
            _roiSettingsVM.TemperatureRangeMin = Math.Min(temperatureRange[0], temperatureRange[1]);
            _roiSettingsVM.TemperatureRangeMax = Math.Max(temperatureRange[0], temperatureRange[1]);
            var roiDialogService = new DialogService<RoiSettingContent>();
            // ShowNewDialog returns a nullable bool; null is treated like cancel, so settings are
            // applied only on true.
            if (roiDialogService.ShowNewDialog(_roiSettingsVM) ?? false)
            {
                // apply imported roi configuration if any
                if (_roiSettingsVM.ImportedRois != null)
                {
                    // Imported ROIs are added before SetSettings so the settings update also
                    // covers them.
                    _roiConfiguration.ImportRois(_roiSettingsVM.ImportedRois, null);
                }
                // apply updated roi configuration.
                SetSettings(_roiSettingsVM);
                OnRoiSettingsChanged();
            }
            _roiSettingsVM.Dispose();

        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// Pushes the view model's ROI edits into the regions, then the rate-of-change period and
    /// parameter, then replaces the user-defined configuration list.
    /// </summary>
    private void SetSettings(RoiSettingVM settingsVm)
    {
        settingsVm.UpdateRois();
        _roiConfiguration.SetRocTimePeriod(settingsVm.RocTimePeriod, settingsVm.RocParameter);
        if (_userDefinedConfigurationList != null)
        {
            _userDefinedConfigurationList.UserDefinedConfigurations = settingsVm.UserDefinedConfigurations;
        }
    }

    /// <summary>
    /// Single or multiple ROI has been deleted
    /// </summary>
    private void DeletePressed()
    {
        // Nothing is deleted when the selection is empty.
        var selectedRois = _roiViewEditLayer.GetSelectedRois();
        if (selectedRois == null || !selectedRois.Any())
        {
            return;
        }

        var linkedRois = new List<RegionOfInterest>();
        // Every selected ROI is validated before anything is deleted, so a single referenced or
        // target ROI cancels the whole deletion after showing its message.
        foreach (var roi in selectedRois)
        {
            if(_roiViewEditLayer.IsReferencedRoiByID(roi.LinkedRoi.Id))
            {
                ShowMessage(roi.LinkedRoi.DisplayName, StringResources.Roi_Referenced_Validation);
                return;
            }
            if (roi.LinkedRoi is { IsTargetRoi: true })
            {
                ShowMessage(roi.LinkedRoi.DisplayName, StringResources.ROIFunction_Delete_TargetROI_Validation);
                return;
            }
            if (roi.LinkedRoi != null)
            {
                linkedRois.Add(roi.LinkedRoi);
            }
        }

        // The layer drops all selected renderables, but dynamic regions are not removed from the
        // configuration.
        _roiViewEditLayer.DeleteSelectedRois();
        foreach (RegionOfInterest roi in linkedRois)
        {
            if(!roi.IsDynamicRoi)
                _roiConfiguration.RemoveRoi(roi);
        }
    }

    private static void ShowMessage(string roiName, string message)
    {
        // The message is a format string whose first placeholder receives the ROI's display name.
        CreateRadMessageBox().DisplayDialog(string.Format(message, roiName));
    }

    private void Settings_SettingChanged(object sender, SettingChangedEventArgs e)
    {
        // Any setting change re-reads the temperature units, whichever setting changed.
        _roiViewEditLayer.DisplayUnits = _settingsBase.DisplaySettings.TemperatureUnits;
    }

    private void OnRoiSettingsChanged()
    {
        RoiSettingsChanged?.Invoke();
    }


    private static RadMessageBox CreateRadMessageBox()
    {
        // Each call creates a centred message box with its cancel button hidden.
        return new RadMessageBox { CancelButtonVisibility = Visibility.Collapsed, WindowStartupLocation = WindowStartupLocation.CenterScreen };
    }

    /// <summary>
    /// To unload and remove ROI config file set
    /// </summary>
    /// <param name="filePath"></param>
    private void RemoveROIConfiguration(string filePath)
    {
        // Unlike the caller's existence check, a missing file here throws FileNotFoundException
        // with the localized message.
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException(StringResources.Roi_UnloadROIFileException, filePath);
        }

        // The file is parsed as a configuration for this host's device only to obtain the ids to
        // remove.
        var newConfig = RoiConfiguration.FromXml(System.Xml.Linq.XDocument.Load(filePath).Root, _pluginHost.DeviceName);

        foreach (var roiConfig in newConfig.Rois)
        {
            // ROIs are matched by Id; ids in the file that are not in the current configuration
            // are skipped.
            RegionOfInterest matchedRoiConfig = _roiConfiguration.Rois.FirstOrDefault(item => item.Id == roiConfig.Id);
            if (matchedRoiConfig != null)
            {
                _roiConfiguration.RemoveRoi(matchedRoiConfig);
            }
        }
    }
}
