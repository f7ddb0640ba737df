/*
 * A WPF user control that shows incoming reply records as a profile line chart, per-zone values
 * and alarms, analog and digital inputs, and a scrolling color map. Byte batches arrive through
 * UpdatelpuReplyDataArray, which accepts them only while playing and only as whole 2500-byte
 * records. The newest record is parsed and pushed into the view model on the dispatcher. When the
 * map is shown, the records are colored into an int pixel buffer that scrolls down and is copied
 * into a WriteableBitmap. Map size and palette are cached in fields and compared to the view model
 * on each batch; a change rebuilds the buffer and bitmap. Tags and settings load from XML at
 * construction, and the generic-control conversions store and restore Name, Width, Height and
 * TagBinding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.PresentationLayer.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Documents;
using System.Windows.Shapes;
using DalneTec.UI.Wpf;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Application = System.Windows.Application;
using Path = System.IO.Path;
using Telerik.Windows.Controls.ChartView;
using System.Threading;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using DalneTec.DALTATO.PresentationLayer;
using System.Threading.Tasks;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// Interaction logic for DALTATOLphdDisplayControl.xaml
    /// </summary>
    public partial class DALTATOLsphdDisplayControl : UserControl {

        public EventEnum Event { get; set; }

        public ActionEnum EventAction { get; set; }
        #region Private Variables

        /// <summary>
        /// Toggled by ExpandButton_Click and shows or hides BottomGrid and RightGrid together.
        /// </summary>
        private bool _areUtilityGridsVisible = false;
        private DALTATOLsphdDisplayControlViewModel _viewModel;
        private TagType _tagBinding;
        /// <summary>
        /// Bitmap shown by imgMapDisplay; UpdateBitmapData overwrites all of its pixels from
        /// _bitmapData.
        /// </summary>
        private WriteableBitmap _bmp;
        /// <summary>
        /// Row-major ARGB pixels, _mapWidth * _mapHeight ints; row 0 holds the newest map line.
        /// </summary>
        private int[] _bitmapData;
        /// <summary>
        /// Cached copies of the view model's map settings; CheckForBitmapDataSizeUpdate compares
        /// them on every map batch. The defaults (columns 0..999, 1000 x 1000, palette "2") match
        /// the buffer the constructor allocates.
        /// </summary>
        private int _mapWidthMin;
        private object _bitmapLock = new object();
        private int _mapWidthMax = 999;
        private int _mapWidth = 1000;
        private int _mapHeight = 1000;
        private string _selectedPalette = "2";
        private bool _isPaletteInverted;
        /// <summary>
        /// Static, so every instance of the control sees the same user name.
        /// </summary>
        private static string _userName;
        /// <summary>
        /// Start of the current one-second window for counting UI updates; _countUIUpdate counts
        /// batches within it.
        /// </summary>
        private DateTime _dtUIUpdate = DateTime.Now;
        private int _countUIUpdate;
        /// <summary>
        /// Start of the current one-second window for counting map lines; _countMapUpdate counts
        /// lines within it.
        /// </summary>
        private DateTime _dtMapUpdate = DateTime.Now;
        private N1Lpu2Data _lastLpuReplyN1Lpu2Data;
        private int _countMapUpdate;
        /// <summary>
        /// Scratch copy of the last record in the most recent batch, reused on every call.
        /// </summary>
        private byte[] _lastLpuReplyDataFromBuffer = new byte[2500];
        /// <summary>
        /// Set by ApplyColorInformationForProduct when any record in the batch is flagged as
        /// product, and read by UpdateMapDisplay to decide whether to repaint.
        /// </summary>
        private bool _isProduct;
        /// <summary>
        /// Parsed lines of the current batch, kept so the gradient product path can draw them after
        /// checking every flag.
        /// </summary>
        private List<short[]> _linesData;

        /// <summary>
        /// Both files sit under the solution's XML folder, resolved once per instance from the
        /// solution root and name.
        /// </summary>
        private readonly string LsphdTagsPath = Path.Combine(Constants.SolutionRootPath, DalneTec.DALTATO.Common.Settings.SolutionConfig.SolutionName, "XML", "LsphdDeviceTags.xml");
        private readonly string LsphdSettingsPath = Path.Combine(Constants.SolutionRootPath, DalneTec.DALTATO.Common.Settings.SolutionConfig.SolutionName, "XML", "LsphdSettingsConfiguration.xml");

        /// <summary>
        /// Static and reassigned by every constructor; it maps editable property names to their
        /// descriptions.
        /// </summary>
        public static Dictionary<string, string> PropertyNames;

        #endregion
        #region Constructor

        /// <summary>
        /// Raised by SetLsphdDisplayControlTagValue, which forwards the view model's own
        /// TagValueSetEvent.
        /// </summary>
        public event ControlTagValueSetEventHandler TagValueSetEvent;

        /// <summary>
        /// Order matters: the view model must exist before the tag and settings loads and before
        /// CreateZoneChart, which reads its ControlZones.
        /// </summary>
        public DALTATOLsphdDisplayControl()
        {
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            InitializeComponent();

            _viewModel = new DALTATOLsphdDisplayControlViewModel();
            if (TagBinding != null)
            {
                _viewModel.DeviceId = TagBinding.TagName.Split('_')[0];
            }
            // Relays tag value changes made in the view model to subscribers of this control's
            // event.
            _viewModel.TagValueSetEvent += SetLsphdDisplayControlTagValue;

            //Load tags
            TagBindings = EntityBase<TagConfiguration>.LoadFromFile(LsphdTagsPath).Tag;

            //Load settings
            _viewModel.SettingConfig = EntityBase<ControlSettingsConfiguration>.LoadFromFile(LsphdSettingsPath);
            PropertyNames = new Dictionary<string, string> { { "Name", "Gets or sets the Name of a FrameworkElement" }, { "Event", "Select the Events" }, { "EventAction", "Select the Actions" }, };

            // Gives the view model's line receiver a reference back to this control.
            _viewModel.LineDataReceiver.LphdDisplayControlReference = this;
            this.DataContext = _viewModel;

            // Builds one zone series per control zone in the view model's ControlZones list.
            CreateZoneChart();

            // 1000 x 1000 = 1,000,000 pixels, matching the default cached map size, so the first
            // map batch rebuilds only if the view model differs.
            _bitmapData = new int[1000000];
            _bmp = BitmapFactory.New(1000, 1000);
            _bmp.Clear(Colors.Black);
            imgMapDisplay.Source = _bmp;

            // The embedded map control shares this control and its view model.
            daltatoMapDisplayCtrl.ParentControl = this;
            daltatoMapDisplayCtrl.ViewModel = _viewModel;
        }

        /// <summary>
        /// The device id is the text before the first underscore of TagName. For example,
        /// "DEV7_Speed" gives "DEV7", and a tag with Id "Temp" is renamed "DEV7_Temp". A name with
        /// no underscore is used whole. Null stores null and leaves the tag names unchanged.
        /// TagBindings must already be loaded, which the constructor ensures.
        /// </summary>
        public TagType TagBinding
        {
            get { return _tagBinding; }
            set
            {
                _tagBinding = value;
                if (TagBinding != null)
                {
                    _viewModel.DeviceId = TagBinding.TagName.Split('_')[0];
                    foreach (var tag in TagBindings)
                    {
                        tag.TagName = _viewModel.DeviceId + "_" + tag.Id;
                    }
                }
            }
        }

        public ObservableCollection<TagType> TagBindings { get; set; }

        /// <summary>
        /// Passes straight through to the view model's tag value map.
        /// </summary>
        public Dictionary<string, string> TagValues
        {
            get { return _viewModel.TagValueMap; }
            set { _viewModel.TagValueMap = value; }
        }

        public static string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void SetLsphdDisplayControlTagValue(Dictionary<string, string> TagValues)
        {
            if (TagValueSetEvent != null)
            {
                TagValueSetEvent(TagValues);
            }

        }
        #endregion

        #region Methods

        public static void UpdateUserName(string userName)
        {
            UserName = userName;
        }


        /// <summary>
        /// A null map makes the call a no-op. Otherwise the indexer adds a new key or overwrites an
        /// existing one before the view model applies the value.
        /// </summary>
        public void UpdateTagsValues(string tagId, string value)
        {
            if (_viewModel.TagValueMap != null)
            {
                _viewModel.TagValueMap[tagId] = value;
                _viewModel.UpdateProperty(tagId, value);
            }
        }

        #endregion
        /// <summary>
        /// Captures exactly four properties in a fixed order. ConvertFromGenericDALTATOControl
        /// restores them by name, so each name must match a public property of this class.
        /// </summary>
        public DALTATOGenericControl ConvertToGenericDALTATOControl()
        {

            var genericDaltatoControl = new DALTATOGenericControl { ControlType = typeof(DALTATOLsphdDisplayControl), ControlProperties = new ControlPropertyNameAndValue[4] };
            genericDaltatoControl.ControlProperties[0] = new ControlPropertyNameAndValue();
            genericDaltatoControl.ControlProperties[1] = new ControlPropertyNameAndValue();
            genericDaltatoControl.ControlProperties[2] = new ControlPropertyNameAndValue();
            genericDaltatoControl.ControlProperties[3] = new ControlPropertyNameAndValue();

            genericDaltatoControl.ControlProperties[0].PropertyName = "Name";
            genericDaltatoControl.ControlProperties[0].PropertyValue = this.Name;
            genericDaltatoControl.ControlProperties[1].PropertyName = "Width";
            genericDaltatoControl.ControlProperties[1].PropertyValue = this.Width;
            genericDaltatoControl.ControlProperties[2].PropertyName = "Height";
            genericDaltatoControl.ControlProperties[2].PropertyValue = this.Height;
            genericDaltatoControl.ControlProperties[3].PropertyName = "TagBinding";
            genericDaltatoControl.ControlProperties[3].PropertyValue = this.TagBinding;
            return genericDaltatoControl;
        }

        /// <summary>
        /// The new control is fully constructed, tags loaded, before properties are set, so setting
        /// TagBinding renames the loaded tags. A property name with no matching public property
        /// makes GetProperty return null, and the SetValue call then throws.
        /// </summary>
        public static DALTATOLsphdDisplayControl ConvertFromGenericDALTATOControl(DALTATOGenericControl genericControl)
        {
            var control = new DALTATOLsphdDisplayControl();
            Type controlType = control.GetType();

            foreach (var property in genericControl.ControlProperties)
            {
                controlType.GetProperty(property.PropertyName).SetValue(control, property.PropertyValue, null);
            }
            return control;
        }


        /// <summary>
        /// The swapped layout puts the width scale on the horizontal axis and time on the vertical
        /// axis; the default puts them the other way round. The time axis always starts at 0 and
        /// its maximum follows MapTimeScaleValue. All bindings are one-way from the view model.
        /// </summary>
        public void UpdateBindings()
        {
            if (_viewModel.IsAxisSwapped)
            {
                // Set bindings
                rccMapDataChartHorizontalAxis.SetBinding(LinearAxis.MinimumProperty, new Binding("ProfileWidthScaleMin") { Source = _viewModel, Mode = BindingMode.OneWay });
                rccMapDataChartHorizontalAxis.SetBinding(LinearAxis.MaximumProperty, new Binding("ProfileWidthScaleMax") { Source = _viewModel, Mode = BindingMode.OneWay });
                rccMapDataChartHorizontalAxis.SetBinding(LinearAxis.IsInverseProperty, new Binding("IsWidthAxisInversed") { Source = _viewModel, Mode = BindingMode.OneWay });
                rccMapDataChartHorizontalAxis.Title = DalneTec.UI.Wpf.Resources.DALTATOLsphdDisplayControlStrings.Degree;

                rccMapDataChartVerticalAxis.Minimum = 0;
                rccMapDataChartVerticalAxis.SetBinding(LinearAxis.MaximumProperty, new Binding("MapTimeScaleValue") { Source = _viewModel, Mode = BindingMode.OneWay });
                rccMapDataChartVerticalAxis.SetBinding(LinearAxis.IsInverseProperty, new Binding("IsTimeAxisInversed") { Source = _viewModel, Mode = BindingMode.OneWay });
                rccMapDataChartVerticalAxis.Title = DalneTec.UI.Wpf.Resources.DALTATOLsphdDisplayControlStrings.Seconds;
            }
            else
            {
                // Set bindings
                rccMapDataChartVerticalAxis.SetBinding(LinearAxis.MinimumProperty, new Binding("ProfileWidthScaleMin") { Source = _viewModel, Mode = BindingMode.OneWay });
                rccMapDataChartVerticalAxis.SetBinding(LinearAxis.MaximumProperty, new Binding("ProfileWidthScaleMax") { Source = _viewModel, Mode = BindingMode.OneWay });
                rccMapDataChartVerticalAxis.SetBinding(LinearAxis.IsInverseProperty, new Binding("IsWidthAxisInversed") { Source = _viewModel, Mode = BindingMode.OneWay });
                rccMapDataChartVerticalAxis.Title = DalneTec.UI.Wpf.Resources.DALTATOLsphdDisplayControlStrings.Degree;

                rccMapDataChartHorizontalAxis.Minimum = 0;
                rccMapDataChartHorizontalAxis.SetBinding(LinearAxis.MaximumProperty, new Binding("MapTimeScaleValue") { Source = _viewModel, Mode = BindingMode.OneWay });
                rccMapDataChartHorizontalAxis.SetBinding(LinearAxis.IsInverseProperty, new Binding("IsTimeAxisInversed") { Source = _viewModel, Mode = BindingMode.OneWay });
                rccMapDataChartHorizontalAxis.Title = DalneTec.UI.Wpf.Resources.DALTATOLsphdDisplayControlStrings.Seconds;
            }

            // The label visibility follows the same flag as the axes; btnMapDisplay_Click applies
            // the same rule.
            if (_viewModel.IsAxisSwapped)
            {
                txtHorizontalLabel1.Visibility = Visibility.Visible;
                txtHorizontalLabel2.Visibility = Visibility.Visible;
                txtVerticalLabel1.Visibility = Visibility.Collapsed;
                txtVerticalLabel2.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtHorizontalLabel1.Visibility = Visibility.Collapsed;
                txtHorizontalLabel2.Visibility = Visibility.Collapsed;
                txtVerticalLabel1.Visibility = Visibility.Visible;
                txtVerticalLabel2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Series i takes brush i from ControlZoneBrushes, so that array needs at least as many
        /// entries as there are zones. Each series binds to its zone's ZonePoints, with width on X
        /// and temperature on Y.
        /// </summary>
        private void CreateZoneChart()
        {
            for (int i = 0; i < _viewModel.ControlZones.Count; ++i)
            {
                var series = new ScatterLineSeries();
                series.DataContext = _viewModel.ControlZones[i];
                series.SetBinding(ScatterLineSeries.ItemsSourceProperty, new Binding("ZonePoints"));
                series.XValueBinding = new PropertyNameDataPointBinding("WidthDataValue");
                series.YValueBinding = new PropertyNameDataPointBinding("TemperatureDataValue");
                series.StrokeThickness = 5;
                series.Stroke = DALTATOLsphdDisplayControlConstants.ControlZoneBrushes[i];

                rccZoneDataChart.Series.Add(series);
            }
        }

        /// <summary>
        /// Updates the lpuReplyDataArray as per the refresh rate in the scroll mode
        /// </summary>
        /// <param name="lpuReplyDataArray"></param>
        internal void UpdatelpuReplyDataArray(Byte[] lpuReplyDataArray)
        {
            // Avoid update for lpuReplyDataArray.length = 0 etc...
            if (lpuReplyDataArray.Length >= 2500 && lpuReplyDataArray.Length % 2500 == 0 && _viewModel.IsPlaying)
            {
                // Just open a 2500 data stream (specific to N1LPU_2 reply type) 
                Buffer.BlockCopy(lpuReplyDataArray, lpuReplyDataArray.Length - 2500, _lastLpuReplyDataFromBuffer, 0, 2500);

                //ParseBuffer contents into N1LPU _2 structure 
                _lastLpuReplyN1Lpu2Data = N1Lpu2Data.ParseForControl(_lastLpuReplyDataFromBuffer);
                // BeginInvoke UI updates 


                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The lambda reads _lastLpuReplyN1Lpu2Data when it runs, not when it is
                    // queued, so it shows whichever record was parsed most recently.
                    _viewModel.FirstEdge = _lastLpuReplyN1Lpu2Data.firstEdge;
                    _viewModel.LastEdge = _lastLpuReplyN1Lpu2Data.lastEdge;

                    // Digital input status and analog input value
                    for (int i = 0; i < _lastLpuReplyN1Lpu2Data.digitalInput.Length; i++)
                    {
                        // "N2" formats to two decimals. A nonzero digital input reads as true and
                        // zero as false.
                        _viewModel.AnalogAndDigitalInput[i].AnalogInputValue = _lastLpuReplyN1Lpu2Data.analogInput[i].ToString("N2");
                        _viewModel.AnalogAndDigitalInput[i].DigitalInputStatus = (_lastLpuReplyN1Lpu2Data.digitalInput[i] == 0 ? false : true);
                    }

                    /* Update all zone data values */
                    for (int i = 0; i < _lastLpuReplyN1Lpu2Data.controlZoneData.Length && i < _lastLpuReplyN1Lpu2Data.zoneStart.Length && i < _lastLpuReplyN1Lpu2Data.zoneEnd.Length; i++)
                    {
                        // Raw values are tenths: 253 becomes 25.3. Zone bounds are indices scaled
                        // onto the width axis. With a minimum limit of 0, an interval of 0.5 and
                        // zoneStart 40, ZoneStart is 20.
                        _viewModel.ControlZones[i].ZoneValue = (_lastLpuReplyN1Lpu2Data.controlZoneData[i] / 10.0);
                        _viewModel.ControlZones[i].ZoneStatus = (_lastLpuReplyN1Lpu2Data.alarmData[i] == 0 ? false : true);
                        _viewModel.ControlZones[i].ZoneStart = _viewModel.ProfileWidthScaleMinLimit + (_viewModel.ProfileWidthScaleInterval * _lastLpuReplyN1Lpu2Data.zoneStart[i]);
                        _viewModel.ControlZones[i].ZoneEnd = _viewModel.ProfileWidthScaleMinLimit + (_viewModel.ProfileWidthScaleInterval * _lastLpuReplyN1Lpu2Data.zoneEnd[i]);
                    }

                    /* Update all datapoints in the line graph */  
                    for (int i = 0; i < 1000; ++i)
                    {
                        // Only the first 1000 points feed the profile line, again divided by 10.
                        _viewModel.LineDataPoints[i].TemperatureDataValue = _lastLpuReplyN1Lpu2Data.lineData[i] / 10.0;
                    }
                }));

                // Every second update the UI update rate on the control's property
                DateTime dtUpdate = DateTime.Now;
                // Runs on the calling thread and counts batches, not records. Once a second has
                // passed, the count so far is published and the window restarts.
                if ((dtUpdate - _dtUIUpdate).TotalSeconds >= 1)
                {
                    _viewModel.ActualUIUpdateRate = _countUIUpdate;
                    _dtUIUpdate = dtUpdate;
                    _countUIUpdate = 0;
                }
                _countUIUpdate++;

                // Map Display Update  
                if (_viewModel.IsShowingMap)
                {
                    // Unlike the profile, the map receives every record in the batch, not only the
                    // last one.
                    UpdateMapDisplay(lpuReplyDataArray);
                }
            }
        }

        /// <summary>
        /// In Product mode the bitmap is repainted only when the batch held at least one product
        /// record. Otherwise the previous image stays.
        /// </summary>
        private void UpdateMapDisplay(byte[] lpuReplyDataArray)
        {
            CheckForBitmapDataSizeUpdate();
            if (_viewModel.MapDisplayMode == MapDisplayModeValues.Product)
            {
                ApplyColorInformationForProduct(lpuReplyDataArray);
                if (_isProduct)
                {
                    UpdateBitmapData();
                }
            }
            else
            {
                ApplyColorInformation(lpuReplyDataArray);
                UpdateBitmapData();
            }

        }
        /// <summary>
        /// Any change to the range, size, palette or inversion reallocates the buffer and bitmap
        /// cleared to black, so the existing map history is lost. Invoke waits for the UI thread,
        /// so the coloring that follows writes into the new buffer.
        /// </summary>
        private void CheckForBitmapDataSizeUpdate()
        {
            if (_mapWidthMin != _viewModel.MapWidthMin || _mapWidthMax != _viewModel.MapWidthMax || _mapWidth != _viewModel.MapWidth || _mapHeight != _viewModel.MapHeight || _selectedPalette != _viewModel.SelectedPalette || _isPaletteInverted != _viewModel.IsPaletteInverted)
            {
                _mapWidthMin = _viewModel.MapWidthMin;
                _mapWidthMax = _viewModel.MapWidthMax;
                _mapWidth = _viewModel.MapWidth;
                _mapHeight = _viewModel.MapHeight;
                _selectedPalette = _viewModel.SelectedPalette;
                _isPaletteInverted = _viewModel.IsPaletteInverted;

                imgMapDisplay.Dispatcher.Invoke(new Action(() =>
                {
                    _bitmapData = new int[_mapWidth * _mapHeight];
                    _bmp = BitmapFactory.New(_mapWidth, _mapHeight);
                    _bmp.Clear(Colors.Black);
                    imgMapDisplay.Source = _bmp;
                }));
            }
        }
        /// <summary>
        /// Shifts existing rows down by numLines, then writes the batch into the freed top rows.
        /// BlockCopy counts bytes, hence the factor 4 per int. For width 1000 and 3 records, the
        /// destination offset is 12000 bytes, which is 3000 ints or 3 rows.
        /// </summary>
        private void ApplyColorInformation(byte[] lpuReplyDataArray)
        {
            int numLines = lpuReplyDataArray.Length / 2500;
            // Shift lines
            Buffer.BlockCopy(_bitmapData, 0, _bitmapData, _mapWidth * 4 * numLines, (_bitmapData.Length - _mapWidth * numLines) * 4);

            // Update lines
            byte[] lpuReplyDataFromBuffer = new byte[2500];
            short[] lineData;
            // Palette "6" uses a three-color threshold scheme. Raw values are integer-divided by
            // 10, so 253 compares as 25. With thresholds 20 and 30, 305 gives 30, which is green,
            // and 310 gives 31, which is red. Inversion swaps red and blue.
            if (_viewModel.SelectedPalette == "6")
            {
                for (int line = 0; line < numLines; line++)
                {
                    Buffer.BlockCopy(lpuReplyDataArray, line * 2500, lpuReplyDataFromBuffer, 0, 2500);
                    lineData = N1Lpu2Data.ParseForControl(lpuReplyDataFromBuffer).lineData;
                    for (int point = _mapWidthMin; point <= _mapWidthMax; point++)
                    {
                        if (lineData[point] / 10 > _viewModel.PaletteThreshold2)
                        {
                            // Record index line goes to row numLines - (line + 1). With 3 records,
                            // the first lands in row 2 and the last in row 0, the top. Column
                            // point - _mapWidthMin maps the selected range to column 0 onward.
                            _bitmapData[(numLines - (line + 1)) * _mapWidth + (point - _mapWidthMin)] = (_viewModel.ColorTable.IsInverted) ? Colors.Blue.ToArgb() : Colors.Red.ToArgb();
                        }
                        else if (lineData[point] / 10 < _viewModel.PaletteThreshold1)
                        {
                            _bitmapData[(numLines - (line + 1)) * _mapWidth + (point - _mapWidthMin)] = (_viewModel.ColorTable.IsInverted) ? Colors.Red.ToArgb() : Colors.Blue.ToArgb();
                        }
                        else
                        {
                            _bitmapData[(numLines - (line + 1)) * _mapWidth + (point - _mapWidthMin)] = Colors.Green.ToArgb();
                        }
                    }
                }
            }
            else
            {
                // Gradient palettes map the value linearly onto 256 steps of ColorTable. With a
                // scale of 0 to 100, raw 503 gives 50, then 0.5 * 256 + 0.5 = 128.5, truncated to
                // 128. Raw 1000 gives 256, which is clamped to 255.
                double profileTemperatureScale = _viewModel.ProfileTemperatureScaleMax - _viewModel.ProfileTemperatureScaleMin;
                for (int line = 0; line < numLines; line++)
                {
                    Buffer.BlockCopy(lpuReplyDataArray, line * 2500, lpuReplyDataFromBuffer, 0, 2500);
                    lineData = N1Lpu2Data.ParseForControl(lpuReplyDataFromBuffer).lineData;
                    for (int point = _mapWidthMin; point <= _mapWidthMax; point++)
                    {
                        int colorIndex = (int)((lineData[point] / 10 - _viewModel.ProfileTemperatureScaleMin) / profileTemperatureScale * 256 + 0.5);
                        if (colorIndex < 0) colorIndex = 0;
                        else if (colorIndex > 255) colorIndex = 255;
                        _bitmapData[(numLines - (line + 1)) * _mapWidth + (point - _mapWidthMin)] = _viewModel.ColorTable[colorIndex];
                    }
                }
            }

            // Counts map lines per second, adding the whole batch's line count each call.
            DateTime dtUpdate = DateTime.Now;
            if ((dtUpdate - _dtMapUpdate).TotalSeconds >= 1)
            {
                _viewModel.ActualMapDisplayLinesRate = _countMapUpdate;
                _dtMapUpdate = dtUpdate;
                _countMapUpdate = 0;
            }
            _countMapUpdate += numLines;
        }

        /// <summary>
        /// Product flags are checked per record, and _isProduct is reset at the start of every
        /// batch. The shift and the row indexing match ApplyColorInformation. The line-rate count
        /// includes every record, drawn or not.
        /// </summary>
        private void ApplyColorInformationForProduct(byte[] lpuReplyDataArray)
        {
            int numLines = lpuReplyDataArray.Length / 2500;

            // Update lines
            byte[] lpuReplyDataFromBuffer = new byte[2500];
            short[] lineData;
            N1Lpu2Data N1Lpu2DataLine;
            if (_viewModel.SelectedPalette == "6")
            {
                // Once one record is flagged, it and every later record in the batch are drawn.
                // Earlier unflagged records leave their rows holding whatever the shift moved
                // there.
                _isProduct = false;
                for (int line = 0; line < numLines; line++)
                {
                    Buffer.BlockCopy(lpuReplyDataArray, line * 2500, lpuReplyDataFromBuffer, 0, 2500);
                    N1Lpu2DataLine = N1Lpu2Data.ParseForControl(lpuReplyDataFromBuffer);
                    lineData = N1Lpu2DataLine.lineData;
                    bool wasProduct = _isProduct;
                    _isProduct = (_isProduct || N1Lpu2DataLine.n1IsAProduct == 1) ? true : false;
                    if (_isProduct)
                    {
                        // This shift runs once per batch, at the first product line, so the map
                        // scrolls by numLines rows in total.
                        if (!wasProduct)
                        {
                            Buffer.BlockCopy(_bitmapData, 0, _bitmapData, _mapWidth * 4 * numLines, (_bitmapData.Length - _mapWidth * numLines) * 4);
                        }
                        for (int point = _mapWidthMin; point <= _mapWidthMax; point++)
                        {
                            if (lineData[point] / 10 > _viewModel.PaletteThreshold2)
                            {
                                _bitmapData[(numLines - (line + 1)) * _mapWidth + (point - _mapWidthMin)] = (_viewModel.ColorTable.IsInverted) ? Colors.Blue.ToArgb() : Colors.Red.ToArgb();
                            }
                            else if (lineData[point] / 10 < _viewModel.PaletteThreshold1)
                            {
                                _bitmapData[(numLines - (line + 1)) * _mapWidth + (point - _mapWidthMin)] = (_viewModel.ColorTable.IsInverted) ? Colors.Red.ToArgb() : Colors.Blue.ToArgb();
                            }
                            else
                            {
                                _bitmapData[(numLines - (line + 1)) * _mapWidth + (point - _mapWidthMin)] = Colors.Green.ToArgb();
                            }
                        }
                    }
                }
            }
            else
            {
                // All records are parsed first. If any one is flagged, the whole batch, flagged or
                // not, is shifted in and drawn.
                _isProduct = false;
                _linesData = new List<short[]>();
                double profileTemperatureScale = _viewModel.ProfileTemperatureScaleMax - _viewModel.ProfileTemperatureScaleMin;
                for (int line = 0; line < numLines; line++)
                {
                    Buffer.BlockCopy(lpuReplyDataArray, line * 2500, lpuReplyDataFromBuffer, 0, 2500);
                    N1Lpu2DataLine = N1Lpu2Data.ParseForControl(lpuReplyDataFromBuffer);
                    lineData = N1Lpu2DataLine.lineData;
                    _isProduct = (_isProduct || N1Lpu2DataLine.n1IsAProduct == 1) ? true : false;
                    _linesData.Add(lineData);
                }
                if (_isProduct)
                {
                    Buffer.BlockCopy(_bitmapData, 0, _bitmapData, _mapWidth * 4 * numLines, (_bitmapData.Length - _mapWidth * numLines) * 4);
                    for (int line = 0; line < numLines; line++)
                    {
                        for (int point = _mapWidthMin; point <= _mapWidthMax; point++)
                        {
                            int colorIndex = (int)((_linesData[line][point] / 10 - _viewModel.ProfileTemperatureScaleMin) / profileTemperatureScale * 256 + 0.5);
                            if (colorIndex < 0) colorIndex = 0;
                            else if (colorIndex > 255) colorIndex = 255;
                            _bitmapData[(numLines - (line + 1)) * _mapWidth + (point - _mapWidthMin)] = _viewModel.ColorTable[colorIndex];
                        }
                    }
                }
            }
            DateTime dtUpdate = DateTime.Now;
            if ((dtUpdate - _dtMapUpdate).TotalSeconds >= 1)
            {
                _viewModel.ActualMapDisplayLinesRate = _countMapUpdate;
                _dtMapUpdate = dtUpdate;
                _countMapUpdate = 0;
            }
            _countMapUpdate += numLines;
        }

        /// <summary>
        /// Runs synchronously on the UI thread and copies the entire buffer into the bitmap. The
        /// buffer length times 4 gives the byte count. Disposing the context at the end of the
        /// using block releases it. Any exception is discarded, so that frame is not shown and
        /// processing continues.
        /// </summary>
        private void UpdateBitmapData()
        {
            try
            {
                imgMapDisplay.Dispatcher.Invoke(new Action<WriteableBitmap>((bitmap) =>
                {
                    using (var bitmapContext = _bmp.GetBitmapContext())
                    {
                        BitmapContext.BlockCopy(_bitmapData, 0, bitmapContext, 0, _bitmapData.Length * 4);
                    }
                }), _bmp);
            }
            catch (Exception)
            {
            }

        }

        #region Widgets Events

        #region UserControl Level Events
        /// <summary>
        /// Both grids always switch together.
        /// </summary>
        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility visibility;
            if (_areUtilityGridsVisible)
            {
                _areUtilityGridsVisible = false;
                BottomGrid.Visibility = RightGrid.Visibility = visibility = Visibility.Collapsed;
            }
            else
            {
                _areUtilityGridsVisible = true;
                RightGrid.Visibility = BottomGrid.Visibility = visibility = Visibility.Visible;                
            }
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // Only the exact name "DALTATO Guest" is refused; any other value, including null, opens
            // the settings.
            if (UserName != "DALTATO Guest")
            {
                // Modal, and the window receives this control's own view model instance.
                var window = new DALTATOLsphdSettingsWindow
                {
                    Owner = Window.GetWindow(this),
                    ViewModel = _viewModel
                };


                window.ShowDialog();
            }
            else
            {
                RadWindow.Alert(new DialogParameters
                {
                    Header = DalneTec.UI.Wpf.Resources.DALTATOLsphdDisplayControlStrings.Error,
                    OkButtonContent = DalneTec.UI.Wpf.Resources.DALTATOLsphdDisplayControlStrings.OK,
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = this,
                    Content = DalneTec.UI.Wpf.Resources.DALTATOLsphdDisplayControlStrings.LoggedInAsGuest + "\n\n" + DalneTec.UI.Wpf.Resources.DALTATOLsphdDisplayControlStrings.LoginWithHigherUserLevel,

                });
            }
        }
        #endregion

        #region Profile Chart Events

        /// <summary>
        /// Checked shows major grid lines; unchecked shows strip lines instead. Both charts are
        /// kept in step.
        /// </summary>
        private void chkProfileGrid_Checked(object sender, RoutedEventArgs e)
        {
            rccZoneDataChart.Grid.StripLinesVisibility = GridLineVisibility.None;
            rccZoneDataChart.Grid.MajorLinesVisibility = GridLineVisibility.X | GridLineVisibility.Y;

            rccProfileDataChart.Grid.StripLinesVisibility = GridLineVisibility.None;
            rccProfileDataChart.Grid.MajorLinesVisibility = GridLineVisibility.X | GridLineVisibility.Y;
        }

        private void chkProfileGrid_Unchecked(object sender, RoutedEventArgs e)
        {
            rccZoneDataChart.Grid.StripLinesVisibility = GridLineVisibility.X | GridLineVisibility.Y;
            rccZoneDataChart.Grid.MajorLinesVisibility = GridLineVisibility.None;

            rccProfileDataChart.Grid.StripLinesVisibility = GridLineVisibility.X | GridLineVisibility.Y;
            rccProfileDataChart.Grid.MajorLinesVisibility = GridLineVisibility.None;
        }

        /// <summary>
        /// Opacity marks the alignment state: 1 is selected, 0.25 is unselected and 0.5 is hover.
        /// Hover changes only the image that is not selected.
        /// </summary>
        private void imgLeftAlign_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_viewModel.IsProfileCenterAligned)
            {
                imgLeftAlign.Opacity = 0.5;
            }
        }

        private void imgLeftAlign_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_viewModel.IsProfileCenterAligned)
            {
                imgLeftAlign.Opacity = 0.25;
            }
        }

        /// <summary>
        /// Clicking the already-selected alignment does nothing.
        /// </summary>
        private void imgLeftAlign_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_viewModel.IsProfileCenterAligned)
            {
                _viewModel.IsProfileCenterAligned = false;
                imgLeftAlign.Opacity = 1;
                imgCenterAlign.Opacity = 0.25;
            }
        }

        private void imgCenterAlign_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_viewModel.IsProfileCenterAligned)
            {
                imgCenterAlign.Opacity = 0.5;
            }
        }

        private void imgCenterAlign_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_viewModel.IsProfileCenterAligned)
            {
                imgCenterAlign.Opacity = 0.25;
            }
        }

        private void imgCenterAlign_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!_viewModel.IsProfileCenterAligned)
            {
                _viewModel.IsProfileCenterAligned = true;
                imgLeftAlign.Opacity = 0.25;
                imgCenterAlign.Opacity = 1;
            }
        }
        #endregion

        #region One Button Selects 2 Displays (Profile and Map)
        /// <summary>
        /// Setting IsShowingMap to false stops UpdatelpuReplyDataArray from feeding the map. The
        /// labels switch to the horizontal pair whatever IsAxisSwapped is.
        /// </summary>
        private void btnProfileDisplay_Click(object sender, RoutedEventArgs e)
        {
            grdMapDisplay.Visibility = Visibility.Collapsed;
            grdProfileDisplay.Visibility = Visibility.Visible;
            chkProfileTemperatureScaleAuto.Visibility = Visibility.Visible;
            gbxMore.Visibility = Visibility.Visible;
            txtHorizontalLabel1.Visibility = Visibility.Visible;
            txtHorizontalLabel2.Visibility = Visibility.Visible;
            txtVerticalLabel1.Visibility = Visibility.Collapsed;
            txtVerticalLabel2.Visibility = Visibility.Collapsed;
            _viewModel.IsShowingMap = false;
        }

        private void btnMapDisplay_Click(object sender, RoutedEventArgs e)
        {
            grdProfileDisplay.Visibility = Visibility.Collapsed;
            grdMapDisplay.Visibility = Visibility.Visible;
            // Automatic temperature scaling is switched off before its checkbox is hidden.
            chkProfileTemperatureScaleAuto.IsChecked = false;
            chkProfileTemperatureScaleAuto.Visibility = Visibility.Collapsed;
            gbxMore.Visibility = Visibility.Collapsed;

            _viewModel.IsShowingMap = true;
            if (_viewModel.IsAxisSwapped)
            {
                txtHorizontalLabel1.Visibility = Visibility.Visible;
                txtHorizontalLabel2.Visibility = Visibility.Visible;
                txtVerticalLabel1.Visibility = Visibility.Collapsed;
                txtVerticalLabel2.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtHorizontalLabel1.Visibility = Visibility.Collapsed;
                txtHorizontalLabel2.Visibility = Visibility.Collapsed;
                txtVerticalLabel1.Visibility = Visibility.Visible;
                txtVerticalLabel2.Visibility = Visibility.Visible;
            }
        }
        #endregion

        /// <summary>
        /// Skips the event when it fires before the constructor assigns _viewModel, which happens
        /// after InitializeComponent. Palette "6" shows the threshold inputs used by the threshold
        /// coloring branches.
        /// </summary>
        private void cmbPaletteSelecter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.SelectedPalette = (((sender as ComboBox).SelectedItem as ComboBoxItem).Tag).ToString();
                if (_viewModel.SelectedPalette == "6") { stkpnlThreshold.Visibility = Visibility.Visible; }
                else { stkpnlThreshold.Visibility = Visibility.Collapsed; }
            }
        }

        /// <summary>
        /// Escape or Enter moves logical focus to the nearest focusable ancestor. If there is none,
        /// null is passed as the focused element for the scope.
        /// </summary>
        private void RadWatermarkTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Enter)
            {
                FrameworkElement parentLogicalElement = (sender as RadWatermarkTextBox).Parent as FrameworkElement;
                while (parentLogicalElement != null && !parentLogicalElement.Focusable)
                {
                    parentLogicalElement = parentLogicalElement.Parent as FrameworkElement;
                }
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(sender as RadWatermarkTextBox), parentLogicalElement);
            }
        }

        /// <summary>
        /// Toggles the zone panel and mirrors the arrow by negating ScaleX. The resize runs on a
        /// pool thread so its pause does not block the UI.
        /// </summary>
        private void AnalysisPath_MouseDown(object sender, MouseButtonEventArgs e)
        {
            zoneGrid.Visibility = zoneGrid.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            pathScale.ScaleX *= -1;
            ImageGridColumn2.Width = GridLength.Auto;
            Task.Run(() => { ImageGrid_SizeChanged(); });
        }

        /// <summary>
        /// Same pattern as AnalysisPath_MouseDown, for the input/output panel.
        /// </summary>
        private void IOScalePath_MouseDown(object sender, MouseButtonEventArgs e)
        {
            inputOutputGrid.Visibility = inputOutputGrid.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            ioPathScale.ScaleX *= -1;
            ImageGridColumn2.Width = GridLength.Auto;
            Task.Run(() => { ImageGrid_SizeChanged(); });
        }

        /// <summary>
        /// Pauses 100 ms, so layout from the visibility change can run before ActualWidth is read
        /// on the UI thread. With both panels visible, for example widths 200 and 150, the column
        /// is capped at 360 and the I/O panel is offset 116 to the right. With neither visible, the
        /// cap is removed and the splitter is disabled.
        /// </summary>
        private void ImageGrid_SizeChanged()
        {
            Thread.Sleep(100);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                inputOutputGrid.Margin = new Thickness(0);
                if (zoneGrid.Visibility == Visibility.Visible && inputOutputGrid.Visibility == Visibility.Visible)
                {
                    ImageGridColumn2.MaxWidth = zoneGrid.ActualWidth + inputOutputGrid.ActualWidth + 10;
                    inputOutputGrid.Margin = new Thickness(116, 0, 0, 0);
                    GridSplit.IsEnabled = true;
                }
                else if (zoneGrid.Visibility == Visibility.Visible)
                {
                    ImageGridColumn2.MaxWidth = zoneGrid.ActualWidth + 10;
                    GridSplit.IsEnabled = true;
                }
                else if (inputOutputGrid.Visibility == Visibility.Visible)
                {
                    ImageGridColumn2.MaxWidth = inputOutputGrid.ActualWidth + 10;
                    GridSplit.IsEnabled = true;
                }
                else
                {
                    ImageGridColumn0.MinWidth = 0;
                    ImageGridColumn2.MaxWidth = Double.PositiveInfinity;
                    GridSplit.IsEnabled = false;
                }
            }), null);
        }

        /// <summary>
        /// Modal, and the window receives this control's own view model instance.
        /// </summary>
        private void btnZoneConfig_Click(object sender, RoutedEventArgs e)
        {
            var window = new DALTATOZonesAndAlarmsConfiguration
            {
                Owner = Window.GetWindow(this),
                ViewModel = _viewModel
            };

            window.ShowDialog();
        }

        /// <summary>
        /// Modal, and the window receives this control's own view model instance.
        /// </summary>
        private void btnIOConfig_Click(object sender, RoutedEventArgs e)
        {
            var window = new DALTATOInputOutputConfiguration
            {
                Owner = Window.GetWindow(this),
                ViewModel = _viewModel
            };

            window.ShowDialog();
        }

        /// <summary>
        /// While IsPlaying is false, UpdatelpuReplyDataArray ignores every batch, so the profile,
        /// inputs, zones and map all stop updating.
        /// </summary>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.IsPlaying = !_viewModel.IsPlaying;
        }

        #endregion
    }
}
