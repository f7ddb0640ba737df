/*
 * Turns radiometric camera frames into a coloured on-screen video image and keeps the surrounding
 * panels (palette, ROI, zoom, analysis, cross cursor) in step with it. ApplyColorPalette maps each
 * frame's deci-Kelvin pixels through a palette into _bitmapData and stamps min/max and profile
 * markers on top. UpdateVideoPane then uploads that buffer into Direct2D bitmaps drawn on Direct3D
 * 11 textures that are shared with Direct3D 9 surfaces behind two WPF D3DImage sources. The
 * CompositionTarget.Rendering handler publishes finished images by marking dirty rectangles.
 * _imageUpdateLock, the _dxImageReady flag and _dxDeviceLost coordinate drawing, publishing and
 * rebuilding of these GPU resources; derived classes supply frames, ROI configuration and
 * camera-specific layout.
 */
using DalneTec.Common;
using DalneTec.Common.AoiAlarms;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Licensing;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.AOI;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Enums;
using DalneTec.UI.Wpf.HelperClasses;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using CommonServiceLocator;
using Microsoft.Win32;
using Prism.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D;
using SharpDX.Direct3D9;
using SharpDX.Direct3D11;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;
using Device = SharpDX.Direct3D9.Device;
using ImageSource = System.Windows.Media.ImageSource;
using PixelFormat = SharpDX.Direct2D1.PixelFormat;
using Point2 = System.Windows.Point;
using PointF = System.Drawing.PointF;
using Rectangle = System.Drawing.Rectangle;

namespace DalneTec.UI.Wpf.ViewModels;

/// <summary>
/// Derived classes must implement ReinitializeVideoPane and RoiConfiguration and are expected to
/// call ReinitializeVideoPaneBase with real dimensions before any drawing happens, because the GPU
/// targets are only built once width and height are non-zero.
/// </summary>
public abstract class VideoControlViewModelBase : MessageViewModel
{
    #region Member variables

    /// <summary>
    /// Default video dimensions exposed to derived classes; nothing in this class reads them.
    /// </summary>
    protected const int DEFAULT_WIDTH = 656;

    protected const int DEFAULT_HEIGHT = 494;

    /// <summary>
    /// Pixel width of the zoom render target; its height follows the source aspect ratio in
    /// InitialiseImageDisplay.
    /// </summary>
    private const int ZOOM_IMAGE_SIZE = 240;

    /// <summary>
    /// Device icon width as a percentage of the main image width, for example 7 percent of 656
    /// gives a 45 pixel icon.
    /// </summary>
    private const int DX_DEVICE_ICON_SIZE = 7;

    private readonly string NonReleaseMessage;

    protected DisplaySettings.VideoDisplayControlSettingsBase _displaySettings;

    protected string _viewId;

    protected string _viewName;

    protected bool _disposed;

    protected AlarmConfiguration _frameAlarmConfiguration;

    protected AlarmConfiguration _ambientAlarmConfiguration;

    protected ImageFrame _currentFrame;

    protected int _videoSize;

    protected string _currentOpenFilePath;

    /// <summary>
    /// Palette-coloured pixels, one int per pixel in row-major order with length _videoSize;
    /// written by ApplyColorPalette and the marker methods, copied to the GPU by UpdateVideoPane
    /// and saved by CaptureImage.
    /// </summary>
    private int[] _bitmapData;

    /// <summary>
    /// Derived from the video width by VideoWidthToROIScaleConverter and used as the half-length of
    /// the min/max marker crosses.
    /// </summary>
    private double _scale;

    /// <summary>
    /// Full-resolution frame rectangle; the size of the uploaded source bitmap.
    /// </summary>
    private Int32Rect _sourceImageSize;

    /// <summary>
    /// Size of the main render target, which equals the source size unless full-screen mode reduces
    /// it to the wide-screen aspect.
    /// </summary>
    private Int32Rect _mainImageSize;

    private Int32Rect _zoomImageSize;

    /// <summary>
    /// Set when the visible image must be rebuilt from _bitmapData on the next render tick;
    /// consumed by CompositionTarget_Rendering.
    /// </summary>
    private bool _dxForceFullRedraw;

    /// <summary>
    /// Set by UpdateVideoPane when Direct2D drawing fails; the next render tick rebuilds all GPU
    /// resources and redraws.
    /// </summary>
    private bool _dxDeviceLost;

    /// <summary>
    /// Counts UpdateVideoPane calls so the zoom target is refreshed on every fourth call even when
    /// not zoomed.
    /// </summary>
    private int _zoomRedrawCounter;

    /// <summary>
    /// Static, so one device creation failure in any instance marks all instances.
    /// </summary>
    private static bool _dxFailed;

    /// <summary>
    /// Handshake flag: 1 after UpdateVideoPane finishes a frame on the GPU, swapped back to 0 by
    /// the render handler when it marks the D3DImage dirty.
    /// </summary>
    private int _dxImageReady;

    private SharpDX.DirectWrite.Factory _dwFactory;

    private TextFormat _txtFormatHScale;

    private SharpDX.Direct2D1.Brush _fontBrush1;

    private SharpDX.Direct2D1.Brush _fontBrush2;

    private SharpDX.Direct2D1.Factory _d2DFactory;

    private SharpDX.Direct2D1.Bitmap _fullImageD2DBitmap;

    /// <summary>
    /// Shared view of _fullImageD2DBitmap created on the zoom render target, so the zoom pane draws
    /// the same uploaded pixels without a second copy.
    /// </summary>
    private SharpDX.Direct2D1.Bitmap _fullImageD2DBitmapZoomShared;

    private SharpDX.Direct2D1.Bitmap _deviceIconD2DBitmap;

    private SharpDX.Direct2D1.RenderTarget _d2DRenderTargetMain;

    private SharpDX.Direct2D1.RenderTarget _d2DRenderTargetZoom;

    /// <summary>
    /// WPF image source for the main view; it can only present a Direct3D 9 surface, which is why
    /// each Direct3D 11 texture is reopened as a Direct3D 9 texture.
    /// </summary>
    private D3DImage _d3DImageMain;

    private SharpDX.Direct3D11.Device _dx3D11Device;

    private DeviceEx _dx3D9DeviceEx;

    private SharpDX.Direct3D11.Texture2D _mainImageRenderTargetTexture2D;

    private SharpDX.Direct3D9.Texture _dx3D9TextureMainImage;

    /// <summary>
    /// Reused description for both render target textures; InitialiseImageDisplay overwrites its
    /// width and height first for the main target and then for the zoom target.
    /// </summary>
    private Texture2DDescription _renderTargetTexture2DDescription;

    private SharpDX.Direct3D11.Texture2D _zoomImageRenderTargetTexture2D;

    private SharpDX.Direct3D9.Texture _dx3D9TextureZoomImage;

    private D3DImage _d3DImageZoom;

    private RawRectangleF _dxZoomImageSize;

    private RawRectangleF _dxDeviceIconDestSize;

    private int _myInstance;

    /// <summary>
    /// Live instance count, incremented in the constructor and decremented in Dispose with
    /// Interlocked so concurrent construction does not lose counts.
    /// </summary>
    internal static int _instanceCount;

    /// <summary>
    /// Marker colours are written straight into _bitmapData over the palette colours.
    /// </summary>
    private readonly int MarkTemperatureMinColor = System.Windows.Media.Colors.Blue.ToArgb();

    private readonly int MarkTemperatureMaxColor = System.Windows.Media.Colors.Red.ToArgb();

    private readonly int MarkTemperatureFlashColor = System.Windows.Media.Colors.White.ToArgb();

    private readonly int MarkTemperatureProfileColor = System.Windows.Media.Colors.DarkGreen.ToArgb();

    protected DeviceService _deviceService;

    protected DeviceConfiguration _deviceConfiguration;

    protected DalneTec.Devices.Api.Level2.CameraBase _camera;

    protected CameraSettings _cameraSettings;

    private double _temperatureRangeMin;

    private double _temperatureRangeMax;

    private VideoZoomControlViewModel _videoZoomControlVM;

    private DalneTec.UI.Wpf.AOI.RoiGraphSource _roiGraphSource;

    private RoiControlViewModel _roiControlVM;

    private RoiGroupControlViewModel _roiGroupControlVM;

    private DalneTec.UI.Wpf.AOI.RoiGraphSource _roiGraphGroupSource;

    private PaletteControlViewModel _paletteControlVM;

    private AnalysisGridControlViewModel _analysisGridControlVM;

    private VideoControlViewModel _videoControlVM;

    private RectangleRoiEditorControlViewModel _rectangleRoiEditorControlVM;

    private double _frameRate;

    private double _emissivity;

    private double _backgroundTemperature;

    protected BackgroundMode _backgroundMode;

    protected int _videoWidth;

    protected int _videoHeight;

    protected string _lastFileSavePath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

    /// <summary>
    /// Guards the GPU resources, _bitmapData and _disposed across the worker that draws frames, the
    /// UI render tick and Dispose.
    /// </summary>
    private readonly object _imageUpdateLock = new object();

    private bool _isPlaying;

    /// <summary>
    /// Runs from each display rebuild; UpdateVideoPane reads its elapsed time to fade the device
    /// icon out, and CompositionTarget_Rendering keeps redrawing while it runs.
    /// </summary>
    private Stopwatch _iconFadeStopWatch = new Stopwatch();

    private VideoCrossCursorControlViewModel _videoCrossCursorControlVM;

    /// <summary>
    /// Supplies the window handle required by the Direct3D 9 present parameters; nothing is
    /// presented to that window.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
    private static extern IntPtr GetDesktopWindow();

    #endregion Member variables

    #region Construction

