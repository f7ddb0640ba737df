/*
 * Drives a live glass-furnace batch view. It subscribes to the video receiver for the batch
 * processor's device, colours each incoming frame with a palette, and after every frame copies
 * per-cell statistics from the batch processor into a grid of BatchDisplayCell items that the view
 * binds to. The processors, furnace settings, video service and tag store all come from the
 * service locator in the constructor, and most properties read straight through to the processors
 * or to the furnace and display settings. Processor and settings events mostly just raise
 * property-change notifications, so the view re-reads those pass-through getters. Dispose releases
 * the subscriptions and event hookups made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;
using Prism.Mvvm;
using CommonServiceLocator;
using DalneTec.Common.Imaging;
using DalneTec.UI.Wpf.Controls;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors.Applications.Glass;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.Glass;
using DalneTec.Common;
using DalneTec.Tags;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.UI.Wpf.Converters;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.ViewModels.Glass
{
    /// <summary>
    /// View model for one tile. It receives video frames through IVideoObserver and tag changes
    /// through ISlowObserver, and it persists display toggles by writing them into
    /// GlassDisplaySettings instead of keeping its own fields.
    /// </summary>
    public class GlassBatchControlViewModel : VideoControlViewModelBase, ITileView, ISlowObserver<Tag>, IVideoObserver
    {
        private GlassBatchProcessor _batchProcessor;
        private GlassFurnaceSettings _furnaceSettings;
        private GlassFlameProcessor _flameProcessor;
        private IDisposable _videoReceiver;
        private readonly VideoService _videoService;
        private ObservableCollection<BatchDisplayCell> _batchMatrix;
        /// <summary>
        /// The overlay bitmap last announced to the view; it is compared by reference with the
        /// processor's current bitmap to decide when to announce it again.
        /// </summary>
        private WriteableBitmap _overlayImage;
        private IDisposable _unsubscriber;
        private Tag _flameStatusTag;
        /// <summary>
        /// Identity of the flame status tag. The Tag object is looked up once in the constructor,
        /// and its value is read again on every last-frame-time update.
        /// </summary>
        private readonly TagId _flameStatusOnTagId = new TagId("GlassFlameProcessor", "FlameStatus");
        private readonly AppendTemperatureUnitConverter _appendUnitConverter = new AppendTemperatureUnitConverter();
        /// <summary>
        /// The units used for the wall temperature strings, kept in step with the display settings
        /// by DisplaySettings_DisplayUnitsChanged.
        /// </summary>
        private TemperatureUnits _displayUnits;
        private Color _flameProcessorStatusColor = Colors.Yellow;
        public Brush MatrixTextBrush { get; private set; } = Brushes.Black;
        private bool _isMaximized;

        /// <summary>
        /// Creates a video pane control view model
        /// </summary>
        /// <param name="viewId">This is a static/read-only key to identify the viewmodel instance, can be useful for resorting the display view</param>
        /// <param name="displayLiveSettings">The display settings for the view model</param>
        public GlassBatchControlViewModel(string viewId, GlassVideoDisplayControlSettings displayLiveSettings)
        {
            _viewId = viewId;
            // Must be assigned before the palette view model and the GlassDisplaySettings reads
            // below, because they all go through the DisplaySettings property.
            DisplaySettings = displayLiveSettings;

            // Fetched before UpdateBatchMatrix, which reads the row, column and cell layout from
            // these settings.
            _furnaceSettings = ServiceLocator.Current.GetInstance<GlassFurnaceSettings>();
            ru.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;
            ru.DisplaySettings.DisplayUnitsChanged += DisplaySettings_DisplayUnitsChanged;
            _displayUnits = ru.DisplaySettings.TemperatureUnits;
            PaletteControlVM = new PaletteControlViewModel(DisplaySettings.PaletteSettings, null);
            PaletteControlVM.SelectedPalette = 0; // grey scale, black to white
            PaletteControlVM.IsCalculatedImagePalette = true;
            PaletteControlVM.HideIsothermPanel = true;
            PaletteControlVM.PaletteChanged += PaletteViewModel_PaletteChanged;
            // Builds the initial cell grid so BatchMatrix is non-null before the first frame
            // arrives.
            UpdateBatchMatrix();

            _videoService = ServiceLocator.Current.GetInstance<VideoService>();
            _videoService.VideoServerChanged += VideoService_VideoServerChanged;

            _flameProcessor = ServiceLocator.Current.GetInstance<GlassFlameProcessor>();
            _batchProcessor = ServiceLocator.Current.GetInstance<GlassBatchProcessor>();
            if (_batchProcessor != null)
            {
                // Seeds the processor's overlay colour from the saved display settings.
                _batchProcessor.OverlayColorBatch = DisplaySettings.GlassDisplaySettings.OverlayColor;
            }

            // MatrixTextColor reads DisplaySettings, so the brush starts with the saved colour.
            MatrixTextBrush = new SolidColorBrush(MatrixTextColor);
            // Going through the SelectedTextSize setter also writes the same value back to
            // MatixTextFont by way of MatrixTextFont.
            SelectedTextSize = (TextSizeOptions)Enum.ToObject(typeof(TextSizeOptions), DisplaySettings.GlassDisplaySettings.MatixTextFont);

            DeviceName = GlassBatchProcessor.ProcessorName;
            _batchProcessor.BatchlineYPosChanged += _batchProcessor_YPosChanged;
            _batchProcessor.ReversalFrameNameChanged += _batchProcessor_ReversalFrameNameChanged;
            _flameProcessor.UpdateTimeToNextContinuousChanged += _flameProcessor_UpdateTimeToNextContinuousChanged;
            _batchProcessor.UpdateTimeFromLastFrameChanged += _batchProcessor_UpdateTimeFromLastFrameChanged;
            _batchProcessor.MarkerlinesUpdated += _batchProcessor_MarkerlinesUpdated;

            // Created hidden, with default settings and configuration.
            RoiControlVM = new RoiControlViewModel(new RoiSettings(), new RoiConfiguration(), null) { IsVisible = false };

            CameraType = Cameras.Glass;

            var tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            // Every tag change now reaches OnNext. The returned handle is released in Dispose to
            // end the subscription.
            _unsubscriber = tagStore.Subscribe(this);
            _flameStatusTag = tagStore.GetTag(_flameStatusOnTagId);
        }

        private void DisplaySettings_DisplayUnitsChanged(object sender, EventArgs e)
        {
            // Only the two wall temperature strings are converted to display units here, so they
            // are the only properties refreshed.
            _displayUnits = ru.DisplaySettings.TemperatureUnits;
            RaisePropertyChanged(nameof(MaxTempLeftWall));
            RaisePropertyChanged(nameof(MaxTempRightWall));
        }

        private void _batchProcessor_MarkerlinesUpdated()
        {
            RaisePropertyChanged(nameof(OutputTransformedHeight));
            RaisePropertyChanged(nameof(TargetBatchlineYpos));
            RaisePropertyChanged(nameof(MarkerYpos));
        }

        private void _batchProcessor_UpdateTimeFromLastFrameChanged()
        {
            // The flame indicator is refreshed on the batch processor's last-frame-time event, not
            // on a flame processor event.
            UpdateFlameStatus();
            RaisePropertyChanged(nameof(LastFrameTimeAlternating));
        }

        /// <summary>
        /// Sets the indicator green when the flame status tag reads true and red when it reads
        /// false. If the tag was not found, the colour stays at its initial yellow. Any exception
        /// while reading the tag leaves the colour unchanged.
        /// </summary>
        private void UpdateFlameStatus()
        {
            try
            {
                if (_flameStatusTag != null)
                {
                    bool flameStatus = _flameStatusTag.GetValue<bool>();
                    FlameProcessorStatusColor = flameStatus ? Colors.Green : Colors.Red;
                    RaisePropertyChanged(nameof(UpdateFlameStatus));
                }
            }
            catch (Exception)
            {
            }
        }

        private void _flameProcessor_UpdateTimeToNextContinuousChanged()
        {
            RaisePropertyChanged(nameof(NextFrameTimeContinuous));
        }

        private void _batchProcessor_ReversalFrameNameChanged()
        {
            RaisePropertyChanged(nameof(ReversalFrameName));
        }

        private void _batchProcessor_YPosChanged()
        {
            RaisePropertyChanged(nameof(OverlayImage));
            RaisePropertyChanged(nameof(BatchLineStartPoint));
            RaisePropertyChanged(nameof(BatchLineEndPoint));
            RaisePropertyChanged(nameof(ExceededBatchPercentage));
            RaisePropertyChanged(nameof(MaxTempLeftWallPos));
            RaisePropertyChanged(nameof(MaxTempRightWallPos));
            RaisePropertyChanged(nameof(MaxTempLeftWall));
            RaisePropertyChanged(nameof(MaxTempRightWall));
        }

        /// <summary>
        /// Reacts only to a change of the furnace settings: it fetches the settings and processor
        /// again, rebuilds the cell grid, and notifies every property derived from them. It does
        /// nothing once disposed.
        /// </summary>
        private void ApplicationSettings_SettingChanged(object sender, SettingChangedEventArgs e)
        {
            if (_disposed)
                return;

            if (e.SettingName == "GlassFurnaceSettings")
            {
                _furnaceSettings = ServiceLocator.Current.GetInstance<GlassFurnaceSettings>();
                _batchProcessor = ServiceLocator.Current.GetInstance<GlassBatchProcessor>();

                RaisePropertyChanged(nameof(BatchTransformY));
                RaisePropertyChanged(nameof(Rows));
                RaisePropertyChanged(nameof(Columns));
                RaisePropertyChanged(nameof(VideoWidth));
                RaisePropertyChanged(nameof(VideoHeight));

                UpdateBatchMatrix();
                RaisePropertyChanged(nameof(OutputTransformedHeight));
                RaisePropertyChanged(nameof(MarkerYpos));
                RaisePropertyChanged(nameof(TargetBatchlineYpos));
                RaisePropertyChanged(nameof(WarningPercentTargetline));
                RaisePropertyChanged(nameof(AlarmPercentTargetline));
                RaisePropertyChanged(nameof(IsAlternatingMode));
                RaisePropertyChanged(nameof(IsContinuousMode));
            }
        }

        public Color FlameProcessorStatusColor
        {
            get => _flameProcessorStatusColor;
            set
            {
                _flameProcessorStatusColor = value;
                RaisePropertyChanged(nameof(FlameProcessorStatusColor));
            }
        }

        public bool IsMaximized
        {
            get => _isMaximized;
            set
            {
                _isMaximized = value;
                RaisePropertyChanged(nameof(IsMaximized));
            }
        }
        public int Rows => _furnaceSettings.RowCount;
        public int Columns => _furnaceSettings.ColCount;
        public ObservableCollection<BatchDisplayCell> BatchMatrix { get => _batchMatrix; }

        public int BatchLinePercent => _furnaceSettings.BatchLinePercent;
        /// <summary>
        /// Formats the flame processor's seconds value as hours, two-digit minutes and two-digit
        /// seconds with localized suffixes; for example, 3725 seconds gives 1, 02 and 05.
        /// </summary>
        public string NextFrameTimeContinuous
        {
            get
            {
                TimeSpan time = TimeSpan.FromSeconds(_flameProcessor.NextFrameTimeContinuous);
                string timeStr = $"{time.Hours:D1}{StringResources.GlassBatch_ShortHours} : {time.Minutes:D2}{StringResources.GlassBatch_ShortMinutes} : {time.Seconds:D2}{StringResources.GlassBatch_ShortSeconds}";
                // Whole seconds are compared after truncation, so -0.5 becomes 0 and is still
                // shown as a time; only -1 or less gives the waiting text.
                if ((int)time.TotalSeconds < 0)
                    return "Waiting for frame";
                return timeStr;
            }
        }
        /// <summary>
        /// Same formatting as NextFrameTimeContinuous but without the negative check, so a negative
        /// value is formatted as it is.
        /// </summary>
        public string LastFrameTimeAlternating
        {
            get 
            {
                TimeSpan time = TimeSpan.FromSeconds(_batchProcessor.LastFrameTimeAlternating);
                return $"{time.Hours:D1}{StringResources.GlassBatch_ShortHours} : {time.Minutes:D2}{StringResources.GlassBatch_ShortMinutes} : {time.Seconds:D2}{StringResources.GlassBatch_ShortSeconds}";

            }        
        }
        public string ReversalFrameName => _batchProcessor.ReversalFrameName;
        /// <summary>
        /// This and the following Show toggles keep no local state; each one reads and writes
        /// GlassDisplaySettings directly, so a change persists with the display settings.
        /// </summary>
        public bool ShowBatchOverlay
        {
            get => DisplaySettings.GlassDisplaySettings.ShowBatchOverlay;
            set
            {
                DisplaySettings.GlassDisplaySettings.ShowBatchOverlay = value;
                RaisePropertyChanged(nameof(ShowBatchOverlay));
            }
        }
        public bool ShowBatchline
        {
            get => DisplaySettings.GlassDisplaySettings.ShowBatchline;
            set
            {
                DisplaySettings.GlassDisplaySettings.ShowBatchline = value;
                RaisePropertyChanged(nameof(ShowBatchline));
            }
        }
        public bool ShowMarkerline
        {
            get => DisplaySettings.GlassDisplaySettings.ShowMarkerline;
            set
            {
                DisplaySettings.GlassDisplaySettings.ShowMarkerline = value;
                RaisePropertyChanged(nameof(ShowMarkerline));
            }
        }
        public int WarningPercentTargetline => _furnaceSettings.WarningPercentTargetline;
        public int AlarmPercentTargetline => _furnaceSettings.AlarmPercentTargetline;
        /// <summary>
        /// The getter reads the processor. The setter pushes the colour to the processor, so that
        /// its overlay uses it, and also stores it in the display settings.
        /// </summary>
        public Color BatchOverlayColor
        {
            get => _batchProcessor.OverlayColorBatch;
            set
            {
                if (_batchProcessor != null)
                {
                    _batchProcessor.OverlayColorBatch = value;
                }
                DisplaySettings.GlassDisplaySettings.BatchOverlayColor = value;
                RaisePropertyChanged(nameof(BatchOverlayColor));
            }
        }
        public bool ShowMatrix
        {
            get => DisplaySettings.GlassDisplaySettings.ShowMatrix;
            set
            {
                DisplaySettings.GlassDisplaySettings.ShowMatrix = value;
                RaisePropertyChanged(nameof(ShowMatrix));
            }
        }
        public bool ShowBatchTable
        {
            get => DisplaySettings.GlassDisplaySettings.ShowBatchTable;
            set
            {
                DisplaySettings.GlassDisplaySettings.ShowBatchTable = value;
                RaisePropertyChanged(nameof(ShowBatchTable));
            }
        }
        public bool ShowBatchPercent
        {
            get => DisplaySettings.GlassDisplaySettings.ShowBatchPercent;
            set
            {
                DisplaySettings.GlassDisplaySettings.ShowBatchPercent = value;
                RaisePropertyChanged(nameof(ShowBatchPercent));
            }
        }
        public bool ShowFoamPercent
        {
            get => DisplaySettings.GlassDisplaySettings.ShowFoamPercent;
            set
            {
                DisplaySettings.GlassDisplaySettings.ShowFoamPercent = value;
                RaisePropertyChanged(nameof(ShowFoamPercent));
            }
        }
        public bool ShowMaxTemp
        {
            get => DisplaySettings.GlassDisplaySettings.ShowMaxTemp;
            set
            {
                DisplaySettings.GlassDisplaySettings.ShowMaxTemp = value;
                RaisePropertyChanged(nameof(ShowMaxTemp));
            }
        }
        public bool ShowMeanTemp
        {
            get => DisplaySettings.GlassDisplaySettings.ShowMeanTemp;
            set
            {
                DisplaySettings.GlassDisplaySettings.ShowMeanTemp = value;
                RaisePropertyChanged(nameof(ShowMeanTemp));
            }
        }
        public bool ShowMinTemp
        {
            get => DisplaySettings.GlassDisplaySettings.ShowMinTemp;
            set
            {
                DisplaySettings.GlassDisplaySettings.ShowMinTemp = value;
                RaisePropertyChanged(nameof(ShowMinTemp));
            }
        }
        public Color MatrixTextColor
        {
            get => DisplaySettings.GlassDisplaySettings.MatrixTextColor;
            set
            {
                DisplaySettings.GlassDisplaySettings.MatrixTextColor = value;
                // A new brush is made on each change because MatrixTextBrush is a separate bound
                // property; both properties are notified.
                MatrixTextBrush = new SolidColorBrush(value);
                RaisePropertyChanged(nameof(MatrixTextColor));
                RaisePropertyChanged(nameof(MatrixTextBrush));
            }
        }
        public int MatrixTextFont
        {
            get => DisplaySettings.GlassDisplaySettings.MatixTextFont;
            set
            {
                DisplaySettings.GlassDisplaySettings.MatixTextFont = value;
                RaisePropertyChanged(nameof(MatrixTextFont));
            }
        }

        public static int MarginSpaceForMarkerLabels => 130;

        public Point BatchLineStartPoint => _batchProcessor.StartPointBatchline;

        public Point BatchLineEndPoint => _batchProcessor.EndPointBatchline;

        public float ExceededBatchPercentage => _batchProcessor.ExceededBatchPercent;

        public WriteableBitmap OverlayImage => _batchProcessor.OverlayImage;
        public bool IsPlaying => true;

        /// <summary>
        /// Hides the base property with a typed view of the same base field. The as cast yields
        /// null if that field holds a different settings type.
        /// </summary>
        new private GlassVideoDisplayControlSettings DisplaySettings { get => _displaySettings as GlassVideoDisplayControlSettings; set => _displaySettings = value; }
        /// <summary>
        /// Gives -1 when the glass flows Away and 1 otherwise, so the view can mirror the batch
        /// display along Y.
        /// </summary>
        public int BatchTransformY => _furnaceSettings.FlowDirection == GlassFlowDirection.Away ? -1 : 1;
        public bool IsContinuousMode => _furnaceSettings.FlameMode == GlassFlameMode.Continuous;
        /// <summary>
        /// The complement of IsContinuousMode: any flame mode other than Continuous counts as
        /// alternating, so exactly one of the two is true.
        /// </summary>
        public bool IsAlternatingMode => _furnaceSettings.FlameMode != GlassFlameMode.Continuous;

        /// <summary>
        /// Builds a new list holding every TextSizeOptions value on each read, for the size picker.
        /// </summary>
        public List<TextSizeOptions> TextSizes => Enum.GetValues(typeof(TextSizeOptions)).Cast<TextSizeOptions>().ToList();

        private TextSizeOptions _selectedTextSize = TextSizeOptions.Medium;
        public TextSizeOptions SelectedTextSize
        {
            get => _selectedTextSize;
            set
            {
                _selectedTextSize = value;
                // Mirrors the choice into the persisted integer font setting by the enum's numeric
                // value.
                MatrixTextFont = (int)_selectedTextSize;
                RaisePropertyChanged(nameof(SelectedTextSize));
            }
        }

        public int OutputTransformedHeight => _batchProcessor.OutputImageHeight;
        public ObservableCollection<float> MarkerYpos => _batchProcessor.TransformedMarkerYpos;
        /// <summary>
        /// The cast to int drops the fraction before the value is widened back to float; for
        /// example, 123.7 becomes 123.
        /// </summary>
        public float TargetBatchlineYpos => (int)_batchProcessor.TransformedTargetBatchYPos;
        public int MaxTempLeftWallPos => _batchProcessor.MaxTempLeftWallPos;
        public int MaxTempRightWallPos => _batchProcessor.MaxTempRightWallPos;

        public string MaxTempLeftWall
        {
            get
            {
                // The converter is called with an empty string only to get the current unit
                // suffix.
                var appendUnit = _appendUnitConverter.Convert(string.Empty, null, null, null);
                // The processor's value is treated as Celsius and converted to the current display
                // units. MaxTempRightWall follows the same path.
                return TemperatureConverter.ConvertValue(_batchProcessor.MaxTempLeftWall, TemperatureUnits.C, _displayUnits).ToString() + appendUnit;
            }
        }
        public string MaxTempRightWall
        {
            get 
            {
                var appendUnit = _appendUnitConverter.Convert(string.Empty, null, null, null);
                return TemperatureConverter.ConvertValue(_batchProcessor.MaxTempRightWall, TemperatureUnits.C, _displayUnits).ToString() + appendUnit;
            }
        }

        /// <summary>
        /// Keeps at most one video subscription by disposing any previous one first. If the service
        /// has no receiver for DeviceName, _videoReceiver stays null and no frames arrive.
        /// </summary>
        private void SetVideoReceiver()
        {
            if (_videoReceiver != null)
            {
                _videoReceiver.Dispose();
                _videoReceiver = null;
            }
            VideoReceiver receiver = _videoService.GetVideoReceiver(DeviceName);
            if (receiver != null)
                _videoReceiver = receiver.SubscribeObserver(this);
        }

        #region Updating
        /// <summary>
        /// Handles one frame in order: resize the pane if needed, sync the overlay, store the
        /// frame, apply the palette, then redraw.
        /// </summary>
        private void UpdateVideoFrame(ImageFrame frame)
        {
            // A change in the frame's byte length means a resolution change, so the pane is
            // rebuilt with the frame's own width and height.
            if (_videoSize != frame.FrameData.Length)
            {
                // Invoke is synchronous, so the pane is rebuilt on the UI thread before this frame
                // is stored and drawn. Clearing the cached overlay forces it to be fetched again
                // below.
                Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        ReinitializeVideoPaneBase(CameraType, frame.MetaData.FrameWidth, frame.MetaData.FrameHeight);
                        _overlayImage = null;
                    }));
            }

            // When nothing is cached, the processor's bitmap is fetched and announced, along with
            // CurrentImage, once it exists.
            if (_overlayImage == null)
            {
                _overlayImage = OverlayImage;
                if (_overlayImage != null)
                {
                    RaisePropertyChanged(nameof(OverlayImage));
                    RaisePropertyChanged(nameof(CurrentImage));
                }
            }
            else if (_overlayImage != OverlayImage)
            {
                _overlayImage = null;
            }

            _currentFrame = frame;
            ApplyColorPalette(frame);
            UpdateVideoPane();
        }

        /// <summary>
        /// Copies the processor's per-cell statistics into the bound cells. A null result leaves
        /// that cell's previous values and colours in place.
        /// </summary>
        private void UpdateCellsFromProcessor()
        {
            int i = 0;
            int rows = _furnaceSettings.RowCount;
            int cols = _furnaceSettings.ColCount;
            // _batchMatrix may still hold the previous grid when settings change; cells beyond
            // the current collection are skipped until UpdateBatchMatrix rebuilds it.
            var matrix = _batchMatrix;
            int totalCells = rows * cols;

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    BatchResultsItem item = _batchProcessor.GetCellStats(r, c);
                    if (item != null)
                    {
                        // For Away flow the rows are written in reverse. With 3 rows and 4 columns
                        // (12 cells), row 0 maps to 8*1%12+c = 8+c, row 1 to 16%12+c = 4+c, and
                        // row 2 to 24%12+c = 0+c. Otherwise the running index i fills the cells
                        // row by row.
                        var itemPosition = _furnaceSettings.FlowDirection == GlassFlowDirection.Away
                            ? (totalCells - cols) * (r + 1) % totalCells + c
                            : i;

                        if (itemPosition < matrix.Count)
                            matrix[itemPosition].UpdateCell(item);
                    }
                    i++;
                }
                // Row statistics use the same reversal for Away flow, so the row number counts
                // from the opposite end.
                var rowNo = _furnaceSettings.FlowDirection == GlassFlowDirection.Away
                            ? rows - 1 - r
                            : r;
                BatchResultsItem rowItem = _batchProcessor.GetRowStats(rowNo);
            }

            for (int c = 0; c < _furnaceSettings.ColCount; c++)
            {
                BatchResultsItem colItem = _batchProcessor.GetColumnStats(c);
            }

            int[] leftWallTemps = _batchProcessor.LeftWallTemps;
            int[] rightWallTemps = _batchProcessor.RightWallTemps;
        }

        /// <summary>
        /// Replaces the bound collection with a new one, filled row by row. Each cell's ignored
        /// flag comes from the furnace settings' cell array, which must be at least Rows by Columns
        /// in size. Raising BatchMatrix makes bindings pick up the new instance.
        /// </summary>
        private void UpdateBatchMatrix()
        {
            BatchCell[,] cells = _furnaceSettings.BatchCells;
            _batchMatrix = new ObservableCollection<BatchDisplayCell>();
            int rows = _furnaceSettings.RowCount;
            int cols = _furnaceSettings.ColCount;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    _batchMatrix.Add(new BatchDisplayCell(cells[r, c].IsCellIgnored));
                }
            }
            RaisePropertyChanged(nameof(OutputTransformedHeight));
            RaisePropertyChanged(nameof(Rows));
            RaisePropertyChanged(nameof(Columns));
            RaisePropertyChanged(nameof(BatchMatrix));
        }

        /// <summary>
        /// Sizes the pane from the processor's image dimensions rather than from a frame, then
        /// subscribes to video again and announces the overlay.
        /// </summary>
        protected override void ReinitializeVideoPane(Cameras cameraType)
        {
            // System requested a video size indicating a resolution change
            ReinitializeVideoPaneBase(cameraType, _batchProcessor.ImageWidth, _batchProcessor.ImageHeight);
            SetVideoReceiver();
            RaisePropertyChanged(nameof(OverlayImage));
        }
        #endregion Updating

        #region Overrides
        /// <summary>
        /// Each access returns a new, empty configuration.
        /// </summary>
        public override RoiConfiguration RoiConfiguration => new RoiConfiguration();
        #endregion Overrides

        #region IVideoObserver
        /// <summary>
        /// The frame is handled first so the pane is sized before the cell grid is refreshed from
        /// the processor for the same frame.
        /// </summary>
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            UpdateVideoFrame(imageFrame);
            UpdateCellsFromProcessor();
        }
        #endregion IVideoObserver

        #region ISlowObserver<Tag>
        /// <summary>
        /// Ignores tags from other devices. A CameraType tag is parsed, and the assignment is made
        /// on the UI thread only when the type actually changed.
        /// </summary>
        public void OnNext(Tag tag)
        {
            if (DeviceName != tag.Id.DeviceName)
                return;

            if (tag.Id.TagName == "CameraType")
            {
                var cameraType = tag.GetValue<string>().ReadCameraType();
                if (cameraType != CameraType)
                {
                    Application.Current.Dispatcher.Invoke(() => CameraType = cameraType);
                }
            }
        }

        /// <summary>
        /// Errors and completion of the tag stream are ignored; the subscription stays in place
        /// until Dispose.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
        #endregion ISlowObserver<Tag>

        #region EventHandling
        private void PaletteViewModel_PaletteChanged(object sender, EventArgs e)
        {
            // Recolours the display when the user picks another palette.
            RefreshPalette();
        }

        private void VideoService_VideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            // Only a server change for this view's device triggers a new video subscription.
            if (e.Name == DeviceName)
                SetVideoReceiver();
        }
        #endregion EventHandling
        #region IDisposable overrides
        /// <summary>
        /// Runs once, guarded by _disposed. It ends the tag and video subscriptions, disposes the
        /// palette view model, and detaches every handler the constructor attached, so the
        /// long-lived services and processors no longer reference this instance. The base class is
        /// disposed last.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                if (_unsubscriber != null)
                {
                    _unsubscriber.Dispose();
                    _unsubscriber = null;
                }
                if (_videoReceiver != null)
                {
                    _videoReceiver.Dispose();
                    _videoReceiver = null;
                }
                if (PaletteControlVM != null)
                {
                    PaletteControlVM.PaletteChanged -= PaletteViewModel_PaletteChanged;
                    PaletteControlVM.Dispose();
                    PaletteControlVM = null;
                }
                _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
                ru.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;
                ru.DisplaySettings.DisplayUnitsChanged -= DisplaySettings_DisplayUnitsChanged;
                _batchProcessor.BatchlineYPosChanged -= _batchProcessor_YPosChanged;
                _batchProcessor.ReversalFrameNameChanged -= _batchProcessor_ReversalFrameNameChanged;
                _flameProcessor.UpdateTimeToNextContinuousChanged -= _flameProcessor_UpdateTimeToNextContinuousChanged;
                _batchProcessor.UpdateTimeFromLastFrameChanged -= _batchProcessor_UpdateTimeFromLastFrameChanged;
                _batchProcessor.MarkerlinesUpdated -= _batchProcessor_MarkerlinesUpdated;

                base.Dispose();
            }
        }
        #endregion IDisposable overrides
    }

    /// <summary>
    /// One bound cell of the batch grid. It holds rounded percentages and temperatures, and it
    /// picks border and background brushes from its alarm and warning flags.
    /// </summary>
    public class BatchDisplayCell : BindableBase
    {
        #region Properties
        /// <summary>
        /// Shared static brushes, so cells do not allocate their own.
        /// </summary>
        private static Brush NormalBgBrush = Brushes.Transparent;
        private static Brush NormalBorderBrush = Brushes.Transparent;
        private static Brush NotAlarmedBorderBrush = Brushes.Green;
        private static Brush WarnBgBrush = Brushes.Goldenrod;
        private static Brush WarnBorderBrush = Brushes.DarkOrange;
        private static Brush AlarmBgBrush = Brushes.Crimson;
        private static Brush AlarmBorderBrush = Brushes.Red;

        private bool _isCellIgnored;
        private bool _isBatchWarning;
        private bool _isBatchAlarm;
        private bool _isFoamWarning;
        private bool _isFoamAlarm;
        private int _batchPercent;
        private int _foamPercent;
        private double _maxTemp;
        private double _meanTemp;
        private double _minTemp;
        #endregion Properties

        #region Public Properties

        public Brush BorderBrush { get; private set; }

        public Brush BgBrush { get; private set; }        

        #endregion Public Properties

        #region Internal Properties
        /// <summary>
        /// Each flag setter recomputes the brushes immediately. The flag setters raise no change
        /// notification for the flag itself, only for the brushes.
        /// </summary>
        internal bool IsBatchWarning
        {
            get => _isBatchWarning;
            set
            {
                _isBatchWarning = value;
                SetAlarmStatus();
            }
        }
        internal bool IsBatchAlarm
        {
            get => _isBatchAlarm;
            set
            {
                _isBatchAlarm = value;
                SetAlarmStatus();
            }
        }
        internal bool IsFoamWarning
        {
            get => _isFoamWarning;
            set
            {
                _isFoamWarning = value;
                SetAlarmStatus();
            }
        }
        internal bool IsFoamAlarm
        {
            get => _isFoamAlarm;
            set
            {
                _isFoamAlarm = value;
                SetAlarmStatus();
            }
        }

        public int BatchPercent
        {
            get => _batchPercent;
            set
            {
                _batchPercent = value;
                RaisePropertyChanged(nameof(BatchPercent));
            }
        }
        public int FoamPercent
        {
            get => _foamPercent;
            set
            {
                _foamPercent = value;
                RaisePropertyChanged(nameof(FoamPercent));
            }
        }
        public double MaxTemp
        {
            get => _maxTemp;
            set
            {
                _maxTemp = value;
                RaisePropertyChanged(nameof(MaxTemp));
            }
        }
        public double MeanTemp
        {
            get => _meanTemp;
            set
            {
                _meanTemp = value;
                RaisePropertyChanged(nameof(MeanTemp));
            }
        }
        public double MinTemp
        {
            get => _minTemp;
            set
            {
                _minTemp = value;
                RaisePropertyChanged(nameof(MinTemp));
            }
        }

        #endregion Public Properties

        /// <summary>
        /// The four flag setters each call SetAlarmStatus, so the brushes are recomputed four times
        /// per update, and the final colour reflects all four flags.
        /// </summary>
        internal void UpdateCell(BatchResultsItem results)
        {
            // Math.Round with no mode rounds midpoints to even, so 42.5 gives 42 and 43.5 gives
            // 44.
            BatchPercent = (int)Math.Round(results.BatchPc, 0);
            FoamPercent = (int)Math.Round(results.FoamPc, 0);
            IsBatchAlarm = results.BatchAlarm;
            IsBatchWarning = results.BatchWarning;
            IsFoamAlarm = results.FoamAlarm;
            IsFoamWarning = results.FoamWarning;
            MaxTemp = results.Max;
            MeanTemp = results.Mean;
            MinTemp = results.Min;

        }

        /// <summary>
        /// The ignored flag is fixed for the cell's lifetime. Calling SetAlarmStatus here makes
        /// sure both brushes are set before any results arrive.
        /// </summary>
        public BatchDisplayCell(bool isCellIgnored)
        {
            _isCellIgnored = isCellIgnored;
            SetAlarmStatus();
        }

        /// <summary>
        /// Precedence, highest first: ignored, then any alarm, then any warning, then normal. For
        /// example, a foam alarm with a batch warning gives the alarm brushes, while an ignored
        /// cell stays transparent whatever its flags. A normal cell gets a green border on a
        /// transparent background.
        /// </summary>
        private void SetAlarmStatus()
        {
            if (_isCellIgnored)
            {
                BorderBrush = NormalBorderBrush;
                BgBrush = NormalBgBrush;
            }
            else if (_isBatchAlarm || _isFoamAlarm)
            {
                BorderBrush = AlarmBorderBrush;
                BgBrush = AlarmBgBrush;
            }
            else if (_isBatchWarning || _isFoamWarning)
            {
                BorderBrush = WarnBorderBrush;
                BgBrush = WarnBgBrush;
            }
            else
            {
                BorderBrush = NotAlarmedBorderBrush;
                BgBrush = NormalBgBrush;
            }
            RaisePropertyChanged(nameof(BorderBrush));
            RaisePropertyChanged(nameof(BgBrush));
        }
    }
}
