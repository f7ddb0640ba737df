/*
 * Draws region-of-interest outlines and labels over a thermal image layer and passes mouse input
 * to a behaviour object chosen by the current edit mode. The ROI list, its lock, the selection,
 * the edit mode and the per-render-target brushes and geometry all live in a shared RoiLayerState,
 * which the behaviours read and change. D2DRenderTargetChanged must run before drawing, because it
 * finds the thermal layer and creates the brushes that D2DDraw and GetLineColourBrush use.
 * ChangeEditMode is the full mode switch: it stores the mode, activates the matching behaviour,
 * raises EditModeChanged and requests a render. Callbacks passed into the layer state let
 * behaviours raise this layer's public events.
 */
using System.Diagnostics;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct2D1.Effects;
using SharpDX.DirectWrite;
using DalneTec.UI.Wpf.D2D.Roi;
using static Telerik.Windows.Controls.CollectionExtensions;

namespace DalneTec.UI.Wpf.D2D;

// Class to handle the creation, editing and display of ROI objects

internal sealed class RoiViewEditLayer : D2DLayer
{
    /// <summary>
    /// Only Select, Selected, Create, LabelSelected and MultiSelected have a behaviour in
    /// _behavioursMap, so View, Move and Resize get no mouse handling and no mode-specific drawing
    /// here.
    /// </summary>
    public enum RoiEditModes
    {
        View, // not edit - no response to mouse activities
        Create, // allow new ROIs to be created
        Select, // allow ROIs to be selected
        Selected, // ROI selected, allow resize / reposition etc
        LabelSelected, // Moving / aligning the label
        MultiSelected, // multiple ROIs selected, allow group move and resize
        Move,
        Resize,
    }

    /// <summary>
    /// Raised by ChangeEditMode after the new mode's behaviour has been activated.
    /// </summary>
    public delegate void EditModeChangedDelegate(RoiEditModes newMode);

    public delegate void NewRegionCreatedDelegate(RenderableRoi roi);
    public delegate void RegionChangedDelegate(RenderableRoi roi);

    /// <summary>
    /// Black as an RGB vector, later combined with _darkenAlpha to build the translucent colour
    /// that darkens the image.
    /// </summary>
    private readonly Vector3 BackgroundFadeColorVector = Color.Black.ToVector3();

    /// <summary>
    /// One behaviour instance per mode, created once and reused on every switch to that mode;
    /// lookups by mode use TryGetValue, so modes without an entry are skipped.
    /// </summary>
    private readonly Dictionary<RoiEditModes, IRoiBehaviour> _behavioursMap = new()
        {
            {RoiEditModes.Select,        new RoiBehaviourSelect()},
            {RoiEditModes.Selected,      new RoiBehaviourSelected()},
            {RoiEditModes.Create,        new RoiBehaviourCreate()},
            {RoiEditModes.LabelSelected, new RoiBehaviourLabelSelected()},
            {RoiEditModes.MultiSelected, new RoiBehaviourMultiSelected()},
        };

    /// <summary>
    /// Assigned in D2DRenderTargetChanged; D2DDraw uses it for clipping and darkening outside View
    /// mode, so a render target must have been set before such a draw.
    /// </summary>
    private ThermalImageLayer _thermalLayer;

    private SolidColorBrush _imageFadeBrush;
    /// <summary>
    /// Set by NotifyFrameChanged and cleared after each draw pass; while it is set,
    /// UpdateLabelFromRoi copies fresh temperatures into the labels, so readings change once per
    /// new frame rather than on every redraw.
    /// </summary>
    private bool _frameChanged;
    /// <summary>
    /// Current opacity of the darkening overlay, ramped by D2DDraw between 0 and 0.35.
    /// </summary>
    private float _darkenAlpha;
    /// <summary>
    /// Measures the time between drawn frames during a fade, so the fade speed follows real time
    /// rather than frame rate.
    /// </summary>
    private readonly Stopwatch _darkenFadeTime = new();
    private readonly RoiLayerState _layerState;
    private string _fontFamilyName = "Segoe UI";
    /// <summary>
    /// Shared by every label created in AddRoi and released in Dispose.
    /// </summary>
    private readonly SharpDX.DirectWrite.Factory _dwFactory = new();
    public event EditModeChangedDelegate EditModeChanged;