    /// <summary>
    /// Creates the two D3DImage sources, the Direct3D 9Ex and Direct3D 11 devices and the Direct2D
    /// and DirectWrite factories, then hooks the per-frame render event. The render targets
    /// themselves are built later by InitialiseImageDisplay once the video size is known.
    /// </summary>
    public VideoControlViewModelBase()
    {
        // Interlocked keeps the count correct when several views are created at once; the result
        // is this instance's own number.
        _myInstance = Interlocked.Increment(ref _instanceCount);

        ProductCode = ServiceLocator.Current.GetInstance<SettingsBase>().ProductCode;
        FrameSaveCommand = new DelegateCommand(FrameSave);
        ExportVideoCommand = new DelegateCommand(VideoExport);
        NonReleaseMessage = GetAssemblyVersion();

        // Create the high rate image source
        _d3DImageMain = new D3DImage();
        // When WPF loses and regains the front buffer the back buffer surface must be set again;
        // these handlers do that.
        _d3DImageMain.IsFrontBufferAvailableChanged += D3DImageMain_IsFrontBufferAvailableChanged;

        // Create the zoom image source
        _d3DImageZoom = new D3DImage();
        _d3DImageZoom.IsFrontBufferAvailableChanged += D3DImageZoom_IsFrontBufferAvailableChanged;

        Direct3DEx direct3DEx = new Direct3DEx();
        // Multithreaded allows the device to be used from the frame-drawing thread as well as the
        // UI thread, and FpuPreserve stops Direct3D from lowering floating-point precision for the
        // rest of the process.
        var createFlags = CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded | CreateFlags.FpuPreserve;
        PresentParameters presentparams = new PresentParameters
        {
            Windowed = true,
            SwapEffect = SwapEffect.Discard,
            DeviceWindowHandle = GetDesktopWindow(),
            PresentationInterval = PresentInterval.Default
        };

        try
        {
            // Create a new DirectX9 device and a DirectX11 device
            SharpDX.Configuration.EnableReleaseOnFinalizer = true;
            // SharpDX is set just above to release COM objects from finalizers if they are not
            // disposed. Device creation failing (for example with no hardware adapter) is caught
            // below and only recorded in _dxFailed, leaving the device fields null.
            _dx3D9DeviceEx = new DeviceEx(direct3DEx, 0, DeviceType.Hardware, IntPtr.Zero, createFlags, presentparams);
            // BgraSupport is required for Direct2D to render onto textures of this device.
            _dx3D11Device = new SharpDX.Direct3D11.Device(DriverType.Hardware, DeviceCreationFlags.BgraSupport);
            _d2DFactory = new SharpDX.Direct2D1.Factory(SharpDX.Direct2D1.FactoryType.MultiThreaded);
            _dwFactory = new SharpDX.DirectWrite.Factory(SharpDX.DirectWrite.FactoryType.Shared);
        }
        catch
        {
            // Any failure in creating the four objects lands here; no exception escapes the
            // constructor.
            _dxFailed = true;
        }
        finally
        {
            // The Direct3DEx object is only needed to create the device and is released whatever
            // happens.
            direct3DEx.Dispose();
        }

        // Shared option lets the texture be opened by the Direct3D 9 device through its shared
        // handle; B8G8R8A8 matches the Direct3D 9 A8R8G8B8 format used there. The 1 by 1 size is
        // replaced before each texture is created.
        _renderTargetTexture2DDescription = new Texture2DDescription()
        {
            ArraySize = 1,
            BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
            CpuAccessFlags = CpuAccessFlags.None,
            Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
            MipLevels = 1,
            OptionFlags = ResourceOptionFlags.Shared,
            SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            Width = 1,
            Height = 1
        };

        // At this point _videoWidth is still 0, so this call returns at its first check and the
        // real build happens from ReinitializeVideoPaneBase.
        InitialiseImageDisplay();
        // Hooked for the object's lifetime and removed in Dispose; the static WPF event otherwise
        // keeps this instance reachable.
        CompositionTarget.Rendering += CompositionTarget_Rendering;
    }

    /// <summary>
    /// Finalization runs the full Dispose, including unhooking the render event and releasing GPU
    /// objects.
    /// </summary>
    ~VideoControlViewModelBase()
    {
        Dispose();
    }

    public Visual VisualElement { get; set; }

    public string SaveFramePath
    {
        get { return _displaySettings.SaveFramePath; }
        set { _displaySettings.SaveFramePath = value; }
    }

    public bool IsLooped
    {
        get { return _displaySettings.IsLooped; }
        set
        {
            _displaySettings.IsLooped = value;
            RaisePropertyChanged("IsLooped");
        }
    }

    protected string _deviceName = string.Empty;
    public string DeviceName
    {
        get { return _deviceName; }

        set
        {
            // Only a changed name is forwarded to the child video control and announced.
            if (_deviceName != value)
            {
                _deviceName = value;

                if (_videoControlVM != null)
                {
                    _videoControlVM.DeviceName = value;
                }

                RaisePropertyChanged("DeviceName");
            }
        }
    }

    private DalneTec.Common.Enumerations.Cameras _cameraType = Cameras.Unknown;

    public DalneTec.Common.Enumerations.Cameras CameraType
    {
        get { return _cameraType; }
        set
        {
            _cameraType = value;
            // The derived class rebuilds its pane for the new camera before the change is
            // announced and before the child control receives the type.
            ReinitializeVideoPane(_cameraType);
            RaisePropertyChanged("CameraType");

            if (_videoControlVM != null)
            {
                _videoControlVM.CameraType = value;
            }
        }
    }

    public string CalibrationLabel1 { get; set; } = string.Empty;

    public string CalibrationLabel2 { get; set; } = string.Empty;

    public double TemperatureRangeMin
    {
        get => _temperatureRangeMin;
        set
        {
            _temperatureRangeMin = value;
            // The range is pushed to the palette and ROI controls that exist at the time; controls
            // assigned later do not receive the current value.
            if (_paletteControlVM != null)
            {
                _paletteControlVM.TemperatureRangeMin = value;
            }

            if (_roiControlVM != null)
            {
                _roiControlVM.TemperatureRangeMin = value;
            }
        }
    }

    public double TemperatureRangeMax
    {
        get => _temperatureRangeMax;
        set
        {
            _temperatureRangeMax = value;
            if (_paletteControlVM != null)
            {
                _paletteControlVM.TemperatureRangeMax = value;
            }

            if (_roiControlVM != null)
            {
                _roiControlVM.TemperatureRangeMax = value;
            }
        }
    }

    public ProductCode ProductCode { get; private set; }

    public VideoZoomControlViewModel VideoZoomControlVM
    {
        get => _videoZoomControlVM;
        set
        {
            _videoZoomControlVM = value;
            // Subscribes so ShowFullScreen changes rebuild the display; Dispose unsubscribes.
            if (_videoZoomControlVM != null)
            {
                _videoZoomControlVM.PropertyChanged += VideoZoomControlVM_PropertyChanged;
            }
        }
    }

    public RoiGraphSource RoiGraphSource
    {
        get => _roiGraphSource;
        set => _roiGraphSource = value;
    }

    public RoiControlViewModel RoiControlVM
    {
        get => _roiControlVM;
        set => _roiControlVM = value;
    }

    public RoiGroupControlViewModel RoiGroupControlVM
    {
        get => _roiGroupControlVM;
        set => _roiGroupControlVM = value;
    }

    public RoiGraphSource RoiGraphGroupSource
    {
        get => _roiGraphGroupSource;
        set => _roiGraphGroupSource = value;
    }

    public PaletteControlViewModel PaletteControlVM
    {
        get => _paletteControlVM;
        set => _paletteControlVM = value;
    }

    public AnalysisGridControlViewModel AnalysisGridControlVM
    {
        get => _analysisGridControlVM;
        set => _analysisGridControlVM = value;
    }

    public VideoControlViewModel VideoControlVM
    {
        get => _videoControlVM;
        set
        {
            _videoControlVM = value;
            if (_videoControlVM != null)
            {
                // Forwards visibility toggles from the child control; see
                // VideoControlVM_PropertyChanged.
                _videoControlVM.PropertyChanged += VideoControlVM_PropertyChanged;
            }
        }
    }

    public RectangleRoiEditorControlViewModel RectangleRoiEditorControlVM
    {
        get => _rectangleRoiEditorControlVM;
        set => _rectangleRoiEditorControlVM = value;
    }

    public bool ShowPlayControls
    {
        get { return _displaySettings.ShowPlayControls; }
        set
        {
            _displaySettings.ShowPlayControls = value;
            RaisePropertyChanged("ShowPlayControls");
        }
    }

    public bool ShowAnalysis
    {
        get { return _displaySettings.ShowAnalysis; }
        set
        {
            _displaySettings.ShowAnalysis = value;

            if (_analysisGridControlVM != null)
            {
                _analysisGridControlVM.ShowAnalysis = value;
            }

            RaisePropertyChanged("ShowAnalysis");
        }
    }

    public bool ShowPalettePanel
    {
        get { return _displaySettings.ShowPalettePanel; }
        set
        {
            _displaySettings.ShowPalettePanel = value;
            RaisePropertyChanged("ShowPalettePanel");
        }
    }

    public bool ShowRoiPanel
    {
        get { return _displaySettings.ShowRoiPanel; }
        set
        {
            _displaySettings.ShowRoiPanel = value;

            if (_roiControlVM != null)
            {
                // ROI control visibility follows RoiConfiguration.ShowRois rather than the value
                // just stored.
                _roiControlVM.IsVisible = RoiConfiguration.ShowRois;
            }

            RaisePropertyChanged("ShowRoiPanel");
        }
    }

    public bool ShowZoomPanel
    {
        get { return _displaySettings.ShowZoomPanel; }
        set
        {
            _displaySettings.ShowZoomPanel = value;
            RaisePropertyChanged("ShowZoomPanel");
        }
    }

    public bool ShowHighLowMarks
    {
        get { return _displaySettings.ShowHighLowMarks; }
        set
        {
            _displaySettings.ShowHighLowMarks = value;

            // While paused the frame is not redrawn by playback, so the palette is reapplied to
            // add or remove the markers immediately.
            if (!_isPlaying && _currentFrame != null)
            {
                RefreshPalette();
            }

            RaisePropertyChanged("ShowHighLowMarks");
        }
    }

    public bool ShowFileInformationPanel
    {
        get { return _displaySettings.ShowFileInformationPanel; }
        set
        {
            _displaySettings.ShowFileInformationPanel = value;
            RaisePropertyChanged("ShowFileInformationPanel");
        }
    }

    public double FrameRate
    {
        get { return _frameRate; }
        set
        {
            _frameRate = value;
            RaisePropertyChanged("FrameRate");
        }
    }

    public double Emissivity
    {
        get { return _emissivity; }
        set
        {
            _emissivity = value;
            RaisePropertyChanged("Emissivity");
        }
    }

    public double BackgroundTemperature
    {
        get { return _backgroundTemperature; }
        set
        {
            _backgroundTemperature = value;
            RaisePropertyChanged("BackgroundTemperature");
        }
    }

    public BackgroundMode BackgroundTemperatureMode
    {
        get { return _backgroundMode; }
        set
        {
            _backgroundMode = value;
        }
    }

    public int VideoWidth
    {
        get
        {
            // In full-screen zoom mode with a 90 or 270 degree rotation the reported width is
            // height times the wide-screen aspect, matching the main image size built in
            // InitialiseImageDisplay.
            if (_displaySettings.ShowZoomPanel && _displaySettings.ShowFullScreen)
            {
                if (_displaySettings.ImageRotation == 90 || _displaySettings.ImageRotation == 270)
                {
                    return (int)(_videoHeight * VideoZoomControlViewModel.WideScreenModeAspect);
                }
            }

            return _videoWidth;
        }
        set
        {
            _videoWidth = value;

            // Image scale
            _scale = (double)VideoWidthToROIScaleConverter.Convert(_videoWidth, typeof(VideoControlViewModelBase), "minMaxMarker");

            // The marker scale is recalculated from the stored width just above, and Width mirrors
            // the value for the cross-cursor profile calls in UpdateTemperatureAtPosition.
            Width = value;

            if (VideoZoomControlVM != null)
            {
                VideoZoomControlVM.VideoWidth = value;
            }

            RaisePropertyChanged("VideoWidth");
        }
    }

    public int VideoHeight
    {
        get
        {
            // With the zoom panel shown in full-screen mode the height comes from the display
            // settings instead of the video; the setter still stores the true video height.
            if (_displaySettings.ShowZoomPanel)
            {
                if (!_displaySettings.ShowFullScreen)
                {
                    return _videoHeight;
                }

                return _displaySettings.FullScreenHeight;
            }

            return _videoHeight;
        }

        set
        {
            _videoHeight = value;

            Height = value;

            if (VideoZoomControlVM != null)
            {
                VideoZoomControlVM.VideoHeight = value;
            }

            RaisePropertyChanged("VideoHeight");
        }
    }

