/*
 * Shows one archived image with the display state that was saved alongside it. SetImageFrame is
 * the entry point: it stores the archive's frame, copies the saved rotation, flip, zoom and
 * palette into DisplaySettings, and then applies the palette, computes frame values and refreshes
 * the pane and its bindings. The constructor sets up default live-display settings, a palette view
 * model and a hidden ROI control, so DisplaySettings is non-null before any frame arrives.
 */
using System;

using DalneTec.Common.Settings;
using DalneTec.Database.AssetMonitor.Model;
using DalneTec.Database.AssetMonitor.Services;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.DisplaySettings;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor;

public class HistoricalImageViewModel : VideoControlViewModelBase, IDisposable
{
    /// <summary>
    /// Created once in the constructor and shared by RoiVM and the RoiConfiguration override, so
    /// both see the same regions.
    /// </summary>
    private readonly RoiConfiguration _roiConfiguration;

    private bool _alreadyDisposed;

    private readonly float[] _lutBuffer = new float[65536];

    public HistoricalImageViewModel()
    {
        DisplaySettings = new VideoDisplayLiveControlSettings { ShowHighLowMarks = true };

        PaletteViewModel = new PaletteControlViewModel(_displaySettings.PaletteSettings);

        _roiConfiguration = new RoiConfiguration();
        RoiVM = new RoiControlViewModel(_displaySettings.RoiSettings, _roiConfiguration)
        {
            IsVisible = false
        };

        CameraType = DalneTec.DALTATO.Common.Cameras.Ir;
    }

    internal override RoiConfiguration? RoiConfiguration => _roiConfiguration;

    /// <summary>
    /// Hides the base property and casts the shared base field, so values assigned through either
    /// one are seen by both.
    /// </summary>
    public new VideoDisplayLiveControlSettings? DisplaySettings
    {
        get => (VideoDisplayLiveControlSettings?)_displaySettings;
        set => _displaySettings = value;
    }

    public string? FrameMax => MetricToDisplayUnitConverter.ConvertMetric(
        metric: _currentFrame?.MetaData?.MaxTemp,
        inverse: true,
        displayDataType: DisplayDataType.Temperature,
        format: "G15");

    #region: Public Methods

    /// <summary>
    /// The frame is stored first so that each later step works on the new image. FrameMax is raised
    /// last because it reads _currentFrame.
    /// </summary>
    public void SetImageFrame(ImageArchive image)
    {
        _currentFrame = image.FrameData;

        SetFrameDisplaySettings(image.FrameDisplay);

        ApplyColorPalette(_currentFrame);

        CalculateFrameValues(_currentFrame);

        UpdateVideoPane();

        RefreshRotateAndZoom();

        RaisePropertyChanged(nameof(FrameMax));
    }

    /// <summary>
    /// Relies on the constructor having set DisplaySettings, hence the null-forgiving operator.
    /// </summary>
    private void SetFrameDisplaySettings(Common.Settings.AssetMonitor.FrameDisplay frameDisplay)
    {
        DisplaySettings!.ImageRotation = frameDisplay.ImageRotation;
        DisplaySettings.ImageTransformX = frameDisplay.ImageTransformX;
        DisplaySettings.ImageTransformY = frameDisplay.ImageTransformY;

        DisplaySettings.IsXFlipped = frameDisplay.IsXFlipped;
        DisplaySettings.IsYFlipped = frameDisplay.IsYFlipped;

        DisplaySettings.ZoomValue = frameDisplay.ZoomValue;
        DisplaySettings.ZoomX = frameDisplay.ZoomX;
        DisplaySettings.ZoomY = frameDisplay.ZoomY;
        DisplaySettings.ZoomWidth = frameDisplay.ZoomWidth;
        DisplaySettings.ZoomHeight = frameDisplay.ZoomHeight;

        // The palette always starts in the Normal state, whatever state it was in before.
        var paletteSettings = new PaletteSettings
        {
            PaletteState = DALTATO.Common.PaletteState.Normal,
            SelectedPalette = frameDisplay.Palette,
            PaletteRangeMin = frameDisplay.PaletteMin,
            PaletteRangeMax = frameDisplay.PaletteMax,
            IsPaletteInverted = frameDisplay.IsPaletteInverted,
        };

        DisplaySettings.PaletteSettings = paletteSettings;
        // A new palette view model is built on the same settings object stored in DisplaySettings,
        // so the two stay linked.
        PaletteViewModel = new PaletteControlViewModel(paletteSettings);
    }

    #endregion

    #region: Private Methods

    protected override void ReinitializeVideoPane(DalneTec.DALTATO.Common.Cameras cameraType)
    {
        // Before any frame is set, the pane falls back to a 384 by 288 size.
        int frameWidth = _currentFrame?.MetaData.FrameWidth ?? 384;
        int frameHeight = _currentFrame?.MetaData.FrameHeight ?? 288;

        ReinitializeVideoPaneBase(cameraType, frameWidth, frameHeight);

        this.FireVideoPaneReset();
    }

    #endregion

    #region: Properties

    /// <summary>
    /// Reapplies the display settings, then notifies the bindings for transform and rotation.
    /// </summary>
    public void RefreshRotateAndZoom()
    {
        SetDisplaySettings();

        RaisePropertyChanged(nameof(HistoricalImageViewModel.ImageTransformX));
        RaisePropertyChanged(nameof(HistoricalImageViewModel.ImageTransformY));
        RaisePropertyChanged(nameof(HistoricalImageViewModel.ImageRotation));
    }

    #endregion

    #region: Helpers
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Repeat calls return early. The base is disposed only on the explicit path, but the flag is
    /// set either way.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
        if (_alreadyDisposed)
        {
            return;
        }

        if (isDisposing)
        {
            base.Dispose();
        }

        _alreadyDisposed = true;
    }

    #endregion
}