    public event NewRegionCreatedDelegate NewRegionCreated;

    // Note: Fired on ROI movement (AFTER move) / shape change
    public event RegionChangedDelegate SelectedRegionChanged;
    public event EventHandler<RenderableRoi>? RoiLabelSelected;

    /// <summary>
    /// Raised with null whenever the selection is cleared through SelectRoi or SetViewOnly.
    /// </summary>
    public event EventHandler<RenderableRoi>? RoiSelected;
    public event EventHandler? RoiLimitCountExceeded;


    public override bool Visible { get; set; }

    // Font to use for text rendering within the layer
    public string FontFamilyName
    {
        get => _fontFamilyName;
        set
        {
            _fontFamilyName = value;
            // Takes the same lock as D2DDraw, so labels are not changed while a draw pass walks
            // the list.
            lock (_layerState.RoiListLock)
            {
                foreach (RenderableRoi roi in _layerState.RoisList.Where(x => x.RoiRenderableLabel != null))
                {
                    roi.RoiRenderableLabel.FontFamilyName = FontFamilyName;
                }
            }
        }
    }

    private TemperatureUnits _displayUnits;
    private int _renderBoostCount;

    // Temperature display units
    public TemperatureUnits DisplayUnits
    {
        get => _displayUnits;
        set
        {
            _displayUnits = value;
            // Set through the type, so the unit applies to every RenderableRoiLabel, not only the
            // labels of this layer.
            RenderableRoiLabel.DisplayUnits = value;
        }
    }

    /// <summary>
    /// OnMouseEvent sets _renderBoostCount to 2 and each D2DDraw lowers it by one, so a handled
    /// mouse event forces two more draws even when the layer state asks for none.
    /// </summary>
    public override bool RequiresRender => _layerState.RenderRequired || _renderBoostCount > 0;
    public int RoiCount => _layerState.RoisList.Count;

    // Returns the ROI edit mode
    public RoiEditModes EditMode => _layerState.EditMode;

    /// <summary>
    /// False in any mode that has no behaviour, such as View.
    /// </summary>
    public bool ManipulationActive => _behavioursMap.TryGetValue(_layerState.EditMode, out var roiEditBehaviourBase)
                                      && roiEditBehaviourBase.IsManipulationActive;

    // Change to View-only mode and remove any existing ROI selection
    public void SetViewOnly()
    {
        // Sets the mode directly instead of calling ChangeEditMode, so no behaviour is activated
        // and EditModeChanged is not raised.
        _layerState.EditMode = RoiEditModes.View;
        _layerState.SelectedRoi = null;
        _layerState.SelectedRois.Clear();
        _layerState.HighlightedRoi = null;
        RoiSelected?.Invoke(this, null);
    }

    // Change to Selection mode and remove any existing ROI selection
    public void EnableRoiSelection()
    {
        // Like SetViewOnly, this skips ChangeEditMode: the Select behaviour's Activate is not
        // called, and neither EditModeChanged nor RoiSelected is raised.
        _layerState.EditMode = RoiEditModes.Select;
        _layerState.SelectedRoi = null;
        _layerState.SelectedRois.Clear();
        _layerState.HighlightedRoi = null;
    }

    /// <summary>
    /// Does nothing unless there is a primary SelectedRoi. ROIs with no linked model, and dynamic
    /// or target ROIs, stay in the list, but the whole selection is still cleared and
    /// SelectRoi(null) returns the layer to Select mode.
    /// </summary>
    public void DeleteSelectedRois()
    {
        lock (_layerState.RoiListLock)
        {
            if (_layerState.SelectedRoi == null)
            {
                return;
            }

            foreach (RenderableRoi roi in _layerState.SelectedRois)
            {
                if (roi.LinkedRoi != null && !roi.LinkedRoi.IsDynamicRoi && !roi.LinkedRoi.IsTargetRoi)
                {
                    DeleteRoiByReference(roi);
                }
            }

            _layerState.SelectedRois.Clear();
            SelectRoi(null);
        }
    }