    public virtual bool IsPlaying
    {
        get { return _isPlaying; }
        set
        {
            _isPlaying = value;

            // When playback stops, the current frame is replaced by a new ImageFrame built from
            // it, so later redraws while paused use that instance.
            if (!value)
            {
                if (_currentFrame != null)
                {
                    _currentFrame = new ImageFrame(_currentFrame);
                }
            }

            if (_analysisGridControlVM != null)
            {
                _analysisGridControlVM.IsPlaying = value;
            }

            RaisePropertyChanged("IsPlaying");
        }
    }

    #endregion Construction

    #region DirectX

    public ImageSource CurrentImage
    {
        get { return _d3DImageMain; }
    }

    public ImageSource ZoomImage
    {
        get { return _d3DImageZoom; }
    }

    public double Width { get; set; }

    public double Height { get; set; }

    public VideoCrossCursorControlViewModel VideoCrossCursorControlVM
    {
        get => _videoCrossCursorControlVM;
        set => _videoCrossCursorControlVM = value;
    }

    #endregion DirectX

    #region Dependencies

    public IDialogService ExceptionWindowDialog { get; set; }

    public IDialogService ProgressWindowDialog { get; set; }

    public ICommand FrameSaveCommand { get; private set; }

    public ICommand ExportVideoCommand { get; private set; }

    #endregion Dependencies

    #region Methods

    protected abstract void ReinitializeVideoPane(Cameras cameraType);

    /// <summary>
    /// Builds a fresh CameraSettings for exports, copying the alarm, rate-of-change and lens
    /// settings from the live camera and reading both calibration labels. Without a camera it falls
    /// back to settings with a default FrameIntegration. Called just before each export that needs
    /// _cameraSettings.
    /// </summary>
    private void InitializeFrameProcessPipeline()
    {
        if (_camera != null)
        {
            var sourceSettings = _camera.CameraSettings;
            _cameraSettings = new CameraSettings(sourceSettings.FrameIntegration);
            _cameraSettings.FrameAlarmConfiguration = sourceSettings.FrameAlarmConfiguration;
            _cameraSettings.AmbientAlarmConfiguration = sourceSettings.AmbientAlarmConfiguration;
            _cameraSettings.FrameRocAlarmConfiguration = sourceSettings.FrameRocAlarmConfiguration;
            _cameraSettings.FrameRocTimePeriod = sourceSettings.FrameRocTimePeriod;
            _cameraSettings.FrameRocAlarmParameter = sourceSettings.FrameRocAlarmParameter;
            _cameraSettings.LensCorrectionEnabled = sourceSettings.LensCorrectionEnabled;
            CalibrationLabel1 = _camera.GetCalibrationLabel(1);
            CalibrationLabel2 = _camera.GetCalibrationLabel(2);
        }
        else
        {
            _cameraSettings = new CameraSettings(new FrameIntegration());
        }
    }

    public abstract RoiConfiguration RoiConfiguration { get; }


    public string GetTemperatureAt(int index)
    {
        // Returns "0" when there is no frame or the index lies outside the frame, so callers can
        // pass any computed index.
        if (_currentFrame == null || index < 0 || index >= _currentFrame.FrameData.Length)
            return "0";

        // The raw deci-Kelvin value is converted to Celsius and then formatted in the user's
        // display unit with up to 15 significant digits.
        return MetricToDisplayUnitConverter.ConvertMetric(TemperatureConverter.ConvertDeciKelvinToCelsius(_currentFrame.FrameData.DeciKValues[index]),
                                                          true, DisplayDataType.Temperature, _currentFrame.MetaData.CameraMinTempC, _currentFrame.MetaData.CameraMaxTempC, "G15", false);
    }


    public void UpdateSelectedROIs(IEnumerable selectedItems, bool isSelected)
    {
        // Items that are not ROI shapes are skipped by OfType.
        foreach (AOI.RegionOfInterestShape roi in selectedItems.OfType<AOI.RegionOfInterestShape>())
        {
            UpdateSelectedROI(roi, isSelected);
        }
    }

    private void UpdateSelectedROI(AOI.RegionOfInterestShape roi, bool isSelected)
    {
        // Only rectangle ROIs of the ImagePro application type are adjusted, and only while the
        // ROI editor is shown; all others are left untouched.
        if (roi != null && RoiControlVM.ShowRoiEditor && roi.RoiApplicationType == RoiApplicationType.ImagePro &&
           (roi.RoiType == RoiType.Rectangle))
        {
            // Space left to the right and below the ROI origin; for example with VideoWidth 656
            // and X at 600 a width of 100 is cut to 56.
            var rightSpace = VideoWidth - roi.Position.X;
            var bottomSpace = VideoHeight - roi.Position.Y;

            if (roi.Width > rightSpace)
            {
                roi.Width = rightSpace;
            }
            if (roi.Height > bottomSpace)
            {
                roi.Height = bottomSpace;
            }

            UpdateRoiParameter(roi);

            roi.IsSelected = isSelected;

            roi.UpdateFromRoi();
        }
    }

    public void UpdateSelectedROIProperties(AOI.IRegionOfInterestNode shape)
    {
        double posX = shape.Position.X;
        double posY = shape.Position.Y;

        // Keeps the origin at least 3 pixels inside the image, so X is clamped to 0 through
        // VideoWidth minus 3, for example 0 to 653 at width 656.
        if (posX < 0)
            posX = 0;
        else if (posX > VideoWidth - 3)
            posX = VideoWidth - 3;

        if (posY < 0)
            posY = 0;
        else if (posY > VideoHeight - 3)
            posY = VideoHeight - 3;

        shape.Position = new System.Windows.Point(posX, posY);

        // After moving the origin, width and height are cut so the shape still ends inside the
        // image.
        UpdateRoiParameter(shape);
    }

    private void UpdateRoiParameter(AOI.IRegionOfInterestNode shape)
    {
        var rightSpace = VideoWidth - shape.Position.X;
        var bottomSpace = VideoHeight - shape.Position.Y;

        if (shape.Width > rightSpace)
        {
            shape.Width = rightSpace;
        }
        if (shape.Height > bottomSpace)
        {
            shape.Height = bottomSpace;
        }
    }

    public void UpdateRoiEndPoint(IRegionOfInterestNode roi)
    {
        var shapeLine = roi as RegionOfInterestConnection;

        // The line end point is clamped to the last valid pixel, 0 through VideoWidth minus 1. The
        // ROI must be a RegionOfInterestConnection.
        double posX = Math.Max(0, Math.Min(shapeLine.EndPoint.X, VideoWidth - 1));
        double posY = Math.Max(0, Math.Min(shapeLine.EndPoint.Y, VideoHeight - 1));

        shapeLine.EndPoint = new System.Windows.Point(posX, posY);
    }

    internal void UpdateTemperatureAtPosition(System.Windows.Point mousePoint, double actualWidth,
        double actualHeight, double viewBoxActualWidth, double viewBoxActualHeight,
        ImageFrame currentFrame, VideoStatusControlViewModelBase statusViewMode, out int csrXCoordinate, out int csrYCoordinate)
    {
        // Maps a mouse position on the displayed image to a source pixel, updates the cross cursor
        // and its profiles, and reports the temperature under it.
        double xPos = Math.Max(0, Math.Min(mousePoint.X, (actualWidth - 1)));
        double yPos = Math.Max(0, Math.Min(mousePoint.Y, (actualHeight - 1)));
        // Unrotated mapping scales the control position by the zoom window size; for example with
        // ZoomX 0, ZoomWidth 656 and a 1312 wide control, mouse X 200 maps to pixel 100.
        int x = Convert.ToInt32(VideoZoomControlVM.ZoomX + (xPos * (VideoZoomControlVM.ZoomWidth / actualWidth)));
        int y = Convert.ToInt32(VideoZoomControlVM.ZoomY + (yPos * (VideoZoomControlVM.ZoomHeight / actualHeight)));

        // When zoomed and rotated the zoom window is expressed in rotated coordinates, so each
        // rotation swaps or mirrors the axes before mapping back to source pixels.
        if (VideoZoomControlVM.IsZoomed)
        {
            if (VideoZoomControlVM.ImageRotation == 90)
            {
                // At 90 degrees screen X follows the source Y extent of the window, and screen Y
                // is measured from the opposite edge of the source width.
                x = Convert.ToInt32(VideoZoomControlVM.ZoomY + (xPos * (VideoZoomControlVM.ZoomHeight / actualWidth)));
                y = Convert.ToInt32(VideoZoomControlVM.VideoHeight - VideoZoomControlVM.ZoomWidth - VideoZoomControlVM.ZoomX + (yPos * (VideoZoomControlVM.ZoomWidth / actualHeight)));
            }
            else if (VideoZoomControlVM.ImageRotation == 180)
            {
                // At 180 degrees both axes are mirrored: the zoom window offset is measured from
                // the far right and bottom edges.
                x = Convert.ToInt32(VideoZoomControlVM.VideoWidth - VideoZoomControlVM.ZoomWidth - VideoZoomControlVM.ZoomX + (xPos * (VideoZoomControlVM.ZoomWidth / actualWidth)));
                y = Convert.ToInt32(VideoZoomControlVM.VideoHeight - VideoZoomControlVM.ZoomHeight - VideoZoomControlVM.ZoomY + (yPos * (VideoZoomControlVM.ZoomHeight / actualHeight)));
            }
            else if (VideoZoomControlVM.ImageRotation == 270)
            {
                x = Convert.ToInt32(VideoZoomControlVM.VideoWidth - VideoZoomControlVM.ZoomHeight - VideoZoomControlVM.ZoomY + (xPos * (VideoZoomControlVM.ZoomHeight / actualWidth)));
                y = Convert.ToInt32(VideoZoomControlVM.ZoomX + (yPos * (VideoZoomControlVM.ZoomWidth / actualHeight)));
            }
        }

        csrXCoordinate = x;
        csrYCoordinate = y;
        // The extra 13 units widen the profile charts relative to the view box.
        VideoCrossCursorControlVM.HorizontalSciChartWidth = viewBoxActualWidth + 13;
        VideoCrossCursorControlVM.VerticalSciChartWidth = viewBoxActualHeight + 13;

        // Cross cursor profiles are only recomputed while the cross cursor is shown.
        if (VideoControlVM.IsShowCrossCursor)
        {
            VideoCrossCursorControlVM.UpdateCrossCursor(VideoControlVM.IsShowCrossCursor, VideoHeight, VideoWidth, mousePoint.X, mousePoint.Y, x, y, RoiGraphSource.RoiSettings.DisplayColor);

            // For 90 and 270 degrees the on-screen horizontal line runs along a source column, so
            // the two profile ROIs are built with swapped axes.
            if (VideoZoomControlVM.ImageRotation == 90 || VideoZoomControlVM.ImageRotation == 270)
            {
                VideoCrossCursorControlVM.UpdateCrossCursorProfileRoi(currentFrame, DeviceName, csrXCoordinate, 0,
                       csrXCoordinate, Height, "horizontalProfileLine");
                VideoCrossCursorControlVM.UpdateCrossCursorProfileLine();

                VideoCrossCursorControlVM.UpdateCrossCursorProfileRoi(currentFrame, DeviceName, 0, csrYCoordinate,
                       Width, csrYCoordinate, "verticalProfileLine");
                VideoCrossCursorControlVM.UpdateCrossCursorProfileLine();
            }
            else
            {

                VideoCrossCursorControlVM.UpdateCrossCursorProfileRoi(currentFrame, DeviceName, 0, csrYCoordinate,
                       Width, csrYCoordinate, "horizontalProfileLine");
                VideoCrossCursorControlVM.UpdateCrossCursorProfileLine();

                VideoCrossCursorControlVM.UpdateCrossCursorProfileRoi(currentFrame, DeviceName, csrXCoordinate, 0,
                       csrXCoordinate, Height, "verticalProfileLine");
                VideoCrossCursorControlVM.UpdateCrossCursorProfileLine();
            }
        }

        // Row-major pixel index using the true video width, for example pixel (100, 2) at width
        // 656 gives 1412.
        int index = csrYCoordinate * _videoWidth + csrXCoordinate;

        // Only a positive index updates the status bar and tooltip.
        if (index > 0)
        {
            string temperature = GetTemperatureAt(index);
            statusViewMode.UpdateCursorStatus(x.ToString(), y.ToString(), temperature);
            VideoCrossCursorControlVM.AnnotationLabelToolTip = temperature;
        }
    }

