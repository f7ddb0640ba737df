/*
 * Backs a WPF trend view that plots one stored temperature value for a selected camera over a date
 * window, and shows the archived thermal image, its regions of interest and its active alarms for
 * a chosen point. Initialise reads the settings and subscribes to device configuration changes.
 * The Loaded command then creates the single line series, builds the camera → region → temperature
 * selection tree, picks a starting window from the stored data span and draws the chart.
 * BuildChart reruns from most property setters: it resolves the window, reloads image records,
 * plots the selected value and adds guides for enabled alarm levels. Selecting a point loads that
 * time's full image on a worker thread, redraws the ROI overlay from the settings stored with the
 * image, and lists the alarms from the preceding hour.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using SciChart.Drawing.Extensions;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using DalneTec.Common;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.Database.AssetMonitor;
using DalneTec.Database.AssetMonitor.Model;
using DalneTec.Devices.Api;
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.DisplaySettings;
using IDatabaseManager = DalneTec.Database.AssetMonitor.IDatabaseManager;
using SettingsBase = DalneTec.Common.SettingsBase;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    /// <summary>
    /// Owns a HistoricalImageViewModel and a subscription to the device configuration event, and
    /// Dispose releases both.
    /// </summary>
    public class TrendViewModel : BindableBase, IDisposable
    {
        #region Constants

        /// <summary>
        /// Region node names. The "Camera" region holds only the ambient reading and the "Image"
        /// region holds whole-frame statistics. These strings are also the switch labels in
        /// GetSelectedTemperatureType, so node names and labels must stay identical.
        /// </summary>
        const string _regionCamera = "Camera";
        const string _regionImage = "Image";

        /// <summary>
        /// Names of the four ROI regions. GetSelectedTemperatureType maps them to Roi1–Roi4, and
        /// from there to Roi[0]–Roi[3] of each image record and RegionAlarms[0]–[3] of the camera
        /// alarm settings.
        /// </summary>
        const string _region1 = "ROI1";
        const string _region2 = "ROI2";
        const string _region3 = "ROI3";
        const string _region4 = "ROI4";

        /// <summary>
        /// Temperature leaf names. Ambient is created only under the Camera region; the other four
        /// names are created under every other region.
        /// </summary>
        const string _temperatureAmbient = "Ambient";
        const string _temperatureMin = "Min";
        const string _temperatureMean = "Mean";
        const string _temperatureMax = "Max";
        const string _temperatureRoc = "ROC";

        #endregion

        #region Enums

        /// <summary>
        /// Identifies the plotted value as a region plus a statistic. Undefined is returned when a
        /// node's names match no known pair, and it produces a selector that returns null and draws
        /// no alarm guides.
        /// </summary>
        public enum TemperatureType
        {
            Ambient,
            ImageMin,
            ImageMax,
            ImageMean,
            ImageRoc,
            Roi1Min,
            Roi1Max,
            Roi1Mean,
            Roi1Roc,
            Roi2Min,
            Roi2Max,
            Roi2Mean,
            Roi2Roc,
            Roi3Min,
            Roi3Max,
            Roi3Mean,
            Roi3Roc,
            Roi4Min,
            Roi4Max,
            Roi4Mean,
            Roi4Roc,
            Undefined
        }

        /// <summary>
        /// Window presets. Day to Year are recalculated to end at the current time on every chart
        /// build, while Custom and None keep the stored start and end. None is the initial state;
        /// neither None nor Hour is offered in AvailableDateRanges.
        /// </summary>
        public enum DateRangeId
        {
            Hour,
            Day,
            Week,
            Month,
            Year,
            Custom,
            None
        };

        #endregion

        #region Fields

        /// <summary>
        /// Set at the end of OnLoaded so the load sequence runs once and configuration-change
        /// events are ignored until the selection tree exists.
        /// </summary>
        bool _isInitialised;

        SettingsBase _settings;
        AssetManagerSettings _assetManagerSettings;

        IDatabaseManager _databaseManager;

        SubscriptionToken _token;

        bool _alreadyDisposed;
        /// <summary>
        /// Re-entrancy guard for OnSelectPoint: while one point's image and alarms are loading,
        /// further selections are dropped rather than queued.
        /// </summary>
        public bool _updating;

        /// <summary>
        /// Window bounds. The public setters rebuild the chart, while BuildChartData and the
        /// back/forward handlers write these fields directly so they do not trigger another
        /// rebuild.
        /// </summary>
        DateTime _dateRangeStart;
        DateTime _dateRangeEnd;

        DelegateCommand _backCommand;
        DelegateCommand _forwardCommand;

        DateRange _xAxisRange;
        DoubleRange _yAxisRange;

        DelegateCommand _loadedCommand;
        DelegateCommand _refreshCommand;

        NodeBase _selectedNode;
        readonly double _alarmGuideThickness = 4.0;
        readonly Brush _alarmHighAlarmColour = Brushes.Red;
        readonly Brush _alarmHighWarningColour = Brushes.Orange;
        readonly Brush _alarmLowWarningColour = Brushes.SteelBlue;
        readonly Brush _alarmLowAlarmColour = Brushes.LightBlue;
        readonly Color _seriesColour = Colors.Black;

        DateRangeId _selectedDateRange = DateRangeId.None;
        /// <summary>
        /// Time of the last point whose image loaded. After the temperature selection changes, the
        /// chart reselects the sample nearest to this time.
        /// </summary>
        DateTime _selectedDate = DateTime.Now;

        ChartDataObject _seriesData = new ChartDataObject(new ObservableCollection<SeriesInfo>() );

        GridLength _imageRowHeight = new GridLength(300);

        readonly List<string> _cameraNames = new List<string>();

        /// <summary>
        /// Every camera gets one region node per entry, in this order, so the first region of each
        /// camera is the ambient-only Camera region.
        /// </summary>
        readonly List<string> _regionNames = new List<string>
        {
            _regionCamera,
            _regionImage,
            _region1,
            _region2,
            _region3,
            _region4
        };

        readonly List<string> _temperatureNames = new List<string>
        {
            _temperatureMin,
            _temperatureMean,
            _temperatureMax,
            _temperatureRoc,
        };

        #endregion

        #region Properties

        public Dictionary<DateRangeId, string> AvailableDateRanges { get; } = new Dictionary<DateRangeId, string>
        {
            {DateRangeId.Day, "Last Day"},
            {DateRangeId.Week, "Last Week"},
            {DateRangeId.Month, "Last Month"},
            {DateRangeId.Year, "Last Year"},
            {DateRangeId.Custom, "Custom" }
        };

        public IViewportManager ViewportManager { get; } = new DefaultViewportManager();

        /// <summary>
        /// OnLoaded adds one line series here. BuildChartData and SelectPointClosestTo read
        /// Series[0] and skip their work unless it holds an XyDataSeries of DateTime against
        /// double.
        /// </summary>
        public ObservableCollection<IRenderableSeriesViewModel> Series { get; } =
            new ObservableCollection<IRenderableSeriesViewModel>();

        public AnnotationCollection Annotations { get; } = new AnnotationCollection();

        /// <summary>
        /// Alarms active in the hour up to the selected point. UpdateAlarms replaces this list
        /// rather than appending to it.
        /// </summary>
        public List<TrendAlarm> ActiveAlarms { get; private set; } = new List<TrendAlarm>();

        #endregion

        #region Constructor

        public TrendViewModel()
        {
            // Created here so the CurrentImage and ROI overlay bindings have a target before any
            // data is loaded.
            HistoricalImage = new HistoricalImageViewModel();
        }

        #endregion

        #region Historical Image

        public HistoricalImageViewModel HistoricalImage { get; }

        /// <summary>
        /// Falls back to an empty bitmap so the bound image never receives null.
        /// </summary>
        public ImageSource CurrentImage => HistoricalImage?.CurrentImage ?? new BitmapImage();

        public AOI.RoiGraphSource RoiDiagramShapeCollection => HistoricalImage?.RoiDiagramShapeCollection;
#endregion

        #region Camera Nodes

        public List<CameraNode> CameraNodes { get; set; }

        #endregion

        #region Date Range Selection

        public DateRangeId SelectedDateRange
        {
            get { return _selectedDateRange; }
            // Setting the preset rebuilds the chart immediately, and for Day to Year the rebuild
            // also overwrites the start and end.
            set
            {
                _selectedDateRange = value;
                RaisePropertyChanged(nameof(SelectedDateRange));
                RaisePropertyChanged(nameof(IsCustomDateRange));
                BuildChart();
            }
        }

        public bool IsCustomDateRange => _selectedDateRange == DateRangeId.Custom;

        /// <summary>
        /// Each assignment rebuilds the chart. SelectInitialDateRange sets the preset, the start
        /// and the end in turn, so a Custom start-up builds the chart three times.
        /// </summary>
        public DateTime DateRangeStart
        {
            get { return _dateRangeStart; }
            set
            {
                _dateRangeStart = value;
                RaisePropertyChanged(nameof(DateRangeStart));
                BuildChart();
            }
        }

        public DateTime DateRangeEnd
        {
            get { return _dateRangeEnd; }
            set
            {
                _dateRangeEnd = value;
                RaisePropertyChanged(nameof(DateRangeEnd));
                BuildChart();
            }
        }

        /// <summary>
        /// Only raises change notification; it neither loads an image nor moves the chart
        /// selection.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                _selectedDate = value;
                RaisePropertyChanged(nameof(SelectedDate));
            }
        }

        /// <summary>
        /// Back and forward shift the window by its own length; see OnDateRangeBack.
        /// </summary>
        public ICommand BackCommand => _backCommand ?? (_backCommand = new DelegateCommand(OnDateRangeBack));

        public ICommand ForwardCommand => _forwardCommand ?? (_forwardCommand = new DelegateCommand(OnDateRangeForward));

        #endregion

        #region Chart - Properties

        /// <summary>
        /// The view must assign this before any chart build, because BuildChart suspends updates on
        /// it without a null check.
        /// </summary>
        public SciChart.Charting.Visuals.SciChartSurface SciChartSurface { get; set; }

        public DateRange XAxisRange
        {
            get { return _xAxisRange; }
            set
            {
                _xAxisRange = value;
                RaisePropertyChanged(nameof(XAxisRange));
            }
        }

        public DoubleRange YAxisRange
        {
            get { return _yAxisRange; }
            set
            {
                _yAxisRange = value;
                RaisePropertyChanged(nameof(YAxisRange));
            }
        }

        /// <summary>
        /// Puts the date on the first line and the time on the second, using the current culture's
        /// short date pattern and a CRLF separator.
        /// </summary>
        public string XAxisFormat => CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + "\r\nHH:mm:ss";
        public string XAxisFormatShort => "HH:mm:ss";

        public ICommand LoadedCommand => _loadedCommand ?? (_loadedCommand = new DelegateCommand(OnLoaded));

        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new DelegateCommand(BuildChart));

        public NodeBase SelectedNode
        {
            get { return _selectedNode; }
            set
            {
                // Only leaf temperature nodes are accepted. Assigning a camera node, a region node
                // or null leaves the previous selection unchanged and builds nothing.
                if (value is TemperatureNode tn)
                {
                    _selectedNode = value;
                    IsTemperatureSelectionOpen = false;
                    RaisePropertyChanged(nameof(IsTemperatureSelectionOpen));
                    RaisePropertyChanged(nameof(SelectedNode));
                    BuildChart();
                    // Reselects by time rather than by index because the rebuilt series may hold
                    // different samples; the stored point nearest the last selected time is
                    // chosen.
                    SelectPointClosestTo(SelectedDate);
                }
            }
        }

        public bool IsTemperatureSelectionOpen { get; set; }

        public string SelectedTemperature => (SelectedNode as TemperatureNode)?.Name;

        /// <summary>
        /// Requires a selected temperature node, because GetSelectedTemperatureType dereferences
        /// its argument. BuildChart reads this only after checking SelectedCamera and
        /// SelectedTemperature.
        /// </summary>
        public TemperatureType SelectedTemperatureType => GetSelectedTemperatureType(SelectedNode as TemperatureNode);

        /// <summary>
        /// Walks from temperature to region to camera, and is null when no temperature node is
        /// selected.
        /// </summary>
        public string SelectedCamera => (SelectedNode as TemperatureNode)?.Parent.Parent.Name;

        public string SelectedRegion => (SelectedNode as TemperatureNode)?.Parent.Name;

        #endregion

        #region Image Row Height

        public GridLength ImageRowHeight
        {
            get { return _imageRowHeight; }
            set
            {
                _imageRowHeight = value;
                // Writes the height straight into the shared settings object, so Initialise must
                // have run before this setter is used.
                _assetManagerSettings.General.TrendImageRowHeight = value.Value;
                RaisePropertyChanged(nameof(ImageRowHeight));
            }
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Must run before the Loaded command: OnLoaded and BuildCameraSelection read _settings,
        /// and the row height setter writes into _assetManagerSettings.
        /// </summary>
        public void Initialise()
        {
            // read settings on initialisation so we open with the last used value
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _assetManagerSettings = _settings.AssetManagerSettings;

            // wire up for any changes to the configuration at run time
            _settings.DeviceSettings.DeviceConfigurationChanged += OnSettingChanged;

            ImageRowHeight = new GridLength(_assetManagerSettings.General.TrendImageRowHeight);
        }

        /// <summary>
        /// Order matters. The series must exist and the database manager must be resolved before
        /// BuildCameraSelection, because assigning SelectedNode there already builds the chart.
        /// That first build runs with the None preset and the default start and end;
        /// SelectInitialDateRange then picks the real window and builds again.
        /// </summary>
        void OnLoaded()
        {
            if (_isInitialised)
            {
                return;
            }

            _databaseManager = ServiceLocator.Current.GetInstance<IDatabaseManager>();

            Series.Add(new LineRenderableSeriesViewModel
            {
                DataSeries = new XyDataSeries<DateTime, double>(),
                Stroke = _seriesColour,
                PointMarker = new EllipsePointMarker {
                    Stroke = Colors.Black,
                    Fill = Colors.White,
                    Width = 8,
                    Height = 8,
                    BorderThickness = new Thickness(2)
                },
                SelectedPointMarker = new EllipsePointMarker
                {
                    Stroke = Colors.Black,
                    Fill = Colors.Red,
                    Width = 12,
                    Height = 12,
                    BorderThickness = new Thickness(2)
                }
            });

            BuildCameraSelection();
            SelectInitialDateRange();
            BuildChart();
            // Shows the image for the stored sample nearest the present time.
            SelectPointClosestTo(DateTime.Now);

            _isInitialised = true;
        }

        void BuildCameraSelection()
        {
            // get camera list from settings
            _cameraNames.Clear();
            _cameraNames.AddRange(_settings.DeviceSettings.Devices.Select(d => d.DeviceName).ToList() );

            // build camera nodes
            var cameras = _cameraNames.ConvertAll(c => new CameraNode(c));
            foreach (var camera in cameras)
            {
                // Fresh region nodes are created for each camera, so each node's parent chain
                // leads back to its own camera.
                var regions = _regionNames.ConvertAll(r => new RegionNode(r, camera));
                foreach (var region in regions)
                {
                    List<TemperatureNode> temps;

                    if (region.Name == _regionCamera)
                    {
                        temps = new List<TemperatureNode>{new TemperatureNode(_temperatureAmbient, region)};
                    }
                    else
                    {
                        temps = _temperatureNames.ConvertAll(t => new TemperatureNode(t, region));
                    }

                    region.Temperatures.AddRange(temps);
                }

                camera.Regions.AddRange(regions);
            }

            // Replaces the whole tree, and the next statement resets the selection to the first
            // camera's ambient node. With no devices configured, that expression yields null,
            // which the SelectedNode setter ignores, so the old selection stays.
            CameraNodes = cameras;
            RaisePropertyChanged(nameof(CameraNodes));

            // sanity check
            SelectedNode = CameraNodes?.FirstOrDefault()?.Regions?.FirstOrDefault()?.Temperatures?.FirstOrDefault();
        }

        void SelectInitialDateRange()
        {
            // set date range to last 7 days by default, or the earliest and latest stored values
            var dates = _databaseManager.GetDataRange();
            // With no stored data range, the default is the last week.
            if (dates == null)
            {
                SelectedDateRange = DateRangeId.Week;
                return;
            }

            // we don't need to write these to the settings back to the configurator because if the dates move outside the
            // defined stored values range when the user re-opens the configurator they will be updated anyway

            // select appropriate range options depending on how long we've been collecting the data
            var days = (DateTime.Now - dates.Item2).TotalDays;
            // days is the time from dates.Item2 to now. For example, 3.5 days selects Week and 40
            // days selects Year. Beyond 365 days, the stored span itself becomes a Custom window
            // from Item1 to Item2.
            if (days <= 1)
            {
                SelectedDateRange = DateRangeId.Day;
                return;
            }

            if (days <= 7)
            {
                SelectedDateRange = DateRangeId.Week;
                return;
            }

            if (days <= 28)
            {
                SelectedDateRange = DateRangeId.Month;
                return;
            }

            if (days <= 365)
            {
                SelectedDateRange = DateRangeId.Year;
                return;
            }

            // Custom is set before the bounds, so the first rebuild uses the previous start and
            // end, and each of the next two setters rebuilds again.
            SelectedDateRange = DateRangeId.Custom;
            DateRangeStart = dates.Item1;
            DateRangeEnd = dates.Item2;
        }

        void OnDateRangeBack()
        {
            // Shifts both ends by the window length so the span is preserved: a 168-hour window
            // moves back 168 hours and the old start becomes the new end. Under Day, Week, Month
            // or Year, BuildChartData immediately resets the window to end now, so the shift only
            // lasts under Custom or None.
            double totalHours = (_dateRangeEnd - _dateRangeStart).TotalHours;
            _dateRangeStart = _dateRangeStart.AddHours(-totalHours);
            _dateRangeEnd = _dateRangeEnd.AddHours(-totalHours);

            RaisePropertyChanged(nameof(DateRangeStart));
            RaisePropertyChanged(nameof(DateRangeEnd));

            BuildChart();
        }

        void OnDateRangeForward()
        {
            // Mirror of OnDateRangeBack, moving both ends forward by the current span. The same
            // preset reset applies.
            double totalHours = (_dateRangeEnd - _dateRangeStart).TotalHours;
            _dateRangeStart = _dateRangeStart.AddHours(totalHours);
            _dateRangeEnd = _dateRangeEnd.AddHours(totalHours);

            RaisePropertyChanged(nameof(DateRangeStart));
            RaisePropertyChanged(nameof(DateRangeEnd));

            BuildChart();
        }

        /// <summary>
        /// Picks the stored sample whose time is closest to dateTime by absolute tick difference;
        /// because OrderBy is stable, a tie goes to the earlier sample in series order. Example:
        /// with samples at 10:00 and 10:20 and a target of 10:12, the distances are 12 and 8
        /// minutes, so 10:20 is chosen. Does nothing if the series is empty.
        /// </summary>
        void SelectPointClosestTo(DateTime dateTime)
        {
            // x point index from sweep time
            var pointTime = DateTime.Now;

            if (!(Series[0].DataSeries is XyDataSeries<DateTime, double> ds))
            {
                return;
            }

            if (ds.XValues.Count == 0)
            {
                return;
            }

            // find the closest date to the selected sweep time available
            pointTime = ds.XValues
                .Select(n => new {n, distance = Math.Abs(n.Ticks - dateTime.Ticks)})
                .OrderBy(p => p.distance)
                .First()
                .n;

            OnSelectPoint(pointTime);
        }

        /// <summary>
        /// async void, so all exceptions are caught and logged inside. The finally block restores
        /// the cursor and clears the guard on every path, including the early return when no image
        /// is found.
        /// </summary>
        public async void OnSelectPoint(DateTime dateTime)
        {
            // return if update in progress
            if (SelectedCamera == null)
            {
                return;
            }

            if (_updating)
            {
                return;
            }

            _updating = true;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // attempt to get data for selected location - this may not be in the settings or same version as the stored values but we
                // blat through as much data as we can
                var image = await Task.Run(() => _databaseManager.GetImage(SelectedCamera, dateTime, true));
                if (image == null)
                {
                    return;
                }

                // extract settings from image
                var settings = DalneTec.Common.Settings.AssetMonitor.AssetManagerSettings.FromString(image.Settings);

                // The ROI overlay uses the settings parsed from the string stored with the image,
                // so it shows the layout in force when the image was captured. SelectedDate
                // changes only after the image, overlay and alarm steps all succeed.
                UpdateImage(image);
                UpdateRegionsOfInterest(image, settings);
                await UpdateAlarms(dateTime);

                SelectedDate = dateTime;
            }
            catch (Exception exception)
            {
                ErrorLogService.Error(GetType(), $"Error selecting point on chart {dateTime}", exception);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                _updating = false;
            }
        }

        void UpdateImage(ImageArchive image)
        {
            HistoricalImage.SetImageFrame(image);
            RaisePropertyChanged(nameof(CurrentImage));
        }

        void UpdateRegionsOfInterest(ImageArchive image, AssetManagerSettings settings)
        {
            // get regions of interest from image archive, which may differ from settings
            var metaData = settings?.MetaData?.FirstOrDefault(m => m.DeviceName == image.CameraName);
            // Without metadata for this camera in the stored settings, the previous overlay stays
            // in place.
            if(metaData == null)
            {
                return;
            }

            // Display options come from the current device and configuration-type settings, while
            // the ROI geometry comes from the archived metadata.
            RegionOfInterestSettings roiSettings = new RegionOfInterestSettings(_settings?.DeviceSettings?.Devices.Where(p => p.DeviceName == image.CameraName).FirstOrDefault(), _settings.DeviceConfigurationTypeSettings);
            var rois = new AOI.RoiGraphSource(metaData.RoiConfiguration, new DisplaySettings.RoiSettings(true, true, Colors.White), roiSettings, image.CameraName, _assetManagerSettings.AssetManagerTableSettings);
            foreach (var roi in metaData.RoiConfiguration.Rois)
            {
                // Connection-type ROIs become connection objects; all other ROIs become shapes.
                if (roi.RoiType.IsConnectionType())
                {
                    rois.AddRoi(new AOI.RegionOfInterestConnection(roi));
                }
                else
                {
                    rois.AddRoi(new AOI.RegionOfInterestShape(roi));
                }
            }

            // Assigning a new collection and raising change notification replaces the whole
            // overlay in one step.
            HistoricalImage.RoiDiagramShapeCollection = rois;
            RaisePropertyChanged(nameof(RoiDiagramShapeCollection));
        }

        async Task UpdateAlarms(DateTime dateTime)
        {
            //show the alarms that are current around about the date and time on the ROI (1 Hour before and up to the currently selected)
            var startTime = dateTime;
            // The query covers the hour ending at the selected time: endTime is one hour earlier
            // and is passed as the first argument, with the selected time second. A point at 14:30
            // queries 13:30 to 14:30.
            var endTime = dateTime.AddHours(-1);
            var archivedAlarms = await Task.Run(() =>_databaseManager.GetActiveAlarms(endTime, startTime, SelectedCamera));

            // ImageDeltaTemperature alarms are dropped, and the rest are wrapped as TrendAlarm and
            // replace the previous list.
            ActiveAlarms = archivedAlarms
                .Where(a => a.TemperatureType != AlarmTemperatureTypeId.ImageDeltaTemperature) // we currently don't monitor this
                .ToList()
                .ConvertAll(a => new TrendAlarm(a))
                .ToList();

            RaisePropertyChanged(nameof(ActiveAlarms));
        }

        /// <summary>
        /// Both guards are needed because SelectedTemperatureType dereferences the selected node.
        /// Rebuilding inside SuspendUpdates lets the surface redraw once after the data and guides
        /// are replaced, rather than after each appended point.
        /// </summary>
        public void BuildChart()
        {
            if (SelectedCamera == null)
            {
                return;
            }

            if (SelectedTemperature == null)
            {
                return;
            }

            using (SciChartSurface.SuspendUpdates())
            {
                BuildChartData();
                BuildChartAlarmGuides();
            }
        }

        void BuildChartData()
        {
            if (!(Series[0].DataSeries is XyDataSeries<DateTime, double> ds))
            {
                return;
            }

            // Preset windows are recalculated from the current time on every build. Custom and
            // None match no case and keep the stored bounds.
            switch (SelectedDateRange)
            {
                case DateRangeId.Day:
                    _dateRangeEnd = DateTime.Now;
                    _dateRangeStart = _dateRangeEnd.AddDays(-1);
                    break;
                case DateRangeId.Week:
                    _dateRangeEnd = DateTime.Now;
                    _dateRangeStart = _dateRangeEnd.AddDays(-7);
                    break;
                case DateRangeId.Month:
                    _dateRangeEnd = DateTime.Now;
                    _dateRangeStart = _dateRangeEnd.AddMonths(-1);
                    break;
                case DateRangeId.Year:
                    _dateRangeEnd = DateTime.Now;
                    _dateRangeStart = _dateRangeEnd.AddYears(-1);
                    break;
            }

            RaisePropertyChanged(nameof(DateRangeStart));
            RaisePropertyChanged(nameof(DateRangeEnd));

            // The series is cleared before the query, so an empty or too-small result leaves an
            // empty chart rather than stale points.
            ds.Clear();

            var images = _databaseManager.GetImagesWithoutImageData(SelectedCamera, _dateRangeStart, _dateRangeEnd, false);
            if (images == null)
            {
                return;
            }

            // With fewer than two records nothing is plotted, and the x-axis range keeps its
            // previous value.
            if (images.Count < 2)
            {
                return;
            }

            // Axis limits come from the first and last records as returned, so the plot fits the
            // data found rather than the requested window.
            XAxisRange = new DateRange(images.First().DateTime, images.Last().DateTime);

            // read data archive and build dataset
            var temp = GetTemperatureDelegate(SelectedTemperatureType);
            // A missing value becomes 0 through GetValueOrDefault, so gaps plot as zero. Each
            // point carries a ChartPoint built from the record's time.
            foreach (var image in images)
            {
                ds.Append(image.DateTime, temp.Invoke(image).GetValueOrDefault(),new ChartPoint(false, image.DateTime));
            }
        }

        /// <summary>
        /// Guides are cleared first, so switching to a value with no configured alarms removes the
        /// old lines. If the selected camera has no alarm settings, no guides are drawn.
        /// </summary>
        void BuildChartAlarmGuides()
        {
            Annotations.Clear();

            // read max and min levels for temperature from device configuration, skip if not available
            var camera = _assetManagerSettings.CameraAlarms.FirstOrDefault(c => c.CameraName == SelectedCamera);
            if (camera == null)
            {
                return;
            }

            AssetManagerTemperatureAlarmsSettings temperatureAlarms = null;
            AssetManagerLevelAlarmSettings alarmHigh = null;
            AssetManagerLevelAlarmSettings alarmHighWarn = null;
            AssetManagerLevelAlarmSettings alarmLowWarn = null;
            AssetManagerLevelAlarmSettings alarmLow = null;

            // ROI1 to ROI4 map to RegionAlarms indexes 0 to 3. Undefined matches no case and
            // leaves temperatureAlarms null, so no guides are added.
            switch (SelectedTemperatureType)
            {
                case TemperatureType.Ambient:
                    temperatureAlarms = camera.CameraAlarms.AmbientAlarms;
                    break;
                case TemperatureType.ImageMin:
                    temperatureAlarms = camera.CameraAlarms.ImageAlarms.MinimumAlarms;
                    break;
                case TemperatureType.ImageMean:
                    temperatureAlarms = camera.CameraAlarms.ImageAlarms.MeanAlarms;
                    break;
                case TemperatureType.ImageMax:
                    temperatureAlarms = camera.CameraAlarms.ImageAlarms.MaximumAlarms;
                    break;
                case TemperatureType.ImageRoc:
                    temperatureAlarms = camera.CameraAlarms.ImageAlarms.RateOfChangeAlarms;
                    break;
                case TemperatureType.Roi1Min:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[0].MinimumAlarms;
                    break;
                case TemperatureType.Roi1Mean:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[0].MeanAlarms;
                    break;
                case TemperatureType.Roi1Max:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[0].MaximumAlarms;
                    break;
                case TemperatureType.Roi1Roc:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[0].RateOfChangeAlarms;
                    break;
                case TemperatureType.Roi2Min:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[1].MinimumAlarms;
                    break;
                case TemperatureType.Roi2Mean:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[1].MeanAlarms;
                    break;
                case TemperatureType.Roi2Max:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[1].MaximumAlarms;
                    break;
                case TemperatureType.Roi2Roc:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[1].RateOfChangeAlarms;
                    break;
                case TemperatureType.Roi3Min:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[2].MinimumAlarms;
                    break;
                case TemperatureType.Roi3Mean:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[2].MeanAlarms;
                    break;
                case TemperatureType.Roi3Max:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[2].MaximumAlarms;
                    break;
                case TemperatureType.Roi3Roc:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[2].RateOfChangeAlarms;
                    break;
                case TemperatureType.Roi4Min:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[3].MinimumAlarms;
                    break;
                case TemperatureType.Roi4Mean:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[3].MeanAlarms;
                    break;
                case TemperatureType.Roi4Max:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[3].MaximumAlarms;
                    break;
                case TemperatureType.Roi4Roc:
                    temperatureAlarms = camera.CameraAlarms.RegionAlarms[3].RateOfChangeAlarms;
                    break;
            }

            if (temperatureAlarms != null)
            {
                alarmHigh = temperatureAlarms.HighAlarm;
                alarmHighWarn = temperatureAlarms.HighWarning;
                alarmLowWarn = temperatureAlarms.LowWarning;
                alarmLow = temperatureAlarms.LowAlarm;
            }

            // Each level is drawn only when it exists and is enabled; the comparison with true
            // treats a null level as disabled.
            if (alarmHigh?.IsEnabled == true)
            {
                Annotations.Add(new HorizontalLineAnnotation
                {
                    Y1 = alarmHigh.Level,
                    Stroke = _alarmHighAlarmColour,
                    StrokeThickness = _alarmGuideThickness,
                    Foreground = Brushes.White,
                    LabelPlacement = LabelPlacement.TopLeft,
                    LabelValue = "High Alarm",
                    ShowLabel = true
                });
            }

            if (alarmHighWarn?.IsEnabled == true)
            {
                Annotations.Add(new HorizontalLineAnnotation
                {
                    Y1 = alarmHighWarn.Level,
                    Stroke = _alarmHighWarningColour,
                    StrokeThickness = _alarmGuideThickness,
                    LabelPlacement = LabelPlacement.TopLeft,
                    LabelValue = "High Warning",
                    ShowLabel = true
                });
            }

            if (alarmLowWarn?.IsEnabled == true)
            {
                Annotations.Add(new HorizontalLineAnnotation
                {
                    Y1 = alarmLowWarn.Level,
                    Stroke = _alarmLowWarningColour,
                    StrokeThickness = _alarmGuideThickness,
                    Foreground = Brushes.White,
                    LabelPlacement = LabelPlacement.TopLeft,
                    LabelValue = "Low Warning",
                    ShowLabel = true
                });
            }

            if (alarmLow?.IsEnabled == true)
            {
                Annotations.Add(new HorizontalLineAnnotation
                {
                    Y1 = alarmLow.Level,
                    Stroke = _alarmLowAlarmColour,
                    StrokeThickness = _alarmGuideThickness,
                    LabelPlacement = LabelPlacement.TopLeft,
                    LabelValue = "Low Alarm",
                    ShowLabel = true
                });
            }
        }

        /// <summary>
        /// Returns a selector that reads the chosen value from an image record; a null type or
        /// Undefined yields a selector that always returns null. ROI selectors index Roi[0] to
        /// Roi[3] directly, so records must hold enough entries for the chosen region.
        /// </summary>
        public Func<ImageArchive, double?> GetTemperatureDelegate(TemperatureType? temperatureType)
        {
            if (temperatureType != null)
            {
                switch (temperatureType.Value)
                {
                    case TemperatureType.Ambient:
                        return i => i.AmbientTemperature;
                    case TemperatureType.ImageMin:
                        return i => i.Image.MinimumTemperature;
                    case TemperatureType.ImageMax:
                        return i => i.Image.MaximumTemperature;
                    case TemperatureType.ImageMean:
                        return i => i.Image.MeanTemperature;
                    case TemperatureType.ImageRoc:
                        return i => i.Image.MaximumTemperatureRateOfChange;
                    case TemperatureType.Roi1Min:
                        return i => i.Roi[0].MinimumTemperature;
                    case TemperatureType.Roi1Max:
                        return i => i.Roi[0].MaximumTemperature;
                    case TemperatureType.Roi1Mean:
                        return i => i.Roi[0].MeanTemperature;
                    case TemperatureType.Roi1Roc:
                        return i => i.Roi[0].MaximumTemperatureRateOfChange;
                    case TemperatureType.Roi2Min:
                        return i => i.Roi[1].MinimumTemperature;
                    case TemperatureType.Roi2Max:
                        return i => i.Roi[1].MaximumTemperature;
                    case TemperatureType.Roi2Mean:
                        return i => i.Roi[1].MeanTemperature;
                    case TemperatureType.Roi2Roc:
                        return i => i.Roi[1].MaximumTemperatureRateOfChange;
                    case TemperatureType.Roi3Min:
                        return i => i.Roi[2].MinimumTemperature;
                    case TemperatureType.Roi3Max:
                        return i => i.Roi[2].MaximumTemperature;
                    case TemperatureType.Roi3Mean:
                        return i => i.Roi[2].MeanTemperature;
                    case TemperatureType.Roi3Roc:
                        return i => i.Roi[2].MaximumTemperatureRateOfChange;
                    case TemperatureType.Roi4Min:
                        return i => i.Roi[3].MinimumTemperature;
                    case TemperatureType.Roi4Max:
                        return i => i.Roi[3].MaximumTemperature;
                    case TemperatureType.Roi4Mean:
                        return i => i.Roi[3].MeanTemperature;
                    case TemperatureType.Roi4Roc:
                        return i => i.Roi[3].MaximumTemperatureRateOfChange;
                }
            }

            return i => null;
        }

        /// <summary>
        /// Ignores events that arrive before loading finishes, since CameraNodes is only built in
        /// OnLoaded.
        /// </summary>
        void OnSettingChanged(object sender, DeviceConfigurationChangedEventArgs e)
        {
            if (!_isInitialised)
            {
                return;
            }

            // check for camera name changes
            var cameraNames = _settings.DeviceSettings.Devices.Select(d => d.DeviceName).ToList();

            // rebuild selection if there are different cameras - we don't want to alter the current camera or graph if it's unchanged
            if (cameraNames.Count == CameraNodes.Count && cameraNames.All(name => CameraNodes.Any(node => node.Name == name)))
            {
                // Same count with every configured name present among the nodes counts as
                // unchanged, so the selection and chart are kept. Renaming one camera fails this
                // test and triggers a rebuild; reordering cameras does not.
                return;
            }

            // Rebuilding resets the selection to the first camera's ambient node, which already
            // rebuilds the chart; BuildChart then runs once more.
            BuildCameraSelection();
            BuildChart();
            RaisePropertyChanged(nameof(CameraNodes));
        }

        /// <summary>
        /// Maps region and temperature node names to the enum by matching the constants. Example: a
        /// "Max" node under "ROI3" gives Roi3Max. Any node under the Camera region gives Ambient
        /// whatever its own name. The node must not be null.
        /// </summary>
        public TemperatureType GetSelectedTemperatureType(TemperatureNode node)
        {
            var region = node.Parent.Name;
            var temp = node.Name;

            switch (region)
            {
                case _regionCamera:
                    return TemperatureType.Ambient;
                case _regionImage:
                    switch (temp)
                    {
                        case _temperatureMin:
                            return TemperatureType.ImageMin;
                        case _temperatureMean:
                            return TemperatureType.ImageMean;
                        case _temperatureMax:
                            return TemperatureType.ImageMax;
                        case _temperatureRoc:
                            return TemperatureType.ImageRoc;
                    }

                    break;
                case _region1:
                    switch (temp)
                    {
                        case _temperatureMin:
                            return TemperatureType.Roi1Min;
                        case _temperatureMean:
                            return TemperatureType.Roi1Mean;
                        case _temperatureMax:
                            return TemperatureType.Roi1Max;
                        case _temperatureRoc:
                            return TemperatureType.Roi1Roc;
                    }

                    break;
                case _region2:
                    switch (temp)
                    {
                        case _temperatureMin:
                            return TemperatureType.Roi2Min;
                        case _temperatureMean:
                            return TemperatureType.Roi2Mean;
                        case _temperatureMax:
                            return TemperatureType.Roi2Max;
                        case _temperatureRoc:
                            return TemperatureType.Roi2Roc;
                    }

                    break;
                case _region3:
                    switch (temp)
                    {
                        case _temperatureMin:
                            return TemperatureType.Roi3Min;
                        case _temperatureMean:
                            return TemperatureType.Roi3Mean;
                        case _temperatureMax:
                            return TemperatureType.Roi3Max;
                        case _temperatureRoc:
                            return TemperatureType.Roi3Roc;
                    }

                    break;
                case _region4:
                    switch (temp)
                    {
                        case _temperatureMin:
                            return TemperatureType.Roi4Min;
                        case _temperatureMean:
                            return TemperatureType.Roi4Mean;
                        case _temperatureMax:
                            return TemperatureType.Roi4Max;
                        case _temperatureRoc:
                            return TemperatureType.Roi4Roc;
                    }

                    break;
            }

            return TemperatureType.Undefined;
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            // Safe to call more than once, because a second call returns at once through
            // _alreadyDisposed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool isDisposing)
        {
            if (_alreadyDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                HistoricalImage?.Dispose();

                _token?.Dispose();
                _token = null;
            }

            // Unsubscribing removes the reference the settings object holds to this view model.
            // This step is skipped when Initialise never ran.
            if (_settings != null)
            {
                _settings.DeviceSettings.DeviceConfigurationChanged -= OnSettingChanged;
            }

            _alreadyDisposed = true;
        }

        #endregion

        public ChartDataObject SeriesData
        {
            get { return _seriesData; }
            set
            {
                _seriesData = value;
                RaisePropertyChanged(nameof(SeriesData));
            }
        }
    }
}