    /// <summary>
    /// Disposes the label before the ROI leaves the list. Callers that already hold the lock can
    /// call this because C# lock is re-entrant on the same thread.
    /// </summary>
    private void DeleteRoiByReference(RenderableRoi roi)
    {
        lock (_layerState.RoiListLock)
        {
            roi.RoiRenderableLabel?.Dispose();
            _layerState.RoisList.Remove(roi);
        }
    }

    public bool IsReferencedRoiByIndex(int roiIndex)
    {
        // Finds the ROI model with this index and then checks whether any other ROI uses its Id as
        // a reference.
        string id = _layerState.RoisList.FirstOrDefault(roi => roi.LinkedRoi.Index == roiIndex)?.LinkedRoi.Id;
        return IsReferencedRoiByID(id ?? string.Empty);
    }

    public string GetReferencedRoiNameByIndex(int roiIndex)
    {
        // Null when no ROI carries that index.
        return _layerState.RoisList.FirstOrDefault(roi => roi.LinkedRoi.Index == roiIndex)?.LinkedRoi.DisplayName;
    }

    public bool IsReferencedRoiByID(string id)
    {
        // && binds tighter than ||, so this is true when any ROI uses the id either as its
        // background reference or as its emissivity reference.
        return _layerState.RoisList.Any(x =>
            x.LinkedRoi.RoiBackgroundMode == RoiBackgroundMode.ReferenceRoi &&
            x.LinkedRoi.RoiBackgroundReferenceId == id ||
            x.LinkedRoi.RoiEmissivityMode == RoiEmissivityMode.ReferenceRoi &&
            x.LinkedRoi.RoiEmissivityReferenceId == id);
    }

    /// <summary>
    /// The first visible, selectable ROI becomes the primary selection; with none, SelectedRoi is
    /// null but the mode still becomes MultiSelected.
    /// </summary>
    internal void SelectAllRois()
    {
        _layerState.SelectedRois.Clear();
        _layerState.SelectedRois.AddRange(_layerState.RoisList.GetVisibleSelectableRois());
        _layerState.SelectedRoi = _layerState.SelectedRois.FirstOrDefault();
        ChangeEditMode(RoiEditModes.MultiSelected);
    }

    // Get the first ROI at specified location
    public RenderableRoi GetFirstRoiAtLocation(Vector2 imageLocation)
    {
        // Hit testing is done by the list extension, which also gets the thermal image layer kept
        // in the layer state.
        return _layerState.RoisList.GetFirstRoiAt(imageLocation, _layerState.ThermalImageLayer);
    }

    public void DeleteRoi(RenderableRoi roi)
    {
        lock (_layerState.RoiListLock)
        {
            DeleteRoiByReference(roi);

            // A lone selected ROI also has the selection cleared, so the mode returns to Select.
            if (roi == _layerState.SelectedRoi && _layerState.SelectedRois.Count == 1)
            {
                SelectRoi(null);
            }
        }

        // Set outside the lock; the flag only asks for the next draw pass.
        _layerState.RenderRequired = true;
    }

    public void ClearRoiList()
    {
        lock (_layerState.RoiListLock)
        {
            foreach (RenderableRoi region in _layerState.RoisList)
            {
                region.RoiRenderableLabel?.Dispose();
            }
            _layerState.RoisList.Clear();
        }

        _layerState.RenderRequired = true;
    }

    public void AddRoi(RenderableRoi roi)
    {
        if (roi == null) return;
        lock (_layerState.RoiListLock)
        {
            if (roi.LinkedRoi != null)
            {
                // The index is the list count before the add, so ROIs added one after another get
                // 0, 1, 2 and match their list positions while none has been removed.
                roi.LinkedRoi.Index = RoiCount;
            }

            _layerState.RoisList.Add(roi);
            // A label is created only if the ROI has none, and it uses the shared DirectWrite
            // factory; UpdateLabelFromRoi then copies name, colour, font and position from the
            // model.
            roi.RoiRenderableLabel ??= new RenderableRoiLabel(_dwFactory);
            roi.RoiRenderableLabel.FontFamilyName = _fontFamilyName;
            UpdateLabelFromRoi(roi, true);
        }

        _layerState.RenderRequired = true;
    }