    #endregion Methods

    #region Common Methods

    protected void InitializeAnalysisGridControl()
    {
        // Recreates the analysis grid from the current analysis settings and ROI configuration, so
        // _displaySettings must be set first.
        _analysisGridControlVM = new AnalysisGridControlViewModel(_displaySettings.AnalysisSettings, RoiConfiguration);
        _analysisGridControlVM.ShowAnalysis = _displaySettings.ShowAnalysis;
    }

    protected void UpdateAnalysis(ImageFrame frame)
    {
        _analysisGridControlVM?.UpdateAnalysisFrame(frame);
    }

    protected void UpdateAnalysisNow()
    {
        _analysisGridControlVM?.UpdateAnalysisNow();
    }

    protected void EditableRoiEnabled()
    {
        _roiControlVM?.IsEditableRoiEnabled();
    }

    protected void UpdateMaximumPosition()
    {
        _rectangleRoiEditorControlVM?.UpdateMaximumPosition();
    }

    protected void HandleFileOpenError()
    {
        // Unloads the file first, then logs and tells the user that the path in
        // _currentOpenFilePath was not found.
        UnloadFile();

        var ex = new FileNotFoundException("File not found", _currentOpenFilePath);

        ErrorLogService.Error(GetType(), "Error opening file", ex, nameof(HandleFileOpenError));

        RadMessageBox.Alert(StringResources.FileNotFoundError);
    }

    /// <summary>
    /// Stamps a dithered cross centred on the pixel at position, alternating the marker colour with
    /// white so it stays visible on any palette. Positions outside the frame, including the -1 used
    /// for absent markers, draw nothing.
    /// </summary>
    private void MarkMinMaxPositions(int position, int color, bool invert)
    {
        if (position >= 0 && position < _videoSize)
        {
            // Draw MIN / MAX markers

            int row = position / _videoWidth;
            // position is converted to row and column; for example 1412 at width 656 is row 2,
            // column 100.
            int col = position - (row * _videoWidth);

            // Draw the original pixel
            _bitmapData[position] = color;

            // Half width horizontally
            int i = (int)(_scale + 0.5d) & ~0x1;
            // Half-length rounded and forced even by clearing bit 0; for example a scale of 3.2
            // gives 3, then 2, so the arms reach col minus 2 through col plus 2.
            int markerXStart = col - i;
            int markerXEnd = col + i;

            int markerPixelRowOffset = row * _videoWidth;
            // invert swaps which colour sits nearer the centre, which makes the cross flicker when
            // called every half second.
            int markerColour1 = invert ? MarkTemperatureFlashColor : color;
            int markerColour2 = invert ? color : MarkTemperatureFlashColor;

            // Draw the horizontal maker - make dithered
            for (int j = markerXStart; j < col; j += 2)
            {
                // Left arm writes pixel pairs from col minus i up to col minus 1; only the lower
                // bound is checked since the arm ends before col.
                if (j >= 0)
                {
                    _bitmapData[markerPixelRowOffset + j] = markerColour1;
                }
                if (j >= 0)
                {
                    _bitmapData[markerPixelRowOffset + j + 1] = markerColour2;
                }
            }
            // Right arm advances j twice per pass, writing alternating colours and skipping pixels
            // past the right edge of the row.
            for (int j = col + 1; j < markerXEnd; j++)
            {
                if (j < _videoWidth)
                {
                    _bitmapData[markerPixelRowOffset + j] = markerColour2;
                }
                if (++j < _videoWidth)
                {
                    _bitmapData[markerPixelRowOffset + j] = markerColour1;
                }
            }

            // Half height vertically
            int markerYStart = row - i;
            // The vertical arm covers row minus i through row plus i; the extra 1 in the end bound
            // lets the last odd step be written.
            int markerYEnd = row + i + 1;

            int markerPixelColOffset = col;
            // Upper arm writes row j and the row below it, up to row minus 1.
            for (int j = markerYStart; j < row; j += 2)
            {
                if (j >= 0)
                {
                    _bitmapData[markerPixelColOffset + j * _videoWidth] = markerColour1;
                }
                if (j >= 0)
                {
                    _bitmapData[markerPixelColOffset + j * _videoWidth + _videoWidth] = markerColour2;
                }
            }
            // Lower arm mirrors the right arm, stopping at the bottom edge of the image.
            for (int j = row + 1; j < markerYEnd; j++)
            {
                if (j < _videoHeight)
                {
                    _bitmapData[markerPixelColOffset + j * _videoWidth] = markerColour2;
                }
                if (++j < _videoHeight)
                {
                    _bitmapData[markerPixelColOffset + j * _videoWidth] = markerColour1;
                }
            }
        }
    }

    /// <summary>
    /// Draws min and max markers for every ROI with ShowRoiMinMax set, using the pixel indices
    /// recorded in each ROI's metadata.
    /// </summary>
    private void ShowRoiMinMaxMarks()
    {
        var markerColour1 = MarkTemperatureMinColor;
        var markerColour2 = MarkTemperatureMaxColor;

        var Rois = RoiConfiguration.Rois.ToList();

        // Alternates every half second of the wall clock, so successive frames flip the marker
        // colours; all ROIs share one phase.
        var invert = (DateTime.Now.Millisecond < 500);

        foreach (RegionOfInterest roi in Rois)
        {
            if (roi.ShowRoiMinMax)
            {
                MarkMinMaxPositions(roi.MetaData.MinIndex, markerColour1, invert);
                MarkMinMaxPositions(roi.MetaData.MaxIndex, markerColour2, invert);
            }
        }
    }

    private void ShowRoiProfileMarks()
    {
        // Only line and polyline ROIs have profile markers.
        var Rois = RoiConfiguration.Rois.Where(x => x.RoiType == RoiType.Polyline || x.RoiType == RoiType.Line).ToList();
        foreach (RegionOfInterest roi in Rois)
        {
            foreach (ProfileMarker profileMarker in roi.ProfileMarkers)
            {
                // A value of -1 marks a profile marker with no position.
                if (profileMarker.Value != -1)
                {
                    MarkMinMaxPositions(profileMarker.Value, MarkTemperatureProfileColor, false);
                }
            }
        }
    }

    /// <summary>
    /// Writes the selected temperature (max, mean or otherwise min) of each ROI into its
    /// RoiTemperature text in display units.
    /// </summary>
    private void ShowRoiTemperature()
    {
        if (_roiGraphSource != null)
        {
            // Make a copy in case an external process add the ROIs in the middle of the process
            var Rois = _roiGraphSource.RoiNodes.ToList();

            // Iterates a snapshot list, so nodes added meanwhile on another thread do not break
            // the enumeration.
            foreach (AOI.IRegionOfInterestNode roi in Rois)
            {
                if (roi.IsRoiTemperatureSelected)
                {
                    var metaData = roi.RegionOfInterest.MetaData;
                    // Any parameter other than Max or Mean shows the minimum temperature.
                    if (roi.RoiTemperatureParameter == AlarmParameter.Max)
                    {
                        roi.RoiTemperature = MetricToDisplayUnitConverter.ConvertMetric(metaData.MaxTempC,
                                                    true, DisplayDataType.Temperature, metaData.CameraMinTempC, metaData.CameraMaxTempC, "G15", false);
                    }
                    else if (roi.RoiTemperatureParameter == AlarmParameter.Mean)
                    {
                        roi.RoiTemperature = MetricToDisplayUnitConverter.ConvertMetric(metaData.MeanTempC,
                                                    true, DisplayDataType.Temperature, metaData.CameraMinTempC, metaData.CameraMaxTempC, "G15", false);
                    }
                    else
                    {
                        roi.RoiTemperature = MetricToDisplayUnitConverter.ConvertMetric(metaData.MinTempC,
                                                    true, DisplayDataType.Temperature, metaData.CameraMinTempC, metaData.CameraMaxTempC, "G15", false);
                    }

                    roi.IsRoiTemperatureSelected = true;
                }
                else
                {
                    roi.IsRoiTemperatureSelected = false;
                }

                roi.DisplayName = roi.DisplayName;
            }
        }
    }

