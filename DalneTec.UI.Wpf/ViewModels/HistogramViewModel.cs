/*
 * Drives a WPF histogram of pixel temperatures inside one region of interest on a chosen video
 * server, and publishes the share of pixels inside two user-defined temperature ranges as
 * percentage tags. Choosing a server sets the active server, loads its ROI list and subscribes to
 * its video. Each frame starts a background task unless one is still running. The task counts raw
 * pixel values into a 65536-slot bucket array, groups the buckets into at most 30 bars and appends
 * them to the chart series. Settings are loaded from ru.DisplaySettings by view id, edited as a
 * copy in a dialog and written back on dispose; bound collections and axes are changed through the
 * application dispatcher because the histogram work runs off the UI thread.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Tags;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading.Tasks;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Receives frames through OnVideoUpdate. All histogram state (buckets, pixel buffer, peak
    /// scale) lives in instance fields reused across frames, so only one update task may touch it
    /// at a time.
    /// </summary>
    public class HistogramViewModel : MessageViewModel, IVideoObserver
    {
      
        /// <summary>
        /// Combined with the view name, so each view instance owns its own pair of percentage tags;
        /// Dispose removes both again.
        /// </summary>
        private const string FIRST_CURSOR_TAG = "RangePercentage";
        private const string SECOND_CURSOR_TAG = "SecondRangePercentage";

        /// <summary>
        /// The bar cap bounds how many chart points are appended per frame. The bucket count equals
        /// the number of ushort values, so any raw pixel value indexes a valid bucket.
        /// </summary>
        private const int MAX_HISTOGRAM_BARS = 30;          // Max number of bars to display in the histogram
        private const int MAX_HISTOGRAM_BUCKETS = 65536;     // Total number of possible unique values

        private readonly string _viewID;

        private IDisposable _videoReceiver;

        private readonly VideoService _videoService;
        protected RegionOfInterest _activeRoi;
        private VideoServer _activeServer;
        private readonly TagStore _tagStore;
        private readonly TagId _cursorId;
        private readonly TagId _secondCursorId;

        /// <summary>
        /// When overridden to false, SetActiveServer leaves no active server, SelectedRoi takes its
        /// region straight from the selection, and IsConnectionLost stays false.
        /// </summary>
        virtual protected bool UsesVideoServerDataSource => true;
        public IDialogService SettingsDialog { get; set; }

        public IDialogService ExceptionWindowDialog { get; set; }

        /// <summary>
        /// Order matters here. Settings must be loaded before anything reads
        /// _histogramDisplaySettings, and VideoServers must be filled before SelectedServer looks
        /// up the saved host name in it.
        /// </summary>
        public HistogramViewModel(string viewId, string viewName)
        {
            _viewID = viewId;
            LoadSettings();

            _cursorId = new TagId(viewName, FIRST_CURSOR_TAG);
            _secondCursorId = new TagId(viewName, SECOND_CURSOR_TAG);

            _xAxisRange = new DoubleRange(0, 100);
            _yAxisRange = new DoubleRange(0, 100);
            _histogramDataSeries = new ObservableCollection<IRenderableSeriesViewModel>();

            _videoService = CommonServiceLocator.ServiceLocator.Current.GetInstance<VideoService>();
            _tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();

            SetDisplaySettings();

            VideoServers = new ObservableCollection<VideoServer>(
                    _videoService.VideoServers.Where(item => item.PubliclyVisible));

            ru.DisplaySettings.DisplayUnitsChanged += DisplaySettings_DisplayUnitsChanged;
            // Restores the saved host. If no visible server has that name the value is null and
            // the setter does nothing, so no server is active until
            // VideoService_VideoServerChanged selects one.
            SelectedServer = _videoServers.FirstOrDefault(item => item.Name == _histogramDisplaySettings.SelectedHost);
            _videoService.VideoServerChanged += VideoService_VideoServerChanged;

            // Each tag is registered with value 0 and limits 0 to 100, the range of the
            // percentages written by CursorPercentage and SecondCursorPercentage.
            _tagStore.AddTag(_cursorId, "Percentage of histogram within first range", 0d, 0d, 100d);
            _tagStore.GetTag(_cursorId).DataContext = TagDataContext.Percent;

            _tagStore.AddTag(_secondCursorId, "Percentage of histogram within second range", 0d, 0d, 100d);
            _tagStore.GetTag(_secondCursorId).DataContext = TagDataContext.Percent;

            DisplaySettingsCommand = new DelegateCommand(OnDisplaySettings);
            // Sets the X axis now, in addition to the queued call made by SetDisplaySettings
            // above.
            InitializeAxisValues();
        }

        #region Properties

        public ICommand DisplaySettingsCommand { get; private set; }

        public ObservableCollection<VideoServer> VideoServers
        {
            get => _videoServers;
            set
            {
                _videoServers = value;
                // With no servers there is nothing to pick ROIs from, so the ROI list is cleared.
                // Invoke blocks until the UI thread has done this, because the collection is bound
                // to the view.
                if (_videoServers.Count == 0) Application.Current.Dispatcher.Invoke(() => HistogramRois.Clear());
                RaisePropertyChanged("VideoServers");
            }
        }
        public VideoServer SelectedServer
        {
            get => _selectedServer;
            set
            {
                // Assigning null only stores the field; the active server, the video subscription
                // and the saved host are left as they were.
                _selectedServer = value;
                if (_selectedServer != null)
                {
                    // SetActiveServer must run first, because SetVideoReceiver subscribes to
                    // whatever _activeServer it leaves, which may be a fallback server rather than
                    // the one named.
                    SetActiveServer(_selectedServer.Name);
                    SetVideoReceiver();
                    _histogramDisplaySettings.SelectedHost = _selectedServer.Name;
                    RaisePropertyChanged("SelectedServer");
                }
            }
        }

        public ObservableCollection<RoiSelection> HistogramRois
        {
            get => _histogramRois;
            set
            {
                _histogramRois = value;
                RaisePropertyChanged("HistogramRois");
            }
        }

        public RoiSelection SelectedRoi
        {
            get => _selectedRoi;
            set
            {
                // Remove earlier series
                if (_activeRoi != null)
                {
                    // The series for the previous ROI is removed synchronously on the UI thread
                    // before the new selection is stored, so it is gone before the new ROI's
                    // series is looked for.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (_histogramDataSeries.Any(x => ((HistogramRenderableSeriesViewModel)x).Roi == _activeRoi))
                        {
                            _histogramDataSeries.Remove(_histogramDataSeries.FirstOrDefault(x => ((HistogramRenderableSeriesViewModel)x).Roi == _activeRoi));
                        }
                    });
                }
                _selectedRoi = value;
                RaisePropertyChanged("SelectedRoi");
                if (_selectedRoi != null)
                {
                    _histogramDisplaySettings.SelectedRoi = _selectedRoi.Id;
                    // Without a server data source the ROI comes from the selection itself. With
                    // one, the block below replaces it with the server's ROI object of the same
                    // Id, which is null if the server no longer lists it.
                    if (!UsesVideoServerDataSource) _activeRoi = _selectedRoi.RegionOfInterest;

                    if (_activeServer != null)
                    {
                        var serverRois = _activeServer.RoiConfiguration.Rois.ToList();
                        _activeRoi = serverRois.FirstOrDefault(x => x.Id == SelectedRoi.Id);
                        // Pushing the server's last frame gives an immediate histogram instead of
                        // waiting for the next frame. The series is only added later by the queued
                        // action below, so this update draws into whatever _histogramSeries refers
                        // to at that moment, or shows nothing if there is none.
                        var lastImageFrame = _activeServer.GetImageFrame();
                        if (lastImageFrame != null)
                        {
                            OnVideoUpdate(_activeServer.Name, lastImageFrame);
                        }
                    }
                    // Queued rather than invoked, so the setter returns without waiting for the UI
                    // thread.
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // Scales the Y axis to the ROI pixel count until the first completed
                        // update replaces its maximum with the percentage peak.
                        YAxisRange.SetMinMax(0, _activeRoi.Pixels.Length);

                        // If this is the first series, add it
                        if (!_histogramDataSeries.Any(x => ((HistogramRenderableSeriesViewModel)x).Roi == _activeRoi))
                        {
                            HistogramRenderableSeriesViewModel series = new HistogramRenderableSeriesViewModel(_activeRoi);

                            _histogramDataSeries.Add(series);

                            _histogramSeries = series;
                        }

                    }));
                }

            }
        }

        /// <summary>
        /// Stored in Celsius, since InitializeAxisValues converts it from C to the display units.
        /// Setting it queues an X axis refresh through SetDisplaySettings.
        /// </summary>
        public int HistogramMin
        {
            get => _histogramDisplaySettings.HistogramMin;
            set
            {
                _histogramDisplaySettings.HistogramMin = value;
                SetDisplaySettings();
            }
        }

        public int HistogramMax
        {
            get => _histogramDisplaySettings.HistogramMax;
            set
            {
                _histogramDisplaySettings.HistogramMax = value;
                SetDisplaySettings();
            }
        }

        public bool ShowCursor
        {
            get => _histogramDisplaySettings.ShowCursor;
            set
            {
                _histogramDisplaySettings.ShowCursor = value;
                RaisePropertyChanged("ShowCursor");
            }
        }

        /// <summary>
        /// Two-element arrays: index 0 is the first range and index 1 the second.
        /// UpdateHistogramTask converts each bound from Celsius to a deciKelvin bucket index.
        /// </summary>
        public int[] CursorMin
        {
            get => _histogramDisplaySettings.CursorMin;
            set
            {
                _histogramDisplaySettings.CursorMin = value;
                RaisePropertyChanged("CursorMin");
            }
        }

        public int[] CursorMax
        {
            get => _histogramDisplaySettings.CursorMax;
            set
            {
                _histogramDisplaySettings.CursorMax = value;
                RaisePropertyChanged("CursorMax");
            }
        }

        /// <summary>
        /// Builds new brushes on every read from the two stored colours at alpha 128, so the
        /// markers are half transparent. Bindings only pick up new colours when a MarkerColor
        /// change is raised.
        /// </summary>
        public Brush[] MarkerColor
        {
            get
            {
                var EditorColor1 = _histogramDisplaySettings.MarkerColor[0];
                var EditorColor2 = _histogramDisplaySettings.MarkerColor[1];
                Brush[] colors =
                {
                    new SolidColorBrush(Color.FromArgb(128, EditorColor1.R, EditorColor1.G, EditorColor1.B)),
                    new SolidColorBrush(Color.FromArgb(128, EditorColor2.R, EditorColor2.G, EditorColor2.B))

                };
                foreach (var color in colors)
                {
                    // Frozen brushes are read-only and can be used by WPF from any thread.
                    color.Freeze();
                }
                return colors;
            }       
        }

        /// <summary>
        /// Also pushes the value into the first range tag, so tag readers see each update. It is
        /// set from the update task, not the UI thread.
        /// </summary>
        public double CursorPercentage
        {
            get => _cursorPercentage;
            set
            {
                _cursorPercentage = value;
                _tagStore?.UpdateTag(_cursorId, _cursorPercentage);
                RaisePropertyChanged("CursorPercentage");
            }
        }

        public int MaxHistogramData
        {
            get => _maxHistogramData;
            set
            {
                _maxHistogramData = value;
                RaisePropertyChanged(nameof(MaxHistogramData));
            }
        }
        /// <summary>
        /// True only when this class reads from a video server and either the server or the ROI is
        /// missing. It has no backing field, so callers raise its change notification after
        /// changing either.
        /// </summary>
        public bool IsConnectionLost => (_selectedServer == null || _selectedRoi == null) && UsesVideoServerDataSource;

        #endregion

#region ChartProperties

        public DoubleRange XAxisRange
        {
            get => _xAxisRange;
            set
            {
                _xAxisRange = value;
                RaisePropertyChanged(nameof(XAxisRange));
            }
        }

        public DoubleRange YAxisRange
        {
            get => _yAxisRange;
            set
            {
                _yAxisRange = value;
                RaisePropertyChanged(nameof(YAxisRange));
            }
        }

        private readonly IViewportManager _viewportManager = new DefaultViewportManager();
        public IViewportManager ViewportManager => _viewportManager;

        private readonly ObservableCollection<IRenderableSeriesViewModel> _histogramDataSeries;
        public ObservableCollection<IRenderableSeriesViewModel> HistogramDataSeries => _histogramDataSeries;

        public bool ShowFirstCursor
        {
            get => _histogramDisplaySettings.ShowFirstCursor;
            set
            {
                _histogramDisplaySettings.ShowFirstCursor = value;
                RaisePropertyChanged("ShowFirstCursor");
            }
        }

        public bool ShowSecondCursor
        {
            get => _histogramDisplaySettings.ShowSecondCursor;
            set
            {
                _histogramDisplaySettings.ShowSecondCursor = value;
                RaisePropertyChanged("ShowSecondCursor");
            }
        }

        public double SecondCursorPercentage
        {
            get => _secondCursorPercentage;
            set
            {
                _secondCursorPercentage = value;
                _tagStore?.UpdateTag(_secondCursorId, _secondCursorPercentage);
                RaisePropertyChanged("SecondCursorPercentage");
            }
        }

        public int PercentageLabelFontSize
        {
            get => _histogramDisplaySettings.PercentageLabelFontSize;
            set
            {
                _histogramDisplaySettings.PercentageLabelFontSize = value;
                RaisePropertyChanged(nameof(PercentageLabelFontSize));
            }
        }

        public bool ShowAnotherAxis
        {
            get => showAnotherAxis;
            set
            { 
                showAnotherAxis = value;
            }    
        }

        public bool ShowSettings
        {
            get => _showSettings;
            set
            {
                _showSettings = value;
                RaisePropertyChanged(nameof(ShowSettings));
            }
        }

        public bool ShowDataSource
        {
            get => _showDataSource;
            set
            {
                _showDataSource = value;
                RaisePropertyChanged(nameof(ShowDataSource));
            }
        }
        #endregion

        /// <summary>
        /// A rename keeps the current selection and only updates the display name. Any other change
        /// type rebuilds the ROI list through LoadRoiConfiguration, which reselects the saved ROI.
        /// Errors are logged rather than thrown back to the event source.
        /// </summary>
        private void RoiConfiguration_RoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {
            try
            {
                if (e.RoiChangeType == RoiChangeType.Change)
                {
                    var roiSelection = _histogramRois.FirstOrDefault(x => x.Id == e.Roi.Id);
                    if (roiSelection != null && roiSelection.DisplayName != e.Roi.DisplayName)
                        roiSelection.DisplayName = e.Roi.DisplayName;
                }
                else LoadRoiConfiguration();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in RoiConfigurationChangedEvent Handler", ex, nameof(RoiConfiguration_RoiConfigurationChanged));
            }
        }

        #region EVENT HANDLING
        /// <summary>
        /// Stored values stay in Celsius; raising these notifications makes bound views read them
        /// again after the unit change.
        /// </summary>
        private void DisplaySettings_DisplayUnitsChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(HistogramMin));
            RaisePropertyChanged(nameof(HistogramMax));
            RaisePropertyChanged(nameof(CursorMin));
            RaisePropertyChanged(nameof(CursorMax));
        }

        /// <summary>
        /// For the selected server this reconnects. The active server is only replaced when its
        /// name differs, but the video receiver is always renewed.
        /// </summary>
        private void VideoService_VideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            if (_selectedServer != null && e.Name == _selectedServer.Name)
            {
                if (_activeServer == null || _activeServer.Name != _selectedServer.Name)
                {
                    SetActiveServer(_selectedServer.Name);
                }
                SetVideoReceiver();
            }
            // The visible server list is rebuilt on every change event, whichever server the event
            // names.
            VideoServers = new ObservableCollection<VideoServer>(
                    _videoService.VideoServers.Where(item => item.PubliclyVisible));
            // If nothing is selected yet and the changed server is the saved host, it is selected
            // now, which runs the full setter path.
            if (_selectedServer == null && _histogramDisplaySettings.SelectedHost == e.Name)
                SelectedServer = _videoServers.FirstOrDefault(item => item.Name == e.Name);

            RaisePropertyChanged("SelectedServer");
            RaisePropertyChanged("SelectedRoi");
        }

        /// <summary>
        /// Ignores frames until both a selection and a resolved active ROI exist; serverName is not
        /// used.
        /// </summary>
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            if (_selectedRoi == null) return;
            if (_activeRoi == null) return;

            StartHistogramUpdate(imageFrame);
        }

        Task _updateTask;
        /// <summary>
        /// Drops a frame while the previous update task is still running, so at most one task uses
        /// the shared buffers at a time. The buffer lock is taken only for frames that are
        /// processed, and the task's finally block releases it.
        /// </summary>
        protected void StartHistogramUpdate(ImageFrame imageFrame)
        {
            if (_updateTask == null || _updateTask.IsCompleted)
            {
                // Taken here, before the task starts, so the frame's buffers stay valid while the
                // task reads them.
                int imageLockId = imageFrame.LockBuffers();

                _updateTask = new Task(() => UpdateHistogramTask(imageFrame, imageLockId));
                _updateTask.Start();

            }
        }

        #endregion

        #region Implement IDisposable interface

        private bool _disposed;

        /// <summary>
        /// Runs once; the flag makes repeated calls do nothing.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                if (_videoReceiver != null)
                {
                    _videoReceiver.Dispose();
                    _videoReceiver = null;
                }

                UnregisterEvents();

                // Writes the current settings under the view id, the same key LoadSettings reads,
                // so the next view created with this id restores them.
                ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewID, _histogramDisplaySettings.AsString()));
                // Re-assigns the same object through its property setter.
                ru.DisplaySettings = ru.DisplaySettings;

                // Removes the two percentage tags added in the constructor.
                _tagStore.RemoveTag(_cursorId);
                _tagStore.RemoveTag(_secondCursorId);

                base.Dispose();
            }
        }
        #endregion

        #region Member functions

        /// <summary>
        /// Shared by all update tasks, which is workable because StartHistogramUpdate only starts a
        /// task after the previous one has completed.
        /// </summary>
        private readonly FrameProcessPipeline _frameProcessor = new FrameProcessPipeline();
        // Using an array instead of a List<SizeValue> results in about 1.5ms updates instead of 11ms
        readonly int[] _histogramBuckets = new int[MAX_HISTOGRAM_BUCKETS];

        /// <summary>
        /// Saves the current settings under the view id without tearing anything down, unlike
        /// Dispose.
        /// </summary>
        internal void UpdateControlSetting()
        {
            if (ru != null)
                ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewID, _histogramDisplaySettings.AsString()));
        }

        /// <summary>
        /// Reused between frames and reallocated only when the ROI pixel count changes.
        /// </summary>
        ushort[] _roiPixelBfr;
        /// <summary>
        /// Chart Y maximum in percent, starting at 100. It grows at once to fit the tallest bar and
        /// decays over time; the stopwatch measures the time since the previous update.
        /// </summary>
        private float _yPeak = 100f;
        private readonly Stopwatch _scaleDecaySw = Stopwatch.StartNew();
        /// <summary>
        /// Runs on a background task for one frame. It builds the full bucket histogram of the
        /// ROI's pixel values, totals the valid pixels, groups the buckets between the scale limits
        /// into bars, computes both range percentages and appends the bars to the chart series. The
        /// finally block releases the frame lock taken by StartHistogramUpdate on every path,
        /// including early returns and exceptions.
        /// </summary>
        private unsafe void UpdateHistogramTask(ImageFrame imageFrame, int lockId)
        {
            GCHandle histogramBucketHandle = default(GCHandle);
            GCHandle roiPixelHandle = default(GCHandle);
            try
            {
                // The ROI can be cleared between scheduling and running; the lock is still
                // released by finally.
                if (_activeRoi == null) return;
                TemperatureUnits tempUnits = ru.DisplaySettings.TemperatureUnits;
                double scaleMinDispUnits;
                double scaleMaxDispUnits;

                if(_roiPixelBfr == null || _roiPixelBfr.Length != _activeRoi.Pixels.Length)
                {
                    _roiPixelBfr = new ushort[_activeRoi.Pixels.Length];
                }
                // Fills _roiPixelBfr with one value per ROI pixel, taken from the frame's
                // integrated raw values.
                _frameProcessor.ProcessRoi(_activeRoi, imageFrame.FrameData.IntegratedRawValues, false, _roiPixelBfr);
                Array.Clear(_histogramBuckets);

                // Both arrays are pinned so the raw pointers below stay valid while the garbage
                // collector runs; the handles are freed in finally.
                histogramBucketHandle = GCHandle.Alloc(_histogramBuckets, GCHandleType.Pinned);
                roiPixelHandle = GCHandle.Alloc(_roiPixelBfr, GCHandleType.Pinned);
                ushort* pixelsTemps = (ushort*)roiPixelHandle.AddrOfPinnedObject();
                int* temperatures = (int*)histogramBucketHandle.AddrOfPinnedObject();
                int pixelCount = _roiPixelBfr.Length;
                int allTemperatures = 0;

                // Counts each pixel into the bucket of its raw value. Later code indexes these
                // buckets with deciKelvin values, so a pixel value is read as a temperature in
                // deciKelvin.
                for (int i = 0; i < pixelCount; ++i)
                {
                    ++temperatures[pixelsTemps[i]];
                }
                // A raw value of 0 is not a temperature, so its count is discarded before the
                // total and the cursor sums use the buckets.
                temperatures[0] = 0;

                // This unrolls the loop into something faster by reducing how many times the loop needs to process a bounds check

                Vector128<int> sum4 = Vector128.Create(0);
                var tempSpan = temperatures;
                // Sums all 65536 buckets four ints at a time. It relies on MAX_HISTOGRAM_BUCKETS
                // being a multiple of 4 and on the buffer being pinned. Bucket 0 was zeroed just
                // before, so the total counts only valid pixels.
                for (int i = MAX_HISTOGRAM_BUCKETS / 4; i > 0; --i)
                {
                    // These Sse2 calls need SSE2 hardware support. Where it is missing they throw,
                    // and the catch below logs a warning.
                    var t4 = Sse2.LoadVector128(tempSpan);
                    sum4 = Sse2.Add(sum4, t4);
                    tempSpan += 4;
                }
                allTemperatures = sum4.GetElement(0) + sum4.GetElement(1) + sum4.GetElement(2) + sum4.GetElement(3);

                // Initialize the user defined scale values from the user settings
                scaleMinDispUnits = (int)TemperatureConverter.ConvertValue((double)_activeRoi.MetaData.MinTempC,
                                                                TemperatureUnits.C, tempUnits);
                // Both scale limits are truncated to whole display units by the int cast; for
                // example, 98.6 becomes 98.
                scaleMaxDispUnits = (int)TemperatureConverter.ConvertValue((double)_activeRoi.MetaData.MaxTempC,
                                                                TemperatureUnits.C, tempUnits);
                // k is the first bucket of the bar range and maxBucket its end, both in
                // deciKelvin. By default they come from the ROI metadata's temperature limits.
                int k = TemperatureConverter.ConvertCelsiusToDeciKelvin(_activeRoi.MetaData.MinTempC);
                int maxBucket = TemperatureConverter.ConvertCelsiusToDeciKelvin(_activeRoi.MetaData.MaxTempC);

                // With auto scaling off, the user's HistogramMin and HistogramMax replace both the
                // display-unit limits and the bucket range.
                if (!_histogramDisplaySettings.AutoScaleX)
                {
                    scaleMinDispUnits = (int)TemperatureConverter.ConvertValue((double)_histogramDisplaySettings.HistogramMin,
                                                                                TemperatureUnits.C, tempUnits);
                    scaleMaxDispUnits = (int)TemperatureConverter.ConvertValue((double)_histogramDisplaySettings.HistogramMax,
                                                                                TemperatureUnits.C, tempUnits);
                    k = TemperatureConverter.ConvertCelsiusToDeciKelvin(_histogramDisplaySettings.HistogramMin);
                    maxBucket = TemperatureConverter.ConvertCelsiusToDeciKelvin(_histogramDisplaySettings.HistogramMax);
                }

                // Calculate cursor position values
                int bucket1Low = TemperatureConverter.ConvertCelsiusToDeciKelvin(CursorMin[0]);
                if (bucket1Low < 1) bucket1Low = 1;    // Bucket 0 is not used (not a valid temperature)
                // The high bounds are exclusive: each range is summed over buckets low up to but
                // not including high.
                int bucket1High = TemperatureConverter.ConvertCelsiusToDeciKelvin(CursorMax[0]);
                int bucket2Low = TemperatureConverter.ConvertCelsiusToDeciKelvin(CursorMin[1]);
                if (bucket2Low < 1) bucket2Low = 1;    // Bucket 0 is not used (not a valid temperature)
                int bucket2High = TemperatureConverter.ConvertCelsiusToDeciKelvin(CursorMax[1]);

                // No series exists until SelectedRoi's queued action adds one. Until then the
                // counts are computed but nothing is shown and the percentages are not updated.
                if (_histogramSeries == null) return;

                XyDataSeries<float, float> dataseries = _histogramSeries.DataSeries as XyDataSeries<float, float>;

                if (dataseries == null) return;
                using (dataseries.SuspendUpdates())
                {
                    // Keep XYDataSeries updates to a single cost event
                    dataseries.Clear();

                    // Holds one (display-unit x, pixel count) pair per bar until the total is
                    // known and the counts can become percentages.
                    List<Tuple<float,float>> res = new List<Tuple<float,float>>();

                    // To increase display performance we need to calculate a bucket number
                    // based on pixel width since anything more accurate than a pixel results in the
                    // the user not being able to discern any difference, but the calculations and graphing
                    // is way slower than needed
                    int histogramBars = (int)Math.Min(scaleMaxDispUnits - scaleMinDispUnits + 1, MAX_HISTOGRAM_BARS);

                    // Determine bucket value every display unit value for the bucket in deciKelvin
                    float bucketTemperatureWidth = (float)(maxBucket - k) / (float)histogramBars;

                    // Reduce the number of buckets to next whole number value if the widthStep value is too small
                    while (bucketTemperatureWidth < 1)
                    {
                        // Example: a bucket range of 10 over 21 bars gives a width of 0.48, so the
                        // bars drop to 10, where the width reaches 1.0. The loop stops at a single
                        // bar even if the width is still below 1.
                        histogramBars--;
                        bucketTemperatureWidth = (float)(maxBucket - k) / (float)histogramBars;
                        if (histogramBars == 1) break;
                    }

                    // Calculate the width of the display unit range
                    float displayUnitWidth = (float)(scaleMaxDispUnits - scaleMinDispUnits) / histogramBars;

                    // Split the bucketTemperatureWidth into two floats, a float value and a integer value that are added each loop for
                    // the number of pixels that will be used in procesing
                    int integerBucketWidth = (int)(bucketTemperatureWidth);
                    // Example: a scale of 20 to 40 display units gives min(21, 30) = 21 bars. If
                    // the bucket range is 200, the width is 9.52, so each bar takes 9 buckets and
                    // 0.52 is carried in roundingError; a bar takes 10 buckets whenever the carry
                    // reaches a whole number.
                    float floatBucketWidth = bucketTemperatureWidth - integerBucketWidth;
                    float roundingError = 0.0f;
                    float displayUnitValue = (float)scaleMinDispUnits;
                    int i = 0;
                    for (int j = 0; j < histogramBars; j++)  // histogramBars is the # of lines to display
                    {
                        // Trace for width 9.52: bar 0 uses 9 buckets and carries 0.52, bar 1 uses
                        // 9 and carries 1.04, bar 2 uses 10 and carries 0.56. The widths add up to
                        // about the whole range without ever summing a fractional bucket.
                        int roundedBucketError = (int)(roundingError);
                        int temperatureBucketWidth = integerBucketWidth + roundedBucketError;
                        roundingError -= roundedBucketError;
                        roundingError += floatBucketWidth;
                        int bucketPixelCount = 0;
                        for (int q = 0; q < temperatureBucketWidth; q++)  // sums up the # of pixels in temperatureBucketWidth range
                        {
                            // i runs on across bars from offset k, so each bucket in the range is
                            // counted in one bar only.
                            int bucketTemperatures = temperatures[i + k];
                            bucketPixelCount += bucketTemperatures;
                            i++;
                        }
                        // The bar's x is its left edge in display units: the scale minimum plus j
                        // bar widths, e.g. 20 + 0.952 * 3 ≈ 22.86 for 20 to 40 over 21 bars.
                        float deciKelvinValue = displayUnitValue + (displayUnitWidth * j);   // displayUnitWidth is the # of display units per bucket

                        res.Add(new Tuple<float, float>(deciKelvinValue, bucketPixelCount));
                    }

                    // Each enabled range sums whole buckets over all pixels, independent of the
                    // bar scale, so a range outside the chart still gets its percentage; a
                    // disabled range stays 0.
                    float yOffset = 0.0f;
                    if (_histogramDisplaySettings.ShowFirstCursor)
                    {
                        for (int iii = bucket1Low; iii < bucket1High; iii++) yOffset += temperatures[iii];
                    }
                    float yOffsetTwo = 0.0f;
                    if(_histogramDisplaySettings.ShowSecondCursor)
                    {
                        for (int iii = bucket2Low; iii < bucket2High; iii++) yOffsetTwo += temperatures[iii];
                    }

                    // If the frame is too hot, the scale was growing fast then being brought back quickly 
                    // due to smoothing. Instead, if the value is too low allow it to decay slowly if the value is
                    // the opposite
                    _yPeak *= 1f - 0.05f * ((float)_scaleDecaySw.ElapsedMilliseconds / 300f);
                    // Example: after 300 ms the peak shrinks by 5 percent, after 600 ms by 10
                    // percent. Restarting the stopwatch makes the next decay depend only on the
                    // time since this update.
                    _scaleDecaySw.Restart();
                    if (_yPeak < 10f)
                        _yPeak = 10f; // 10 is the minimum scale for the bars allowed
                    // With no valid pixels the percentages would divide by zero, so the else
                    // branch shows empty bars and zero percentages.
                    if (allTemperatures > 0)
                    {
                        // Example: 300 pixels inside the first range out of 1200 valid pixels
                        // gives 25.00.
                        double pct1 = Math.Round(100.0 * yOffset / allTemperatures, 2);
                        if(_histogramDisplaySettings.IsAverageFrameRange && pct1 > 0)
                        {
                            // Running average over AverageFrameRangeCount frames: with a count of
                            // 5, an old value of 40 and a new 50, the result is (50 + 4 * 40) / 5
                            // = 42. A reading of 0 skips averaging and sets the value to 0.
                            CursorPercentage = Math.Round((pct1 + (_histogramDisplaySettings.AverageFrameRangeCount - 1) * _cursorPercentage) / _histogramDisplaySettings.AverageFrameRangeCount, 2);
                        }
                        else
                        {
                            CursorPercentage = pct1;
                        }
                        double pct2 = Math.Round(100.0 * yOffsetTwo / allTemperatures, 2);
                        if (_histogramDisplaySettings.IsAverageFrameRange && pct2 > 0)
                        {
                            SecondCursorPercentage = Math.Round((pct2 + (_histogramDisplaySettings.AverageFrameRangeCount - 1) * _secondCursorPercentage) / _histogramDisplaySettings.AverageFrameRangeCount, 2);
                        }
                        else
                        {
                            SecondCursorPercentage = pct2;
                        }

                        // Bars are appended as a percent of all valid pixels. The peak is raised
                        // to 10 above any bar that would reach it, so a 35 percent bar sets it to
                        // at least 45.
                        for (int n = 0; n < res.Count; ++n)
                        {
                            float prc = 100.0f * res[n].Item2 / allTemperatures;
                            dataseries.Append( res[n].Item1, prc);

                            if (prc + 10 > _yPeak)
                                _yPeak = prc + 10;
                        }
                    }
                    else
                    {
                        CursorPercentage = 0.0;
                        SecondCursorPercentage = 0.0;

                        for (int n = 0; n < res.Count; ++n)
                        {
                            dataseries.Append(res[n].Item1, 0.0f);
                        }
                    }
                }
                // Axis changes need the dispatcher, so they are skipped when there is no current
                // Application.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (_histogramDisplaySettings.AutoScaleX)
                        {
                            XAxisRange.SetMinMax(scaleMinDispUnits, scaleMaxDispUnits);
                        }
                        // Adding 0.5 before the int cast rounds the peak to the nearest whole
                        // percent; 45.6 becomes 46.
                        MaxHistogramData = (int)(0.5f + _yPeak);
                        YAxisRange.Max = MaxHistogramData;
                    }));
                }

                return;
            }
            catch
            {
                // Any failure is logged as a warning and the frame is dropped; the next frame
                // starts a fresh task.
                ErrorLogService.Warn(GetType(), "Unable to update histogram", nameof(UpdateHistogramTask));
            }
            finally
            {
                if (roiPixelHandle.IsAllocated) roiPixelHandle.Free();
                if (histogramBucketHandle.IsAllocated) histogramBucketHandle.Free();
                imageFrame.ReleaseLock(lockId);
            }
        }

        /// <summary>
        /// Converts the stored Celsius limits to the current display units, truncates them to whole
        /// numbers and changes XAxisRange in place rather than replacing it.
        /// </summary>
        private void InitializeAxisValues()
        {

            int minValue = (int)TemperatureConverter.ConvertValue(_histogramDisplaySettings.HistogramMin,
                                                                    TemperatureUnits.C,
                                                                    ru.DisplaySettings.TemperatureUnits);
            int maxValue = (int)TemperatureConverter.ConvertValue(_histogramDisplaySettings.HistogramMax,
                                                                    TemperatureUnits.C,
                                                                    ru.DisplaySettings.TemperatureUnits);

            XAxisRange.SetMinMax(minValue, maxValue);
        }

        /// <summary>
        /// Copies the dialog's range bounds and colours into the settings; the CursorMin and
        /// CursorMax setters raise their change notifications.
        /// </summary>
        internal void UpdateSettings(HistogramSettingsWindowViewModel settingsVM)
        {
            CursorMax = settingsVM.RangeMax;
            CursorMin = settingsVM.RangeMin;
            _histogramDisplaySettings.MarkerColor = settingsVM.MarkerColor;
        }

        /// <summary>
        /// Rebuilds the bound ROI list on the UI thread from the active server, leaving out
        /// NoFreeze ROIs, then reselects the saved ROI by Id or falls back to the first. Each
        /// assignment runs the SelectedRoi setter, which swaps the chart series.
        /// </summary>
        private void LoadRoiConfiguration()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                HistogramRois.Clear();
                if (_activeServer != null)
                {
                    foreach (var item in _activeServer.RoiConfiguration.Rois.Where(x => x.RoiType != RoiType.NoFreeze).ToList())
                    {
                        HistogramRois.Add(new RoiSelection(item));
                    }
                }

                // If there is a selectedRoi from sharedRoiList that is not aready in fullRoiList, then stop 
                // the selectedRoi from being set to null after being set to A,B or C
                var selectedId = _histogramDisplaySettings.SelectedRoi;

                if (!string.IsNullOrWhiteSpace(selectedId))
                {
                    SelectedRoi = _histogramRois.FirstOrDefault(x => x.Id == selectedId);
                }
                // A saved Id that no longer exists yields null here, so the first listed ROI is
                // chosen. With an empty list the selection stays null, and IsConnectionLost
                // reports true when a server source is used.
                if (SelectedRoi == null) SelectedRoi = _histogramRois.FirstOrDefault();
                RaisePropertyChanged("IsConnectionLost");
            });
        }
        /// <summary>
        /// Detaches every handler this instance added, so the services and the active server's ROI
        /// configuration no longer reach it after Dispose.
        /// </summary>
        private void UnregisterEvents()
        {
            // Remove video server events
            if (_activeServer != null)
                _activeServer.RoiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;

            // Remove display setting event handlers
            ru.DisplaySettings.DisplayUnitsChanged -= DisplaySettings_DisplayUnitsChanged;
            _videoService.VideoServerChanged -= VideoService_VideoServerChanged;

        }

        /// <summary>
        /// The dialog edits a copy made by GetSettings. Only when the dialog returns true does the
        /// copy replace the live settings and the dialog's values get applied, so Cancel leaves
        /// everything unchanged. Failures are logged and shown in the exception dialog.
        /// </summary>
        private void OnDisplaySettings()
        {
            try
            {
                HistogramControlSettings tempSettings = GetSettings();

                HistogramSettingsWindowViewModel viewModel = new HistogramSettingsWindowViewModel(tempSettings);

                if (SettingsDialog.ShowNewDialog(viewModel) == true)
                {
                    // Replacing the object first means the setters below write into the copy,
                    // which is now the live settings.
                    _histogramDisplaySettings = tempSettings;
                    ShowCursor = viewModel.ShowRangeMarkers;
                    ShowFirstCursor = viewModel.ShowFirstRangeMarker;
                    ShowSecondCursor = viewModel.ShowSecondRangeMarker;
                    UpdateSettings(viewModel);

                    _histogramDisplaySettings.AutoScaleX = viewModel.AutoScaleX;
                    // The limits are applied only as a pair and only when the new maximum is above
                    // the minimum; otherwise the previous limits stay.
                    if (viewModel.HistogramMax > viewModel.HistogramMin)
                    {
                        // Need to update HistogramMax first since we could have HistogramMax < HistogramMin if we
                        // set HistogramMin first
                        HistogramMax = viewModel.HistogramMax;
                        HistogramMin = viewModel.HistogramMin;
                    }
                    _histogramDisplaySettings.IsAverageFrameRange = viewModel.IsAverageFrameRange;
                    _histogramDisplaySettings.AverageFrameRangeCount = viewModel.AverageFrameRangeCount;
                    PercentageLabelFontSize = viewModel.PercentageLabelFontSize;

                    // Refreshes the X axis at once; the marker notification makes the view read
                    // new brushes from MarkerColor.
                    InitializeAxisValues();
                    RaisePropertyChanged(nameof(MarkerColor));
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while showing ROI display settings", ex, nameof(OnDisplaySettings));
                ExceptionWindowViewModel vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        /// <summary>
        /// Disposes the previous subscription before subscribing, so this view observes at most one
        /// video receiver. The receiver stays null when there is no active server or the service
        /// returns no receiver.
        /// </summary>
        protected virtual void SetVideoReceiver()
        {
            if (_videoReceiver != null)
            {
                _videoReceiver.Dispose();
                _videoReceiver = null;
            }

            if (_activeServer != null)
                _videoReceiver = _videoService.GetVideoReceiver(_activeServer.Name)?.SubscribeObserver(this);

            RaisePropertyChanged("IsConnectionLost");
        }

        /// <summary>
        /// Moves the ROI event subscription to the named server, falling back to the first visible
        /// server. When UsesVideoServerDataSource is false it only drops the previous subscription.
        /// </summary>
        private void SetActiveServer(string serverName)
        {
            // Remove video server events
            if (_activeServer != null)
            {
                _activeServer.RoiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
                _activeServer = null;
            }
            if (!UsesVideoServerDataSource) return;
            _activeServer = _videoServers.FirstOrDefault(x => x.Name == serverName);
            if (_activeServer == null)
            {
                // Fallback for when the named server is not in the list.
                _activeServer = _videoServers.FirstOrDefault();
                if (_activeServer != null)
                {
                    // Writes the backing field, not SelectedServer, because the setter would call
                    // SetActiveServer again.
                    _selectedServer =
                                _videoServers.FirstOrDefault(item => item.Name == _activeServer?.Name);
                    RaisePropertyChanged("SelectedServer");
                }
            }
            if (_activeServer != null)
            {
                _activeServer.RoiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
                // Loads the new server's ROIs and then feeds its last frame, so the histogram
                // appears without waiting for video.
                LoadRoiConfiguration();

                var lastImageFrame = _activeServer.GetImageFrame();
                if (lastImageFrame != null)
                {
                    OnVideoUpdate(_activeServer.Name, lastImageFrame);
                }
            }

        }

        /// <summary>
        /// Queued on the dispatcher, so callers on any thread return at once and the axis changes
        /// later on the UI thread.
        /// </summary>
        private void SetDisplaySettings()
        {
            // This sets the range converted to the current display units, as InitializeAxisValues
            // does.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                InitializeAxisValues();
            }));
        }

        #endregion

        #region Member variables
        private ObservableCollection<VideoServer> _videoServers;
        private VideoServer _selectedServer;
        /// <summary>
        /// Bound ROI list; it is only changed on the UI thread through the dispatcher.
        /// </summary>
        private ObservableCollection<RoiSelection> _histogramRois = new ObservableCollection<RoiSelection>();
        private RoiSelection _selectedRoi;
        /// <summary>
        /// The series that UpdateHistogramTask fills, set by SelectedRoi's queued action when it
        /// adds a series.
        /// </summary>
        private HistogramRenderableSeriesViewModel _histogramSeries;
        private double _cursorPercentage = 0d;
        private int _maxHistogramData = 1;
        private DoubleRange _xAxisRange;
        private DoubleRange _yAxisRange;
        private double _secondCursorPercentage = 0d;
        private bool _showSettings = true;
        private bool _showDataSource = true;

        /// <summary>
        /// Live settings object. OnDisplaySettings replaces it with the edited copy, so references
        /// to an older instance stop following this view.
        /// </summary>
        protected HistogramControlSettings _histogramDisplaySettings;

        private bool showAnotherAxis;

        #endregion
        #region PRIVATE FUNCTIONS

        /// <summary>
        /// Reads the saved settings by view id; a null result from FromString falls back to
        /// defaults.
        /// </summary>
        private void LoadSettings()
        {
            _histogramDisplaySettings = HistogramControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewID).Value);
            if (_histogramDisplaySettings == null) _histogramDisplaySettings = new HistogramControlSettings();
        }

        /// <summary>
        /// Copies every setting into a new instance, splitting the two-element cursor and colour
        /// arrays into first- and second-range values, so dialog edits do not touch the live
        /// settings until they are accepted.
        /// </summary>
        private HistogramControlSettings GetSettings()
        {
            return new HistogramControlSettings(_histogramDisplaySettings.SelectedHost, _histogramDisplaySettings.SelectedRoi, _histogramDisplaySettings.AutoScaleX, _histogramDisplaySettings.HistogramMin, _histogramDisplaySettings.HistogramMax, _histogramDisplaySettings.ShowCursor, _histogramDisplaySettings.CursorMin[0], _histogramDisplaySettings.CursorMax[0], _histogramDisplaySettings.MarkerColor[0], _histogramDisplaySettings.IsAverageFrameRange, _histogramDisplaySettings.AverageFrameRangeCount, _histogramDisplaySettings.ShowFirstCursor, _histogramDisplaySettings.ShowSecondCursor, _histogramDisplaySettings.CursorMin[1], _histogramDisplaySettings.CursorMax[1], _histogramDisplaySettings.MarkerColor[1], _histogramDisplaySettings.PercentageLabelFontSize);
        }

        #endregion


    }
}