    /// <summary>
    /// Returns null for an out-of-range index instead of throwing.
    /// </summary>
    public RenderableRoi GetRoi(int index) => index >= 0 && index < _layerState.RoisList.Count ? _layerState.RoisList[index] : null;

    /// <summary>
    /// Returns a copy, so callers can hold on to it while the selection changes.
    /// </summary>
    public RenderableRoi[] GetSelectedRois() => _layerState.SelectedRois.Count == 0 ? Array.Empty<RenderableRoi>() : _layerState.SelectedRois.ToArray();

    public void RedrawNow()
    {
        _layerState.RenderRequired = true;
    }

    // Triggers ROI creation "mode" based on specified ROI
    public void CreateRoi(RenderableRoi roi, bool repeatCreateOnFinish = true)
    {
        // The Create behaviour receives the template ROI and the repeat flag as activation data.
        ChangeEditMode(RoiEditModes.Create, new RoiBehaviourCreate.CreationActivationData(roi, repeatCreateOnFinish));
    }

    public override void Dispose()
    {
        // Per-render-target brushes and geometry go first, which also unsubscribes from the
        // thermal layer's zoom event; ROI labels and any disposable behaviours are released after.
        DisposePerRenderTargetResources();
        _dwFactory?.Dispose();
        _layerState.Dispose();

        lock (_layerState.RoiListLock)
        {
            foreach (RenderableRoi roi in _layerState.RoisList)
            {
                roi.RoiRenderableLabel.Dispose();
            }

            foreach (KeyValuePair<RoiEditModes, IRoiBehaviour> pair in _behavioursMap)
            {
                (pair.Value as IDisposable)?.Dispose();
            }
        }
    }

    /// <summary>
    /// The three relay methods are passed into the layer state so that behaviours can raise this
    /// layer's public events.
    /// </summary>
    public RoiViewEditLayer() => _layerState = new RoiLayerState(this, RaiseNewRegionCreatedEvent, RaiseRoiLimitExceededEvent, RaiseLabelSelectedEvent);

    internal void NotifyFrameChanged()
    {
        _frameChanged = true;
        _layerState.RenderRequired = true;
    }