    /// <summary>
    /// Each branch writes back the label type it tested, so the only value that changes is any
    /// label type outside TopLeft, BottomLeft and BottomRight, which becomes TopRight.
    /// </summary>
    private void ShowRoiLabelPosition()
    {
        if (_roiGraphSource != null)
        {
            // Make a copy in case an external process add the ROIs in the middle of the process
            var Rois = _roiGraphSource.RoiNodes.ToList();

            foreach (AOI.IRegionOfInterestNode roi in Rois)
            {
                if (roi.RoiType == RoiType.Rectangle)
                {
                    if (roi.RoiLabelType == RoiLabelType.TopLeft)
                    {
                        roi.RoiLabelType = RoiLabelType.TopLeft;
                    }
                    else if (roi.RoiLabelType == RoiLabelType.BottomLeft)
                    {
                        roi.RoiLabelType = RoiLabelType.BottomLeft;
                    }
                    else if (roi.RoiLabelType == RoiLabelType.BottomRight)
                    {
                        roi.RoiLabelType = RoiLabelType.BottomRight;
                    }
                    else
                    {
                        roi.RoiLabelType = RoiLabelType.TopRight;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Saves the current frame in the format chosen by file extension through CaptureImage.
    /// </summary>
    private void FrameSave()
    {
        // Without a frame or with the source file gone, the open file is unloaded and an error
        // shown instead of saving.
        if (_currentFrame == null || !File.Exists(_currentOpenFilePath))
        {
            HandleFileOpenError();
            return;
        }

        // An invalid remembered folder is replaced by the recording path from the data management
        // settings and created if needed.
        if (!Directory.Exists(SaveFramePath))
        {
            SaveFramePath = ru.DataManagementSettings.RecordingPath;
            Helper.CreateDirectoryIfNotExist(SaveFramePath);
        }

        // Filter entries pair a description with its pattern; the order is PNG, BMP, JPG, CSV,
        // IMGX and PNG is the default.
        SaveFileDialog saveFileDialog = new SaveFileDialog
        {
            InitialDirectory = SaveFramePath,
            Filter = $"{StringResources.SaveFrame_PNGFilter}" +
                     $"|*.png" +
                     $"|{StringResources.SaveFrame_BitmapFilter}" +
                     $"|*.bmp" +
                     $"|{StringResources.SaveFrame_JPGFilter}" +
                     $"|*.jpg" +
                     $"|{StringResources.SaveFrame_CSVFilter}" +
                     $"|*.csv" +
                     $"|{StringResources.SaveFrame_IMGXFilter}" +
                     $"|*.imgx",
            FileName = "CurrentFrame.png",
            DefaultExt = "png"
        };

        if (saveFileDialog.ShowDialog() == true)
        {
            var imageSaveFilePath = saveFileDialog.FileName;
            // The format is decided from the chosen file name, not from the selected filter entry.
            var imageFormat = Utility.GetFrameImageFormat(imageSaveFilePath);

            CaptureImage(imageSaveFilePath, imageFormat);

            // The chosen folder becomes the default for the next save.
            SaveFramePath = Path.GetDirectoryName(imageSaveFilePath);
        }
    }

    /// <summary>
    /// Exports the open recording as MP4, AVI or ERFX on a worker task while a progress dialog is
    /// shown.
    /// </summary>
    private void VideoExport()
    {
        try
        {
            // The export reads from _currentOpenFilePath, so it requires the source file to still
            // exist.
            if (_currentFrame == null || !File.Exists(_currentOpenFilePath))
            {
                HandleFileOpenError();
                return;
            }

            // Filter order defines FilterIndex below, which is 1-based: 1 MP4, 2 AVI, 3 ERFX.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = "ImagerRecording",
                DefaultExt = ".avi",
                InitialDirectory = _lastFileSavePath,
                Filter = $"{StringResources.VideoPlayback_MP4File}" +
                     $"|*.mp4" +
                     $"|{StringResources.VideoPlayback_AviFile}" +
                     $"|*.avi" +
                     $"|{StringResources.VideoPlayback_ErfxFile}" +
                     $"|*.erfx",
            };

            // Show save file dialog box
            if (saveFileDialog.ShowDialog() == true)
            {
                // Export needs a current _cameraSettings copy, so the pipeline is rebuilt before
                // starting.
                InitializeFrameProcessPipeline();

                // Save document
                _lastFileSavePath = Path.GetDirectoryName(saveFileDialog.FileName);

                // The token source is shared by the progress window, which can cancel, and the
                // export task, which observes it.
                var cancellationTokenSource = new CancellationTokenSource();
                var progressReporter = new ProgressReporter();

                // The progress view model reports through progressReporter, which the export code
                // updates.
                ProgressReportingWindowViewModel progressVm = new ProgressReportingWindowViewModel(progressReporter, cancellationTokenSource, false, true)
                {
                    WindowTitle = StringResources.VideoPlayback_ExportVideo
                };

                // MP4 and AVI share the same exporter and differ only in the format and the
                // progress title.
                if (saveFileDialog.FilterIndex == 1)
                {
                    progressVm.ProgressTitle = StringResources.VideoPlayback_ExportMp4;
                    // The export starts before the dialog opens and runs on the thread pool; the
                    // surrounding catch only sees failures raised on this thread.
                    Task.Run(() =>
                    {
                        VideoControlExport.ExportToVideoFormat(saveFileDialog.FileName, progressReporter, VideoFormat.Mp4,
                        _displaySettings.PaletteSettings, _cameraSettings, _deviceConfiguration, _currentOpenFilePath, cancellationTokenSource.Token);
                    });
                }
                else if (saveFileDialog.FilterIndex == 2)
                {
                    progressVm.ProgressTitle = StringResources.VideoPlayback_ExportAvi;
                    Task.Run(() =>
                    {
                        VideoControlExport.ExportToVideoFormat(saveFileDialog.FileName, progressReporter, VideoFormat.Avi,
                        _displaySettings.PaletteSettings, _cameraSettings, _deviceConfiguration, _currentOpenFilePath, cancellationTokenSource.Token);
                    });
                }
                else if (saveFileDialog.FilterIndex == 3)
                {
                    // ERFX progress is indeterminate and cancellable from the dialog.
                    progressVm.ProgressTitle = StringResources.VideoPlayback_ExportErfx;
                    progressVm.IsIndeterminate = true;
                    progressVm.CanCancel = true;
                    Task.Run(() =>
                    {
                        // Live sessions copy the recording file; playback views instead cut out a
                        // part of the recording.
                        if (VideoControlVM != null && VideoControlVM.IsLiveMode)
                        {
                            VideoControlExport.ExportErfx(progressVm, saveFileDialog.FileName, _currentOpenFilePath, cancellationTokenSource.Token);
                        }
                        else if (this is VideoPlayBackControlViewModel videoPlayback)
                        {
                            // Runs on the UI thread
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Partial ERFX slicing needs the UI thread, so the worker blocks
                                // on Dispatcher.Invoke until it returns.
                                videoPlayback.SliceAndSavePartialErfx(saveFileDialog.FileName, progressVm, cancellationTokenSource.Token);
                            });
                        }
                    });
                }

                // Shows the progress window for whichever export was started.
                ProgressWindowDialog.ShowNewDialog(progressVm);
            }
        }
        catch (Exception e)
        {
            // Failures in setting up the export are logged and shown in the exception window.
            ErrorLogService.Error(GetType(), "Error while exporting AVI", e, nameof(VideoExport));
            var exptVM = new ExceptionWindowViewModel(e);
            ExceptionWindowDialog.ShowDialog(exptVM);
        }
    }

    /// <summary>
    /// Writes the current frame as CSV temperature data, as an IMGX file through the derived class,
    /// or as a picture of the coloured bitmap.
    /// </summary>
    public void CaptureImage(string imageSaveFilePath, FrameImageFormat imageFormat, bool useRealImageSize = false)
    {
        // CSV and IMGX get their extension appended when the path has none; image formats pass the
        // path unchanged.
        if (imageFormat == FrameImageFormat.CSV)
        {
            if (!Path.HasExtension(imageSaveFilePath))
            {
                imageSaveFilePath = $"{imageSaveFilePath}.csv";
            }

            // CSV export reads camera settings and calibration labels, so the pipeline copy is
            // refreshed first.
            InitializeFrameProcessPipeline();

            VideoControlExport.SaveCSVFrame(imageSaveFilePath, this._currentFrame,
                _cameraSettings, _deviceConfiguration, CalibrationLabel1, CalibrationLabel2, _cameraType);
        }
        else if (imageFormat == FrameImageFormat.IMGX)
        {
            if (!Path.HasExtension(imageSaveFilePath))
            {
                imageSaveFilePath = $"{imageSaveFilePath}.imgx";
            }

            SaveIMGXFrame(imageSaveFilePath);
        }
        else
        {
            // Image formats save _bitmapData, which already holds palette colours and any markers
            // drawn on it.
            VideoControlExport.SaveImage(imageSaveFilePath, imageFormat, this._bitmapData, _videoWidth, _videoHeight, VisualElement, useRealImageSize);
        }
    }

    /// <summary>
    /// Hook for derived classes to adjust frames by file version; the base does nothing.
    /// </summary>
    protected virtual void CorrectFrame(ushort fileVersion, ImageFrame frame)
    {
    }

    /// <summary>
    /// IMGX saving is left to derived classes; the base writes nothing.
    /// </summary>
    protected virtual void SaveIMGXFrame(string imageSaveFilePath)
    {
        return;
    }

    /// <summary>
    /// Override to release the open file; HandleFileOpenError calls it before reporting.
    /// </summary>
    protected virtual void UnloadFile()
    {
    }

    /// <summary>
    /// Colours a frame into _bitmapData through a lookup table and draws markers and ROI overlays.
    /// Nothing happens without a palette control, after disposal, or when the frame size differs
    /// from the current video size.
    /// </summary>
    protected unsafe void ApplyColorPalette(ImageFrame frame)
    {
        if (frame != null && !_disposed)
        {
            var frameSize = frame.FrameData.Length;
            var tr = PaletteControlVM;
            // Palette range, isotherm and auto range all come from the palette control, so without
            // it no colouring is done.
            if (tr == null)
            {
                return;
            }
            var paletteMin = tr.PaletteRangeMin;
            var paletteMax = tr.PaletteRangeMax;
            tr.UpdateIsotherm();
            PaletteControlVM.OffSet = (ushort)frame.Offset;
            tr.AutoTemperatureMinC = (int)frame.MetaData.AutoPaletteMinC;
            tr.AutoTemperatureMaxC = (int)frame.MetaData.AutoPaletteMaxC;

            // In continuous auto mode the range follows each frame's auto min and max, ignoring
            // the manual palette range.
            if (tr.PaletteState == PaletteState.ContinousAuto)
            {
                // Ignore any changes coming in the frame - continuously track the newly arriving data
                paletteMin = tr.AutoTemperatureMinC;
                paletteMax = tr.AutoTemperatureMaxC;
                tr.SetContinuousAutoRange();
            }

            // The palette is built for the range expressed in deci-Kelvin, relative values when
            // the frame carries them, so it can be indexed directly by raw pixel values.
            var palette = tr.GetFramePalette(TemperatureConverter.ConvertCelsiusToDeciKelvin(paletteMin, frame.IsRelativeValues),
                                             TemperatureConverter.ConvertCelsiusToDeciKelvin(paletteMax, frame.IsRelativeValues));

            // A frame from a different resolution is ignored until ReinitializeVideoPaneBase
            // resizes the buffer.
            if (_videoSize == frameSize)
            {
                if (_bitmapData.Length != frameSize)
                {
                    return;
                }

                // Arrays are pinned so the per-pixel lookup runs on raw pointers without bounds
                // checks.
                fixed (ushort* source = frame.FrameData.DeciKValues)
                {
                    fixed (int* dest = _bitmapData, temp = palette)
                    {
                        for (var i = 0; i < frameSize; i++)
                        {
                            // Each pixel's deci-Kelvin value indexes the palette, for example a
                            // raw 2981 (298.1 K) takes colour palette[2981].
                            dest[i] = temp[source[i]];
                        }
                    }
                }

                // Markers are drawn after colouring so they overwrite the palette pixels.
                if (ShowHighLowMarks)
                {
                    var markerColour1 = MarkTemperatureMinColor;
                    var markerColour2 = MarkTemperatureMaxColor;
                    // Half-second wall-clock phase makes the frame-wide markers flicker between
                    // their colour and white.
                    var invert = (DateTime.Now.Millisecond < 500);
                    MarkMinMaxPositions(frame.MetaData.MinIndex, markerColour1, invert);
                    MarkMinMaxPositions(frame.MetaData.MaxIndex, markerColour2, invert);
                }

                // ROI text and label positions are updated whenever ROIs exist; ROI markers only
                // when ROIs are shown.
                if (RoiConfiguration.Rois.Any())
                {
                    ShowRoiTemperature();
                    ShowRoiLabelPosition();

                    if (_displaySettings.RoiSettings.ShowRois)
                    {
                        ShowRoiMinMaxMarks();
                        ShowRoiProfileMarks();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recolours the current frame and redraws, used when display options change while paused.
    /// </summary>
    internal void RefreshPalette()
    {
        ApplyColorPalette(_currentFrame);
        UpdateVideoPane();
    }

    /// <summary>
    /// Returns the entry assembly's informational version when it contains "alpha" or "beta" in any
    /// case, and null for other versions.
    /// </summary>
    private string GetAssemblyVersion()
    {
        var attrs = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false) as AssemblyInformationalVersionAttribute[];
        if (attrs.Length > 0)
        {
            // Lower-casing makes the match case-insensitive, so "Beta" and "BETA" both qualify.
            if (attrs[0].InformationalVersion.ToLower().Contains("beta") ||
                attrs[0].InformationalVersion.ToLower().Contains("alpha"))
                return attrs[0].InformationalVersion;

            return null;
        }
        // With no informational version attribute the current NonReleaseMessage value is returned.
        return NonReleaseMessage;
    }

    /// <summary>
    /// Rebuilds every GPU resource for the current video size: main and zoom render targets, their
    /// shared Direct3D 9 textures, the D3DImage back buffers, the source bitmap, device icon, text
    /// format and brushes.
    /// </summary>
    private void InitialiseImageDisplay()
    {
        // Until a real size is known nothing is created; this covers the call from the
        // constructor.
        if (_videoWidth == 0 || _videoHeight == 0)
        {
            return;
        }

        // Held for the whole rebuild so UpdateVideoPane and the render tick never see
        // half-replaced resources.
        lock (_imageUpdateLock)
        {
            if (_disposed)
            {
                return;
            }

            // Full resolution video size
            _sourceImageSize = new Int32Rect(0, 0, _videoWidth, _videoHeight);

            // Main image size, which can be restricted if playback is required
            if (_displaySettings.ShowFullScreen)
            {
                // reduced height (16:9) for scrollable view

                if (_displaySettings.ImageRotation == 0 || _displaySettings.ImageRotation == 180)
                {
                    // Full-screen unrotated view uses the video width with a height from the
                    // wide-screen aspect, giving a reduced-height scrollable image.
                    _mainImageSize = new Int32Rect
                    {
                        Width = _videoWidth,
                        Height = (int)(_videoWidth * VideoZoomControlViewModel.WideScreenModeAspect)
                    };
                }
                else
                {
                    // For 90 and 270 degrees the width is derived from the height instead,
                    // matching the VideoWidth getter.
                    _mainImageSize = new Int32Rect
                    {
                        Width = (int)(_videoHeight * VideoZoomControlViewModel.WideScreenModeAspect),
                        Height = _videoHeight
                    };
                }
            }
            else
            {
                // Outside full-screen the main target has the full video resolution.
                _mainImageSize = new Int32Rect(0, 0, _videoWidth, _videoHeight);
            }

            // Zoom image is a fixed width
            const int zoomImageWidth = ZOOM_IMAGE_SIZE;
            // Zoom height keeps the source aspect, for example a 656 by 494 source gives 240 by
            // 180.
            _zoomImageSize = new Int32Rect(0, 0, zoomImageWidth,
                                           (int)(zoomImageWidth * ((_sourceImageSize.Height / (double)_sourceImageSize.Width))));

            // The rebuild itself recovers a lost device, so the flag is cleared here.
            _dxDeviceLost = false;

            // Previous main resources are released before replacements are created, in the same
            // order Dispose uses.
            _d2DRenderTargetMain?.Dispose();
            _mainImageRenderTargetTexture2D?.Dispose();
            _dx3D9TextureMainImage?.Dispose();
            _fullImageD2DBitmap?.Dispose();

            // Unknown format lets Direct2D take the format of the underlying DXGI surface.
            var renderTargetProperties = new RenderTargetProperties
            {
                // Handle 2D rendering
                PixelFormat =
                    new PixelFormat(SharpDX.DXGI.Format.Unknown, AlphaMode.Premultiplied),
                Type = RenderTargetType.Default,
                Usage = RenderTargetUsage.None
            };

            // Description sized for the main target; the zoom section later resizes it.
            _renderTargetTexture2DDescription.Width = _mainImageSize.Width;
            _renderTargetTexture2DDescription.Height = _mainImageSize.Height;

            // Direct3D 11 texture that Direct2D draws into and that is shared with Direct3D 9.
            _mainImageRenderTargetTexture2D = new SharpDX.Direct3D11.Texture2D(_dx3D11Device, _renderTargetTexture2DDescription);

            // Direct2D renders onto the texture through its DXGI surface.
            using (var surface = _mainImageRenderTargetTexture2D.QueryInterface<SharpDX.DXGI.Surface>())
            {
                _d2DRenderTargetMain = new SharpDX.Direct2D1.RenderTarget(_d2DFactory, surface, renderTargetProperties);
            }

            // The texture's shared handle lets the Direct3D 9 device open the same memory as a
            // texture, which is what D3DImage can present.
            using (var resource = _mainImageRenderTargetTexture2D.QueryInterface<SharpDX.DXGI.Resource>())
            {
                var handle = IntPtr.Zero;
                handle = resource.SharedHandle;
                // A8R8G8B8 is the Direct3D 9 format with the same byte layout as the B8G8R8A8
                // Direct3D 11 texture.
                _dx3D9TextureMainImage = new SharpDX.Direct3D9.Texture(_dx3D9DeviceEx, _mainImageSize.Width, _mainImageSize.Height, 1,
                    SharpDX.Direct3D9.Usage.RenderTarget, SharpDX.Direct3D9.Format.A8R8G8B8, Pool.Default, ref handle);
                using (var imageSurface = _dx3D9TextureMainImage.GetSurfaceLevel(0))
                {
                    // The back buffer is first cleared and then set to the new surface while the
                    // image is locked; true allows WPF software fallback.
                    _d3DImageMain.Lock();
                    _d3DImageMain.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero, true);
                    _d3DImageMain.SetBackBuffer(D3DResourceType.IDirect3DSurface9, imageSurface.NativePointer, true);
                    _d3DImageMain.Unlock();
                }
            }

            // Raw temperature frame bitmap
            var fullImageD2DBitmapProperties = new BitmapProperties
            {
                PixelFormat =
                    new PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Ignore)
            };

            // Source bitmap at full video resolution; alpha is ignored because the palette pixels
            // are opaque.
            _fullImageD2DBitmap = new SharpDX.Direct2D1.Bitmap(_d2DRenderTargetMain, new SharpDX.Size2(_sourceImageSize.Width, _sourceImageSize.Height), fullImageD2DBitmapProperties);

            // Device icon bitmap
            var deviceTypeToImageSourceConverter = new DeviceTypeToImageSourceConverter();
            // The converter maps the camera type to an application resource path for its icon.
            var iconFile = (string)deviceTypeToImageSourceConverter.Convert(_cameraType, null, null, null);
            var iconSource = new WriteableBitmap(new FormatConvertedBitmap(new BitmapImage(new Uri($"pack://application:,,,{iconFile}")),
                System.Windows.Media.PixelFormats.Pbgra32, null, 0));

            _deviceIconD2DBitmap?.Dispose();

            var iconD2DBitmapProperties = new BitmapProperties
            {
                PixelFormat =
                    new PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied)
            };

            // Icon bitmap is premultiplied to match the Pbgra32 pixels copied into it.
            _deviceIconD2DBitmap = new SharpDX.Direct2D1.Bitmap(_d2DRenderTargetMain, new SharpDX.Size2(iconSource.PixelWidth, iconSource.PixelHeight), iconD2DBitmapProperties);

            // Scale and position icon at 10,10
            var iconWidth = (int)((_mainImageSize.Width * DX_DEVICE_ICON_SIZE) / 100d);
            // Icon height keeps the icon's own aspect ratio for the width computed just above.
            var iconHeight = (int)(iconWidth * ((double)iconSource.PixelHeight / iconSource.PixelWidth));

            // Icon rectangle placed 10 pixels from the top-left corner of the main target.
            _dxDeviceIconDestSize = new RawRectangleF(10, 10, 10 + iconWidth, 10 + iconHeight);

            // The WriteableBitmap is locked so its back buffer pointer stays valid during the
            // copy.
            iconSource.Lock();
            _deviceIconD2DBitmap.CopyFromMemory(iconSource.BackBuffer, iconSource.BackBufferStride);
            iconSource.Unlock();

            iconSource = null;

            // Fade in the icon
            _iconFadeStopWatch.Restart();

            // Zoom is a fixed size target

            _d2DRenderTargetZoom?.Dispose();
            // Zoom resources are rebuilt the same way, after the main ones, so the description
            // change below does not affect the main target.
            _zoomImageRenderTargetTexture2D?.Dispose();
            _dx3D9TextureZoomImage?.Dispose();
            _fullImageD2DBitmapZoomShared?.Dispose();

            // From here the shared description holds the zoom size, which the Direct3D 9 zoom
            // texture reads.
            _renderTargetTexture2DDescription.Width = _zoomImageSize.Width;
            _renderTargetTexture2DDescription.Height = _zoomImageSize.Height;

            // Zoom texture, Direct2D target and Direct3D 9 texture follow the same sharing steps
            // as the main image.
            _zoomImageRenderTargetTexture2D = new SharpDX.Direct3D11.Texture2D(_dx3D11Device, _renderTargetTexture2DDescription);

            using (var surface = _zoomImageRenderTargetTexture2D.QueryInterface<SharpDX.DXGI.Surface>())
            {
                _d2DRenderTargetZoom = new SharpDX.Direct2D1.RenderTarget(_d2DFactory, surface, renderTargetProperties);
            }
            using (var resource = _zoomImageRenderTargetTexture2D.QueryInterface<SharpDX.DXGI.Resource>())
            {
                var handle = resource.SharedHandle;

                // Zoom texture dimensions come from the description just resized for the zoom
                // target.
                _dx3D9TextureZoomImage = new SharpDX.Direct3D9.Texture(_dx3D9DeviceEx, _renderTargetTexture2DDescription.Width, _renderTargetTexture2DDescription.Height, 1,
                    SharpDX.Direct3D9.Usage.RenderTarget, SharpDX.Direct3D9.Format.A8R8G8B8, Pool.Default, ref handle);

                using (var imageSurface = _dx3D9TextureZoomImage.GetSurfaceLevel(0))
                {
                    _d3DImageZoom.Lock();
                    _d3DImageZoom.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero, true);
                    _d3DImageZoom.SetBackBuffer(D3DResourceType.IDirect3DSurface9, imageSurface.NativePointer, true);
                    _d3DImageZoom.Unlock();
                }
            }

            // Destination rectangle covering the whole zoom target.
            _dxZoomImageSize = new RawRectangleF(0, 0, _zoomImageSize.Width, _zoomImageSize.Height);

            // Zoom view has different target resolution than input bitmap
            _fullImageD2DBitmapZoomShared = new SharpDX.Direct2D1.Bitmap(_d2DRenderTargetZoom, _fullImageD2DBitmap);

            // Text format height is the source height divided by 15 in integers, for example 494
            // gives 32.
            _txtFormatHScale?.Dispose();
            // Heavy monospace font for text drawn on the main image.
            _txtFormatHScale = new TextFormat(_dwFactory, System.Drawing.FontFamily.GenericMonospace.Name,
                SharpDX.DirectWrite.FontWeight.ExtraBlack,
                SharpDX.DirectWrite.FontStyle.Normal, _sourceImageSize.Height / 15);

            _fontBrush1?.Dispose();
            // Brushes belong to the main render target and are rebuilt with it.
            _fontBrush1 = new SharpDX.Direct2D1.SolidColorBrush(_d2DRenderTargetMain, new RawColor4(1.0f, 0.4f, 0.7f, 1.00f));

            _fontBrush2?.Dispose();
            _fontBrush2 = new SharpDX.Direct2D1.SolidColorBrush(_d2DRenderTargetMain, new RawColor4(0, 0.6f, 0.3f, 1.00f));
        }

        // Bindings re-read the image source so they pick up the new back buffer.
        RaisePropertyChanged("CurrentImage");

        // The zoom control receives the zoom image only when it exists.
        if (VideoZoomControlVM != null)
        {
            VideoZoomControlVM.ZoomImage = _d3DImageZoom;
            RaisePropertyChanged("ZoomImage");
        }

        // Clear visible image
        _dxForceFullRedraw = true;
    }

    /// <summary>
    /// Resizes the pane for a camera: applies the new size through the VideoWidth and VideoHeight
    /// setters, reallocates _bitmapData, reinitialises the zoom control and rebuilds the GPU
    /// resources. Does nothing without an ROI control or after disposal.
    /// </summary>
    protected void ReinitializeVideoPaneBase(Cameras cameraType, int width, int height)
    {
        // InitialiseImageDisplay takes the same lock again; Monitor locks are re-entrant on the
        // same thread.
        lock (_imageUpdateLock)
        {
            if (_roiControlVM == null)
            {
                return;
            }

            if (_disposed)
            {
                return;
            }

            _roiControlVM.CameraType = cameraType;
            // The setters also update the scale, Width, Height and the zoom control.
            VideoWidth = width;
            VideoHeight = height;
            // Buffer holds one int per pixel, for example 656 by 494 gives 324064 entries.
            _videoSize = _videoWidth * _videoHeight;
            _bitmapData = new int[_videoSize];
            if (VideoZoomControlVM != null)
            {
                VideoZoomControlVM.ReinitializeVideoZoomPane(cameraType, width, height);
            }

            // GPU targets are rebuilt after the buffer so the sizes agree.
            InitialiseImageDisplay();

            //Force the next temperature value to be displayed
            _currentFrame = null;
        }
    }

    /// <summary>
    /// Draws _bitmapData into the main target (and the zoom target when needed), waits for the GPU
    /// to finish, then sets _dxImageReady for the render tick. noCopyFromSource redraws the bitmap
    /// already uploaded; forceUpdateZoomTarget redraws the zoom pane even when not zoomed.
    /// </summary>
    protected void UpdateVideoPane(bool noCopyFromSource = false, bool forceUpdateZoomTarget = false)
    {
        try
        {
            // Holding the lock keeps Dispose and InitialiseImageDisplay from replacing resources
            // mid-draw.
            lock (_imageUpdateLock)
            {
                if (_disposed)
                {
                    return;
                }

                // Update the zoom pane if we are zoomed or the update has been forced (~every 5 frames)
                _zoomRedrawCounter++;
                // Every fourth call forces a zoom pane update regardless of the caller's argument.
                if (_zoomRedrawCounter == 4)
                {
                    _zoomRedrawCounter = 0;
                    forceUpdateZoomTarget = true;
                }

                // Until InitialiseImageDisplay and ReinitializeVideoPaneBase have run there is
                // nothing to draw.
                if (_bitmapData == null ||
                    _fullImageD2DBitmap == null)
                {
                    return;
                }

                // Stride is width times 4 bytes, matching one int per pixel in _bitmapData.
                if (!noCopyFromSource)
                {
                    _fullImageD2DBitmap.CopyFromMemory(_bitmapData, _fullImageD2DBitmap.PixelSize.Width * 4);
                }

                // Main target drawing starts; it is closed by TryEndDraw below.
                _d2DRenderTargetMain.BeginDraw();

                // canvasSize is the destination, sourceSize the full frame, and zoomSize the part
                // of the frame drawn into the main target.
                var canvasSize = new RawRectangleF(0, 0, _mainImageSize.Width, _mainImageSize.Height);
                RawRectangleF zoomSize = new RawRectangleF();
                var sourceSize = new RawRectangleF(0, 0, _sourceImageSize.Width, _sourceImageSize.Height);

                // width and height are in double so the rotation arithmetic runs in floating
                // point.
                double width = _videoWidth;
                double height = _videoHeight;
                // Rotation in degrees converted to radians for the trigonometry below.
                var rotationAngle = _displaySettings.ImageRotation * (Math.PI / 180d);

                // When zoomed, the zoom rectangle from the display settings selects the part of
                // the source drawn; otherwise the whole source is used.
                if (_displaySettings.IsZoomed)
                {
                    zoomSize.Left = _displaySettings.ZoomX;
                    zoomSize.Right = (float)(zoomSize.Left + _displaySettings.ZoomWidth);
                    zoomSize.Top = _displaySettings.ZoomY;
                    zoomSize.Bottom = (float)(zoomSize.Top + _displaySettings.ZoomHeight);

                    // For a rotated view each zoom corner is shifted by half the rotated extent
                    // and rotated about the image centre, so the rectangle is expressed in source
                    // pixels; at 180 degrees a corner (x, y) maps to about (width minus x, height
                    // minus y).
                    if (_displaySettings.ImageRotation != 0d)
                    {
                        var cx = _videoWidth / 2;
                        var cy = _videoHeight / 2;

                        // Half extents of the rotated image along each axis, used as the origin
                        // shift.
                        var xdiff = Math.Abs(width * Math.Cos(rotationAngle) + height * Math.Sin(rotationAngle)) / 2;
                        var ydiff = Math.Abs((-width) * Math.Sin(rotationAngle) + height * Math.Cos(rotationAngle)) / 2;

                        PointF[] pts = new PointF[2];

                        // Top-left corner is moved relative to the rotated origin, then rotated
                        // and moved back to the centre.
                        var x = zoomSize.Left - xdiff;
                        var y = zoomSize.Top - ydiff;
                        pts[0].X = (float)(cx + (x * Math.Cos(rotationAngle) + y * Math.Sin(rotationAngle)));
                        pts[0].Y = (float)(cy + ((-x) * Math.Sin(rotationAngle) + y * Math.Cos(rotationAngle)));

                        x = zoomSize.Right - xdiff;
                        y = zoomSize.Bottom - ydiff;
                        pts[1].X = (float)(cx + (x * Math.Cos(rotationAngle) + y * Math.Sin(rotationAngle)));
                        pts[1].Y = (float)(cy + ((-x) * Math.Sin(rotationAngle) + y * Math.Cos(rotationAngle)));

                        // The rotated corners replace the rectangle's edges.
                        zoomSize.Left = pts[0].X;
                        zoomSize.Right = pts[1].X;
                        zoomSize.Top = pts[0].Y;
                        zoomSize.Bottom = pts[1].Y;
                    }

                    // Mirrors the rectangle horizontally, keeping its width: with width 640, Left
                    // 100 and Right 300, it becomes Left 340, Right 540.
                    if (((_displaySettings.ImageRotation == 0 || _displaySettings.ImageRotation == 180) && _displaySettings.IsYFlipped) ||
                        ((_displaySettings.ImageRotation == 90 || _displaySettings.ImageRotation == 270) && _displaySettings.IsXFlipped))
                    {
                        // The rectangle width is kept in t before Left is replaced.
                        var t = zoomSize.Right - zoomSize.Left;
                        zoomSize.Left = _videoWidth - zoomSize.Right;
                        zoomSize.Right = zoomSize.Left + t;
                    }

                    // Same mirroring vertically, keyed on the flip flag that maps to the vertical
                    // axis for the current rotation.
                    if (((_displaySettings.ImageRotation == 0 || _displaySettings.ImageRotation == 180) && _displaySettings.IsXFlipped) ||
                        ((_displaySettings.ImageRotation == 90 || _displaySettings.ImageRotation == 270) && _displaySettings.IsYFlipped))
                    {
                        var t = zoomSize.Bottom - zoomSize.Top;
                        zoomSize.Top = _videoHeight - zoomSize.Bottom;
                        zoomSize.Bottom = zoomSize.Top + t;
                    }
                }
                else
                {
                    // Unzoomed views draw the whole source.
                    zoomSize = sourceSize;
                }

                // Resize and paint to it
                _d2DRenderTargetMain.DrawBitmap(_fullImageD2DBitmap, canvasSize, 1.0f, BitmapInterpolationMode.NearestNeighbor, zoomSize);

                // Fade in the icon
                if (_iconFadeStopWatch.IsRunning)
                {
                    // Opacity stays clamped at 1 for the first 3 seconds, then falls linearly to 0
                    // at 5 seconds, for example 0.5 at 4 seconds.
                    var opacity = 1.0f - ((_iconFadeStopWatch.ElapsedMilliseconds - 3000) / 2000.0f);
                    if (opacity > 1)
                    {
                        opacity = 1;
                    }

                    if (opacity < 0)
                    {
                        opacity = 0;
                        _iconFadeStopWatch.Stop();
                    }

                    // Halved so the icon is drawn at no more than half opacity.
                    opacity /= 2;
                    // The icon is only drawn for the unrotated view.
                    if (_displaySettings.ImageRotation == 0)
                    {
                        _d2DRenderTargetMain.DrawBitmap(_deviceIconD2DBitmap, _dxDeviceIconDestSize, opacity, BitmapInterpolationMode.Linear);
                    }
                }

                // TryEndDraw reports failure through its result instead of throwing, which is
                // checked after the GPU wait.
                var tryEndDraw =
                        _d2DRenderTargetMain.TryEndDraw(out var _, out var _);

                // Draw zoom image if it has been updated
                if (_displaySettings.IsZoomed || forceUpdateZoomTarget)
                {
                    // The zoom target always draws the full source, not the zoomed part, through
                    // the shared bitmap.
                    _d2DRenderTargetZoom.BeginDraw();
                    _d2DRenderTargetZoom.DrawBitmap(_fullImageD2DBitmapZoomShared, _dxZoomImageSize, 1.0f, BitmapInterpolationMode.NearestNeighbor, sourceSize);
                    _d2DRenderTargetZoom.EndDraw();
                }

                // An event query lets the CPU wait until the GPU has completed the commands issued
                // so far.
                var queryDescription = new SharpDX.Direct3D11.QueryDescription()
                {
                    Flags = SharpDX.Direct3D11.QueryFlags.None,
                    Type = SharpDX.Direct3D11.QueryType.Event
                };

                // A new query is created and disposed on every draw.
                var query = new SharpDX.Direct3D11.Query(_dx3D11Device, queryDescription);

                // Flush submits the queued drawing before the event marker is placed.
                _dx3D11Device.ImmediateContext.Flush();

                // Marks the end of the submitted work; GetData reports true once it is reached.
                _dx3D11Device.ImmediateContext.End(query);
                var success = false;

                var loopCount = 0;
                // Polls up to 31 times: the first 6 polls spin, later ones sleep 1 ms between
                // attempts.
                while (!success)
                {
                    // A failed draw skips the wait entirely.
                    if (tryEndDraw.Failure)
                    {
                        break;
                    }

                    var d = _dx3D11Device.ImmediateContext.GetData(query);
                    success = d.Read<RawBool>();
                    d.Close();
                    d.Dispose();

                    // The pre-increment value is compared, so sleeping starts on the seventh poll
                    // and the loop stops once loopCount exceeds 30.
                    if (loopCount++ > 5)
                    {
                        Thread.Sleep(1);

                        if (loopCount > 30)
                        {
                            break;
                        }
                    }
                }

                query.Dispose();

                // On failure the image is not marked ready, and the device is flagged so the next
                // render tick rebuilds it.
                if (tryEndDraw.Failure)
                {
                    ErrorLogService.Error(GetType(), $"DirectX - Error drawing to device (Error code: {tryEndDraw.Code})");
                    _dxDeviceLost = true;

                    return;
                }

                // Final flush before the ready flag lets the render tick publish the image.
                _dx3D11Device.ImmediateContext.Flush();
                // Interlocked makes the flag visible to the UI thread, which swaps it back to 0.
                Interlocked.Exchange(ref _dxImageReady, 1);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Event handler called for each visual frame.
    /// </summary>
    private void CompositionTarget_Rendering(object sender, EventArgs e)
    {
        // Nothing is drawn before a derived class sets the display settings.
        if (_displaySettings == null)
        {
            return;
        }

        // Update the zoom if necessary (usually if this is first paint after
        // the shutters have be refreshed
        if (_displaySettings.ForceZoomRedraw | _iconFadeStopWatch.IsRunning | _dxForceFullRedraw)
        {
            // A full redraw recopies _bitmapData; zoom redraws and icon fades reuse the uploaded
            // bitmap. The zoom pane is always refreshed here.
            UpdateVideoPane(noCopyFromSource: !_dxForceFullRedraw, forceUpdateZoomTarget: true);
            _displaySettings.ForceZoomRedraw = false;
            _dxForceFullRedraw = false;
        }

        // A lost device is handled here on the UI thread: resources are rebuilt and the image
        // redrawn.
        if (_dxDeviceLost)
        {
            _dxDeviceLost = false;
            InitialiseImageDisplay();
            UpdateVideoPane();
        }

        // TryEnter skips publishing for this tick instead of blocking the UI thread while another
        // thread draws.
        if (Monitor.TryEnter(_imageUpdateLock))
        {
            // After disposal the lock is released and nothing is touched.
            if (_disposed)
            {
                Monitor.Exit(_imageUpdateLock);
                return;
            }

            try
            {
                // The ready flag is cleared atomically so each finished image is published once.
                if (Interlocked.Exchange(ref _dxImageReady, 0) == 1)
                {
                    if (_d2DRenderTargetMain != null)
                    {
                        // Update the main display
                        _d3DImageMain.Lock();
                        // Marking the whole main image dirty makes WPF present the shared surface.
                        _d3DImageMain.AddDirtyRect(_mainImageSize);
                        _d3DImageMain.Unlock();

                        // Update the shutter zoom display
                        if (_displaySettings.ShowZoomPanel)
                        {
                            // The zoom surface is only published while the zoom panel is shown.
                            _d3DImageZoom.Lock();
                            _d3DImageZoom.AddDirtyRect(_zoomImageSize);
                            _d3DImageZoom.Unlock();
                        }
                    }
                }
                else if (_currentFrame != null && _currentFrame.FrameRate > 25.0d && _d2DRenderTargetMain != null && _isPlaying)
                {
                    // Update the main display
                    _d3DImageMain.Lock();
                    // With no new image, playback above 25 frames per second still marks the main
                    // image dirty on every tick.
                    _d3DImageMain.AddDirtyRect(_mainImageSize);
                    _d3DImageMain.Unlock();
                }
            }
            catch
            {
            }
            finally
            {
                Monitor.Exit(_imageUpdateLock);
            }
        }
    }

    /// <summary>
    /// When WPF regains the front buffer (for example after the display device was lost), the zoom
    /// surface is reassigned as the back buffer.
    /// </summary>
    private void D3DImageZoom_IsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Skipped before the zoom resources have been built.
        if (_d3DImageZoom.IsFrontBufferAvailable && (_d2DRenderTargetZoom != null))
        {
            using (var imageSurface = _dx3D9TextureZoomImage.GetSurfaceLevel(0))
            {
                _d3DImageZoom.Lock();
                _d3DImageZoom.SetBackBuffer(D3DResourceType.IDirect3DSurface9, imageSurface.NativePointer, true);
                _d3DImageZoom.Unlock();
            }
        }
    }

    /// <summary>
    /// Same recovery for the main image surface.
    /// </summary>
    private void D3DImageMain_IsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_d3DImageMain.IsFrontBufferAvailable && (_d2DRenderTargetMain != null))
        {
            using (var imageSurface = _dx3D9TextureMainImage.GetSurfaceLevel(0))
            {
                _d3DImageMain.Lock();
                _d3DImageMain.SetBackBuffer(D3DResourceType.IDirect3DSurface9, imageSurface.NativePointer, true);
                _d3DImageMain.Unlock();
            }
        }
    }

    /// <summary>
    /// Sends the current zoom rectangle from the display settings to the zoom control.
    /// </summary>
    protected void RoiControlVM_ZoomDiagramChanged()
    {
        if (VideoZoomControlVM != null)
        {
            VideoZoomControlVM.OnZoomDiagramRectChanged(new System.Windows.Rect
            {
                X = _displaySettings.ZoomX,
                Y = _displaySettings.ZoomY,
                Width = _displaySettings.ZoomWidth,
                Height = _displaySettings.ZoomHeight
            });
        }
    }

    /// <summary>
    /// Reapplies each visibility flag named by the child control through this class's setter,
    /// reading the value from _displaySettings, so forwarding and change notification run.
    /// </summary>
    private void VideoControlVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "ShowPlayControls")
        {
            ShowPlayControls = _displaySettings.ShowPlayControls;
        }

        if (e.PropertyName == "ShowAnalysis")
        {
            ShowAnalysis = _displaySettings.ShowAnalysis;
        }

        if (e.PropertyName == "ShowPalettePanel")
        {
            ShowPalettePanel = _displaySettings.ShowPalettePanel;
        }

        if (e.PropertyName == "ShowRoiPanel")
        {
            ShowRoiPanel = _displaySettings.ShowRoiPanel;
        }

        if (e.PropertyName == "ShowZoomPanel")
        {
            ShowZoomPanel = _displaySettings.ShowZoomPanel;
        }

        if (e.PropertyName == "ShowFileInformationPanel")
        {
            ShowFileInformationPanel = _displaySettings.ShowFileInformationPanel;
        }

        if (e.PropertyName == "ShowHighLowMarks")
        {
            ShowHighLowMarks = _displaySettings.ShowHighLowMarks;
        }
    }

    /// <summary>
    /// Full-screen changes alter the VideoWidth and VideoHeight getters and the main target size,
    /// so bindings are refreshed and the GPU resources rebuilt.
    /// </summary>
    private void VideoZoomControlVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "ShowFullScreen")
        {
            RaisePropertyChanged("VideoHeight");
            RaisePropertyChanged("VideoWidth");
            InitialiseImageDisplay();
        }
    }

    #endregion Common Methods

    #region IDisposable

    /// <summary>
    /// Tears down in order: child view models, event subscriptions, then GPU objects under the
    /// lock. _disposed is set first so locked methods that run later return early.
    /// </summary>
    public override void Dispose()
    {
        // Set before anything is released, so UpdateVideoPane, InitialiseImageDisplay and the
        // render tick stop using resources.
        _disposed = true;

        if (_roiControlVM != null)
        {
            _roiControlVM.Dispose();
            _roiControlVM = null;
        }

        if (_rectangleRoiEditorControlVM != null)
        {
            _rectangleRoiEditorControlVM.Dispose();
            _rectangleRoiEditorControlVM = null;
        }

        if (_analysisGridControlVM != null)
        {
            _analysisGridControlVM.Dispose();
            _analysisGridControlVM = null;
        }

        // Handlers are removed before the child controls are disposed or dropped; the zoom control
        // is only unsubscribed, not disposed.
        if (_videoControlVM != null)
        {
            _videoControlVM.PropertyChanged -= VideoControlVM_PropertyChanged;
            _videoControlVM.Dispose();
            _videoControlVM = null;
        }

        if (_videoZoomControlVM != null)
        {
            _videoZoomControlVM.PropertyChanged -= VideoZoomControlVM_PropertyChanged;
        }

        // Removing the static render hook stops new ticks from reaching this instance.
        CompositionTarget.Rendering -= CompositionTarget_Rendering;

        // The lock waits for any draw in progress to finish before resources are released.
        lock (_imageUpdateLock)
        {
            _dwFactory?.Dispose();
            _txtFormatHScale?.Dispose();
            _fontBrush1?.Dispose();
            _fontBrush2?.Dispose();
            Interlocked.Decrement(ref _instanceCount);
            _d3DImageMain.IsFrontBufferAvailableChanged -= D3DImageMain_IsFrontBufferAvailableChanged;
            _d3DImageZoom.IsFrontBufferAvailableChanged -= D3DImageZoom_IsFrontBufferAvailableChanged;
            // Both D3DImages are locked while their back buffers are cleared, so WPF stops
            // referencing the surfaces before they are disposed.
            _d3DImageMain.Lock();
            _d3DImageZoom.Lock();
            _d3DImageMain.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
            _d3DImageZoom.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
            _d3DImageZoom.Unlock();
            _d3DImageMain.Unlock();

            _d3DImageMain = null;
            _d3DImageZoom = null;

            // Render targets, textures and bitmaps are released before the factory and devices
            // that created them.
            _d2DRenderTargetMain?.Dispose();
            _mainImageRenderTargetTexture2D?.Dispose();
            _dx3D9TextureMainImage?.Dispose();
            _fullImageD2DBitmap?.Dispose();
            _fullImageD2DBitmapZoomShared?.Dispose();
            _deviceIconD2DBitmap?.Dispose();
            _zoomImageRenderTargetTexture2D?.Dispose();
            _dx3D9TextureZoomImage?.Dispose();
            _d2DRenderTargetZoom?.Dispose();

            // Devices and factory are released last and their fields cleared.
            _d2DFactory?.Dispose();
            _dx3D11Device?.Dispose();
            _dx3D9DeviceEx?.Dispose();

            _d2DFactory = null;
            _dx3D11Device = null;
            _dx3D9DeviceEx = null;

            // Dropping the buffer and frame frees the large arrays even if the object stays
            // referenced.
            _bitmapData = null;
            _currentFrame = null;
        }

        // The base dispose runs after all rendering resources are gone.
        base.Dispose();
    }

    #endregion IDisposable
}