    internal override void D2DDraw(DeviceContext deviceContext)
    {
        if (_renderBoostCount > 0)
        {
            _renderBoostCount--;
        }

        // Cleared before drawing, so anything during this pass, such as a fade step, can set it
        // again and ask for another frame.
        _layerState.RenderRequired = false;
        // The ROI outlines use this local copy, while the clip and overlay below read the field
        // directly.
        ThermalImageLayer thermalLayer = _thermalLayer;
        
        lock (_layerState.RoiListLock)
        {
            foreach (RenderableRoi roi in _layerState.RoisList.GetVisibleRois())
            {
                SolidColorBrush lineBrushToUse = GetLineColourBrush(roi);
                roi.DrawRegion(deviceContext, lineBrushToUse, thermalLayer);
                DrawLabel(deviceContext, roi);
            }

            // Cleared only after every visible label has had the chance to take this frame's
            // temperatures.
            _frameChanged = false;
            
            // Returns before the clip is pushed, so View mode draws no darkening and no behaviour
            // features, and Push/Pop stay balanced.
            if (_layerState.EditMode == RoiEditModes.View) return;
            
            // Clip draw to image only
            deviceContext.PushAxisAlignedClip(_thermalLayer.DrawingLocation, AntialiasMode.PerPrimitive);

            if (_layerState.BackgroundDarkenEnable)
            {
                // Fade in: alpha rises by 0.1 for every 100 ms since the previous step. At 50 ms
                // between frames that adds 0.1 * 50 / 100 = 0.05, reaching the 0.35 cap after
                // about 350 ms.
                if (_darkenAlpha < 0.35f)
                {
                    _darkenFadeTime.Start();
                    _darkenAlpha += 0.1f * _darkenFadeTime.ElapsedMilliseconds / 100;
                    _darkenFadeTime.Restart();
                    
                    // Once capped the stopwatch stops and the brush colour stops changing; until
                    // then RenderRequired keeps frames coming.
                    if (_darkenAlpha > 0.35f)
                    {
                        _darkenFadeTime.Stop();
                        _darkenAlpha = 0.35f;
                    }

                    _layerState.RenderRequired = true;
                    _imageFadeBrush.Color = new Color(BackgroundFadeColorVector, _darkenAlpha);
                }

                deviceContext.FillRectangle(_thermalLayer.DrawingLocation, _imageFadeBrush);
            }
            else if (_darkenAlpha > 0)
            {
                // Fade out: the overlay is filled at the current alpha first and then lowered at
                // the same rate, until it is clamped to 0 and the stopwatch stops.
                _darkenFadeTime.Start();
                _imageFadeBrush.Color = new Color(BackgroundFadeColorVector, _darkenAlpha);
                deviceContext.FillRectangle(_thermalLayer.DrawingLocation, _imageFadeBrush);
                _darkenAlpha -= 0.1f * _darkenFadeTime.ElapsedMilliseconds / 100;
                _darkenFadeTime.Restart();
                
                if (_darkenAlpha < 0)
                {
                    _darkenFadeTime.Stop();    
                    _darkenAlpha = 0;
                }

                _layerState.RenderRequired = true;

            }
            
            // Mode-specific features are drawn after the overlay, so they are not darkened, and
            // inside the image clip.
            if (_behavioursMap.TryGetValue(_layerState.EditMode, out var drawingBehaviour))
            {
                drawingBehaviour.DrawModeSpecificFeatures(deviceContext, _layerState);
            }

            deviceContext.PopAxisAlignedClip();
        }
    }

    private SolidColorBrush GetLineColourBrush(RenderableRoi roi)
    {
        AlarmStatus alarmStatus = roi.LinkedRoi.MetaData.Alarm.Status;
        // One brush per alarm status is shared by all ROIs. For Normal its colour is overwritten
        // with this ROI's label text colour just before the ROI is drawn, while the other statuses
        // keep fixed colours.
        SolidColorBrush colourBrush = _layerState.RoiLineBrushes[alarmStatus];

        if (alarmStatus == AlarmStatus.Normal)
        {
            colourBrush.Color = roi.RoiRenderableLabel.TextColor;
        }

        return colourBrush;
    }

    internal void UpdateLabelFromRoi(RenderableRoi roi, bool updatePosition = false)
    {
        if (roi.RoiRenderableLabel == null) return;
        
        RenderableRoiLabel label = roi.RoiRenderableLabel;
        RegionOfInterest linkedRoi = roi.LinkedRoi;
        
        if (linkedRoi == null) return;

        // Every draw re-copies the display settings from the model, so model edits appear on the
        // next frame without any extra notification.
        label.AlarmState = linkedRoi.MetaData.Alarm.Status;
        label.NameText = linkedRoi.DisplayName;
        label.ShowAlarmIcon = linkedRoi.RoiLabel.ShowAlarmIcon;
        label.ShowTemperature = linkedRoi.RoiLabel.ShowRoiTemperature;
        label.Rotation = linkedRoi.RoiLabel.RotationAngle;
        var roiColour = linkedRoi.DisplayColor;
        // Takes the ScR/ScG/ScB float components of the model colour and forces alpha to 1, so the
        // label is always opaque.
        var colourToSet = new Color4(roiColour.ScR, roiColour.ScG, roiColour.ScB, 1);
        label.TextColor = colourToSet;
        label.FontSize = linkedRoi.RoiLabel.FontSize;
        label.LabelLocation = linkedRoi.RoiLabel.Position.ToVector2();
        
        // Temperature values are refreshed only on a new frame; the other settings are refreshed
        // every call.
        if (!_frameChanged) return;
        SetLabelTemperatureValue(roi);
    }

    private void DrawLabel(DeviceContext deviceContext, RenderableRoi roi)
    {
        // Dynamic ROIs get their outline drawn but never a label.
        if (roi.LinkedRoi.IsDynamicRoi) return;

        RenderableRoiLabel label = roi.RoiRenderableLabel;
        if (label == null) return;
        
        UpdateLabelFromRoi(roi);
        label.DrawLabel(deviceContext, _layerState);
    }

    // Assign temperature value to display on ROI label
    public static void SetLabelTemperatureValue(RenderableRoi roi)
    {
        RenderableRoiLabel label = roi.RoiRenderableLabel;
        RegionOfInterest linkedRoi = roi.LinkedRoi;

        // Any parameter other than Mean, Max or Min leaves the label's previous value in place.
        switch (linkedRoi.RoiTemperatureParameter)
        {
            case AlarmParameter.Mean:
                label.LabelTemperatureValueC = linkedRoi.MetaData.MeanTempC;
                break;
            case AlarmParameter.Max:
                label.LabelTemperatureValueC = linkedRoi.MetaData.MaxTempC;
                break;
            case AlarmParameter.Min:
                label.LabelTemperatureValueC = linkedRoi.MetaData.MinTempC;
                break;
        }
    }

    // Selects the specified ROI. If called with NULL (rather than just switching out of selected mode) also switches to selection edit mode
    public void SelectRoi(RenderableRoi roi, bool switchToSelectOnNull = true)
    {
        _layerState.HighlightedRoi = null;
        _layerState.RenderRequired = true;
        _layerState.SelectedRois.Clear();
        
        // An ROI that is not in the list is treated like null.
        if (roi == null || !_layerState.RoisList.Contains(roi))
        {
            _layerState.SelectedRoi = null;
            
            if (switchToSelectOnNull)
            {
                ChangeEditMode(RoiEditModes.Select);
            }
            
            RoiSelected?.Invoke(this, null);
            
            return;
        }
        
        // You can't move a dynamic roi, so don't allow it to be selected.
        RegionOfInterest roiModel = roi.LinkedRoi;
        
        // Selecting a dynamic ROI clears the selection but keeps the current mode and raises no
        // RoiSelected event.
        if (roiModel is { IsDynamicRoi: true })
        {
            _layerState.SelectedRoi = null;
            _layerState.SelectedRois.Clear();
            _layerState.HighlightedRoi = null;
            return;
        }
        
        // Makes a single selection: the ROI becomes both the primary and the only entry in
        // SelectedRois, and the Selected behaviour is activated.
        _layerState.SelectedRoi = roi;
        _layerState.SelectedRois.Add(roi);
        ChangeEditMode(RoiEditModes.Selected);
        RoiSelected?.Invoke(this, roi);
    }

    // Fire the New Created event, relays the event from the internal layer state
    private void RaiseNewRegionCreatedEvent(RenderableRoi newRoi)
    {
        NewRegionCreated?.Invoke(newRoi);
    }

    /// <summary>
    /// Relays the limit-exceeded callback from the layer state as this layer's
    /// RoiLimitCountExceeded event.
    /// </summary>
    private void RaiseRoiLimitExceededEvent()
    {
        RoiLimitCountExceeded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Relays the label-selected callback from the layer state as RoiLabelSelected.
    /// </summary>
    private void RaiseLabelSelectedEvent(RenderableRoi roi)
    {
        RoiLabelSelected?.Invoke(this, roi);
    }
    
    /// <summary>
    /// Each of the five alarm statuses gets an icon brush; lookups by status into these maps need
    /// an entry for every status that an ROI can report.
    /// </summary>
    private static void GenerateAlarmBrushMap(DeviceContext dc, AlarmBrushMap brushMap)
    {
        brushMap.Clear();
        brushMap.Add(AlarmStatus.Normal, new SolidColorBrush(dc, InterfaceConstants.IconColourNormal));
        brushMap.Add(AlarmStatus.LowWarning, new SolidColorBrush(dc, InterfaceConstants.IconColourLowWarn));
        brushMap.Add(AlarmStatus.HighWarning, new SolidColorBrush(dc, InterfaceConstants.IconColourHighWarn));
        brushMap.Add(AlarmStatus.HighAlarm, new SolidColorBrush(dc, InterfaceConstants.IconColourHighAlarm));
        brushMap.Add(AlarmStatus.LowAlarm, new SolidColorBrush(dc, InterfaceConstants.IconColourLowAlarm));
    }
    
    private static void GenerateRoiLineBrushMap(DeviceContext dc, AlarmBrushMap brushMap)
    {
        brushMap.Clear();
        // The Normal line brush starts white but is recoloured per ROI by GetLineColourBrush.
        brushMap.Add(AlarmStatus.Normal, new SolidColorBrush(dc, Color.White));
        brushMap.Add(AlarmStatus.LowWarning, new SolidColorBrush(dc, InterfaceConstants.RoiLineColourLowWarn));
        brushMap.Add(AlarmStatus.HighWarning, new SolidColorBrush(dc, InterfaceConstants.RoiLineColourHighWarn));
        brushMap.Add(AlarmStatus.HighAlarm, new SolidColorBrush(dc, InterfaceConstants.RoiLineColourHighAlarm));
        brushMap.Add(AlarmStatus.LowAlarm, new SolidColorBrush(dc, InterfaceConstants.RoiLineColourLowAlarm));
    }

    internal override void D2DRenderTargetChanged(DeviceContext deviceContext)
    {
        // Brushes and geometry belong to a device context, so the old ones are released and
        // rebuilt for the new one; the zoom handler is removed before it is added again so it is
        // never attached twice.
        DisposePerRenderTargetResources();
        _thermalLayer = this.GetLayerFromCollection<ThermalImageLayer>();
        _thermalLayer.ZoomLevelChanged += ThermalLayer_ZoomLevelChanged;
        _layerState.ThermalImageLayer = _thermalLayer;

        GenerateAlarmBrushMap(deviceContext, _layerState.RoiIconBrushes);
        GenerateRoiLineBrushMap(deviceContext, _layerState.RoiLineBrushes);

        _layerState.HighlightRoiBrush = new SolidColorBrush(deviceContext, InterfaceConstants.RoiLineColourRolloverHighlight);
        _layerState.EditRoiBrush = new SolidColorBrush(deviceContext, InterfaceConstants.RoiLineColourCreateOrSelected);
        _layerState.MultiSelectLineBrush = new SolidColorBrush(deviceContext, InterfaceConstants.RoiMultiselectBoxColour);
        _layerState.MultiSelectFadeBrush = new SolidColorBrush(deviceContext, Color4.Black) { Opacity = 0.1f };
        _imageFadeBrush = new SolidColorBrush(deviceContext, new Color(BackgroundFadeColorVector, _darkenAlpha));

        // Generate rotate arrow geometry
        // BASE: (-25, 0), arc (centre: 0, 0, radius 25) U to (25, 0)
        // From (-30, -7) to (-25, 0) up to (-18, -4)
        // From (30, -7) to (25, 0) up to (18, -4), therefore represents arrow tip circling clockwise around image circumference, slightly outside image
        PathGeometry rotateArrow = new PathGeometry(deviceContext.Factory);
        GeometrySink g = rotateArrow.Open();

        g.BeginFigure(new Vector2(-25, 0), FigureBegin.Hollow);
        // The half circle is built from two quarter arcs through (0, -25), which fixes which side
        // of the base line the curve takes.
        g.AddArc(new()
        {
            Point = new Vector2(0, -25),
            RotationAngle = 0,
            Size = new(25, 25),
            SweepDirection = SweepDirection.Clockwise
        });
        g.AddArc(new()
        {
            Point = new Vector2(25, 0),
            RotationAngle = 0,
            Size = new(25, 25),
            SweepDirection = SweepDirection.Clockwise
        });
        // Left open so the arc is stroked as a curve and not closed into a half disc.
        g.EndFigure(FigureEnd.Open);

        // Add solid arrow segments
        g.BeginFigure(new Vector2(-30, -7), FigureBegin.Filled);
        g.AddLine(new(-25, 0));
        g.AddLine(new(-18, -4));
        g.EndFigure(FigureEnd.Closed);

        g.BeginFigure(new Vector2(30, -7), FigureBegin.Filled);
        g.AddLine(new(25, 0));
        g.AddLine(new(18, -4));
        g.EndFigure(FigureEnd.Closed);

        // The sink must be closed before the geometry can be drawn; it is then disposed, and the
        // geometry stays owned by the layer state.
        g.Close();
        g.Dispose();

        _layerState.RotateArrow = rotateArrow;

        // Flat caps with a custom dash; the same properties are used for two stroke styles that
        // differ only in their dash patterns.
        var strokeStyle = new StrokeStyleProperties()
        {
            StartCap = CapStyle.Flat,
            EndCap = CapStyle.Flat,
            DashCap = CapStyle.Flat,
            DashOffset = 7.5f,
            DashStyle = DashStyle.Custom,
        };

        _layerState.GuidelineStroke = new StrokeStyle(deviceContext.Factory, strokeStyle, InterfaceConstants.RoiGuidelineDashStyle);

        _layerState.GuidelineBrush = new SolidColorBrush(deviceContext, InterfaceConstants.RoiGuidelinesColour);

        _layerState.LabelHintStroke = new StrokeStyle(deviceContext.Factory, strokeStyle, InterfaceConstants.RoiLabelHintingDashStyle);

    }

    // On zoom change just update the override "visible text" hints
    private void ThermalLayer_ZoomLevelChanged(ThermalImageLayer layer, float zoomLevel)
    {
        lock (_layerState.RoiListLock) // shouldn't be called too often i.e 1 per second 
        {
            foreach (RenderableRoi roi in _layerState.RoisList)
            {
                UpdateLabelFromRoi(roi, true);
            }
        }
    }

    internal override void OnMouseEvent(MouseEvent mouseEvent)
    {
        if (_behavioursMap.TryGetValue(_layerState.EditMode, out var mouseEventBehaviour))
        {
            // A change in Handled after the behaviour runs shows that it consumed the event, which
            // then triggers the two-frame render boost.
            var wasHandled = mouseEvent.Handled;
            mouseEventBehaviour.HandleMouseEvents(mouseEvent, _layerState);

            if (mouseEvent.Handled != wasHandled) // State changed - due to event
            {
                _renderBoostCount = 2;
            }
        }
    }

    internal void ChangeEditMode(RoiEditModes newMode, object activationParam = null)
    {
        // The mode is stored before Activate, so the behaviour sees the new mode in the shared
        // state while it sets itself up.
        _layerState.EditMode = newMode;

        if (_behavioursMap.TryGetValue(newMode, out var newBehaviour))
        {
            newBehaviour.Activate(_layerState, activationParam);
        }

        EditModeChanged?.Invoke(newMode);
        _layerState.RenderRequired = true;
    }
    
    internal void NotifySelectedRegionChanged()
    {
        // Nothing is raised without a primary selection; otherwise the event fires once for each
        // selected ROI.
        if (_layerState.SelectedRoi == null)
        {
            return;
        }

        foreach (RenderableRoi selRoi in _layerState.SelectedRois)
        {
            SelectedRegionChanged?.Invoke(selRoi);
        }
    }

    private void DisposePerRenderTargetResources()
    {
        // Detaches from the thermal layer kept from the previous render target before the brushes,
        // strokes and arrow geometry are released.
        if (_thermalLayer != null)
        {
            _thermalLayer.ZoomLevelChanged -= ThermalLayer_ZoomLevelChanged;
        }

        _layerState.HighlightRoiBrush?.Dispose();
        _layerState.EditRoiBrush?.Dispose();
        _layerState.GuidelineBrush?.Dispose();
        _layerState.GuidelineStroke?.Dispose();
        _layerState.RotateArrow?.Dispose();
        _imageFadeBrush?.Dispose();
        _layerState.MultiSelectLineBrush?.Dispose();
        _layerState.LabelHintStroke?.Dispose();
        _layerState.MultiSelectFadeBrush?.Dispose();
    }
}
