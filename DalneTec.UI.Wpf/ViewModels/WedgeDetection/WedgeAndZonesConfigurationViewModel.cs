/*
 * Backs a two-page wizard for wedge detection and alarm zone settings. The constructor loads the
 * wedge values from ru.AspsSettings. Moving to page 1 loads zone values into parallel per-zone
 * arrays and calls the supplied callback with the zone count. Finish copies the page values into
 * the settings object, rebuilds its zone list from the arrays and assigns the object back to
 * ru.AspsSettings. Next on the last page and FinishCommand share that save path, while Cancel
 * requests closing with a false result.
 */
using DalneTec.Common;
using DalneTec.Common.Settings.ASPS;
using DalneTec.Processors.Applications.ASPS;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.ViewModels.WedgeDetection
{
    internal class WedgeAndZonesConfigurationViewModel : MessageViewModel
    {
        /// <summary>
        /// The measurement choices offered for each zone's Function.
        /// </summary>
        public MeasurementType[] AvailableMeasurementTypes { get; } = [MeasurementType.Thickness, MeasurementType.TaperDeltaThickness, MeasurementType.TaperGradientThickness];
        int _page, _numberOfDetectionLines, _frameMargin, _thresholdMin, _thresholdOffset;
        float _thresholdMultiplier;

        /// <summary>
        /// Default that LoadWedgeSettings replaces with the stored count during construction.
        /// </summary>
        int _numberOfZones = 10;
        /// <summary>
        /// Line tracking stays in effect when the stored track method is neither product nor line.
        /// </summary>
        bool _zoneTrackLine = true;
        bool _showZonePositionOnDisplay = true;
        bool _zoneTrackProduct;
        /// <summary>
        /// Parallel per-zone arrays, sized to _numberOfZones when LoadZoneFromSettings runs; they
        /// stay null until then, which Finish checks through _enabled.
        /// </summary>
        bool[] _enabled;
        ObservableCollection<bool> _alarm;
        int[] _from, _to, _tLessThan, _tGreaterThan;
        MeasurementType[] _function;
        Color[] _colour;

        /// <summary>
        /// Supplied by the view to build zone controls for a given number of zones.
        /// </summary>
        Action<int> _buildZoneUI;
        public WedgeAndZonesConfigurationViewModel(Action<int> BuildUI) 
        {
            _buildZoneUI = BuildUI;
            CancelCommand = new DelegateCommand(Cancel);
            PreviousCommand = new DelegateCommand(Previous);
            NextCommand = new DelegateCommand(Next);
            FinishCommand = new DelegateCommand(Finish);
            // Only wedge values are loaded here; the zone arrays wait for the move to page 1.
            LoadWedgeSettings();
        }

        void Cancel()
        {
            try
            {
                OnCloseRequest(false);
            }
            catch (Exception ex)
            {
                // A failure while closing is logged, wrapped in an ExceptionWindowViewModel and
                // reported with a message box instead of propagating.
                ErrorLogService.Error(GetType(), "Error while on Cancelling the layout configuration", ex, "Cancel");
                var _ = new ExceptionWindowViewModel(ex);
                MessageBox.Show("Broken");
            }
        }
        void Previous()
        {
            // Page never goes below 0.
            if (Page > 0) Page--;
        }
        void Next()
        {
            // Pages are 0 and 1; each entry to page 1 reloads zones from stored settings,
            // replacing unsaved zone edits, and Next on page 1 saves through Finish.
            if (Page < 1)
            {
                Page++;
                if (Page == 1) LoadZoneFromSettings();
            }
            else Finish();
        }
        void Finish()
        {
            // Finishing from page 0 has not loaded the zones yet, so they are read from settings
            // first and written back unchanged.
            if (_enabled == null) LoadZoneFromSettings();
            // All edits below go into the object read here.
            var settings = ru.AspsSettings;
            var wedgeSettings = settings.Wedge;
            wedgeSettings.NumberOfDetectionLines = NumberOfDetectionLines;
            wedgeSettings.FrameMargin = FrameMargin;
            wedgeSettings.ThresholdMin = ThresholdMin;
            wedgeSettings.ThresholdMultiplier = ThresholdMultiplier;
            wedgeSettings.ThresholdOffset = ThresholdOffset;
            wedgeSettings.NumberOfZones = NumberOfZones;
            var alarmSettings = settings.Alarm;
            alarmSettings.ShowPositions = ShowZonePositionOnDisplay;
            // Product tracking wins if both flags are set; if neither is set, TrackMethod keeps
            // its stored value.
            if (ZoneTrackProduct) alarmSettings.TrackMethod = ZoneTrackType.Product;
            else if (ZoneTrackLine) alarmSettings.TrackMethod = ZoneTrackType.Line;
            // The stored zone list is replaced, not merged.
            alarmSettings.Zones.Clear();
            // Each array is indexed up to _numberOfZones - 1, so every one must be at least that
            // long; they are sized when LoadZoneFromSettings runs.
            for (int i = 0; i < _numberOfZones; i++)
            {
                var zone = new ZoneSettings();
                zone.Enabled = Enabled[i];
                zone.From = From[i];
                zone.To = To[i];
                zone.Function = Function[i];
                zone.AlarmEnabled = Alarm[i];
                zone.TLower = TLessThan[i];
                zone.TUpper = TGreaterThan[i];
                zone.Colour = Colour[i];
                alarmSettings.Zones.Add(zone);
            }
            // Save Settings At Last.
            ru.AspsSettings = settings;
        }

        void LoadWedgeSettings()
        {
            var wedgeSettings = ru.AspsSettings.Wedge;
            _numberOfDetectionLines = wedgeSettings.NumberOfDetectionLines;
            _frameMargin = wedgeSettings.FrameMargin;
            _thresholdMin = wedgeSettings.ThresholdMin;
            _thresholdMultiplier = wedgeSettings.ThresholdMultiplier;
            _thresholdOffset = wedgeSettings.ThresholdOffset;
            _numberOfZones = wedgeSettings.NumberOfZones;
        }
        /// <summary>
        /// Fills the zone arrays from the stored zones, or builds defaults when the stored count
        /// differs from _numberOfZones.
        /// </summary>
        public void LoadZoneFromSettings()
        {
            var alarmSettings = ru.AspsSettings.Alarm;
            if (alarmSettings.TrackMethod == ZoneTrackType.Product)
            {
                ZoneTrackProduct = true;
                ZoneTrackLine = false;
            }
            else if (alarmSettings.TrackMethod == ZoneTrackType.Line)
            {
                ZoneTrackProduct = false;
                ZoneTrackLine = true;
            }
            ShowZonePositionOnDisplay = alarmSettings.ShowPositions;

            // The view callback receives the current zone count before the arrays are reallocated.
            _buildZoneUI.Invoke(NumberOfZones);

            // Arrays are written through their fields, so their properties raise no change
            // notification here; Alarm is an ObservableCollection, so its index assignments still
            // notify.
            _enabled = new bool[_numberOfZones];
            _from = new int[_numberOfZones];
            _to = new int[_numberOfZones];
            _function = new MeasurementType[_numberOfZones];
            _alarm = new ObservableCollection<bool>(new bool[_numberOfZones]);
            _tLessThan = new int[_numberOfZones];
            _tGreaterThan = new int[_numberOfZones];
            _colour = new Color[_numberOfZones];
            // Random bytes give each default zone a random colour, three consecutive bytes per
            // zone, e.g. zone 2 uses bytes 6, 7 and 8; they go unused when stored zones are
            // loaded.
            byte[] rgb = new byte[_numberOfZones * 3]; // 3 channels for each color
            RandomNumberGenerator.Fill(rgb);

            var settings = new ZonesAndAlarms(ru.AspsSettings);
            // Any mismatch between the stored and configured counts discards every stored zone and
            // builds defaults.
            if (settings.Zones.Count != _numberOfZones)
            {
                for (int i = 0; i < _numberOfZones; i++)
                {
                    _enabled[i] = true;
                    // Zones split 0 to 100 evenly with shared borders; with 3 zones the slice is
                    // 33.33, giving 0-33, 33-67 and 67-100. With zero zones neither loop runs and
                    // all arrays are empty.
                    double slice = 100.0 / _numberOfZones;
                    _from[i] = (int)Math.Round(slice * i);
                    _to[i] = (int)Math.Round(slice * (i + 1));
                    _function[i] = MeasurementType.TaperDeltaThickness;
                    _alarm[i] = false;
                    _tLessThan[i] = 100;
                    _tGreaterThan[i] = 100;
                    _colour[i] = Color.FromRgb(rgb[i * 3], rgb[i * 3 + 1], rgb[i * 3 + 2]);
                }
            }
            else if (settings.Zones.Count == _numberOfZones)
            {
                // Reached only when the counts match; each stored zone is copied field by field.
                for (int i = 0; i < _numberOfZones; i++)
                {
                    var zone = settings.Zones[i];
                    _enabled[i] = zone.Enabled;
                    _from[i] = zone.From;
                    _to[i] = zone.To;
                    _function[i] = zone.Function;
                    _alarm[i] = zone.Alarm;
                    _tLessThan[i] = zone.TLower;
                    _tGreaterThan[i] = zone.TUpper;
                    _colour[i] = zone.Colour;
                }
            }
        }
        /// <summary>
        /// Page 0 shows the wedge settings and page 1 the zone settings.
        /// </summary>
        public int Page { get => _page; set { _page = value; RaisePropertyChanged(nameof(Page)); } }
        public int NumberOfDetectionLines { get => _numberOfDetectionLines; set { _numberOfDetectionLines = value; RaisePropertyChanged(nameof(NumberOfDetectionLines)); } }
        public int FrameMargin { get => _frameMargin; set { _frameMargin = value; RaisePropertyChanged(nameof(FrameMargin)); } }
        public int ThresholdMin { get => _thresholdMin; set { _thresholdMin = value; RaisePropertyChanged(nameof(ThresholdMin)); } }
        public float ThresholdMultiplier { get => _thresholdMultiplier; set { _thresholdMultiplier = value; RaisePropertyChanged(nameof(ThresholdMultiplier)); } }
        public int ThresholdOffset { get => _thresholdOffset; set { _thresholdOffset = value; RaisePropertyChanged(nameof(ThresholdOffset)); } }
        public int NumberOfZones { get => _numberOfZones; set { _numberOfZones = value; RaisePropertyChanged(nameof(NumberOfZones)); } }
        public bool ZoneTrackLine { get => _zoneTrackLine; set { _zoneTrackLine = value; RaisePropertyChanged(nameof(ZoneTrackLine)); } }
        public bool ZoneTrackProduct { get => _zoneTrackProduct; set { _zoneTrackProduct = value; RaisePropertyChanged(nameof(ZoneTrackProduct)); } }
        public bool ShowZonePositionOnDisplay { get => _showZonePositionOnDisplay; set { _showZonePositionOnDisplay = value; RaisePropertyChanged(nameof(ShowZonePositionOnDisplay)); } }
        /// <summary>
        /// Replacing an array raises notification; writing its elements does not.
        /// </summary>
        public bool[] Enabled { get => _enabled; set { _enabled = value; RaisePropertyChanged(nameof(Enabled)); } }
        public int[] From { get => _from; set { _from = value; RaisePropertyChanged(nameof(From)); } }
        public int[] To { get => _to; set { _to = value; RaisePropertyChanged(nameof(To)); } }
        public MeasurementType[] Function { get => _function; set { _function = value; RaisePropertyChanged(nameof(Function)); } }
        public ObservableCollection<bool> Alarm { get => _alarm; set { _alarm = value; RaisePropertyChanged(nameof(Alarm)); } }
        public int[] TLessThan { get => _tLessThan; set { _tLessThan = value; RaisePropertyChanged(nameof(TLessThan)); } }
        public int[] TGreaterThan { get => _tGreaterThan; set { _tGreaterThan = value; RaisePropertyChanged(nameof(TGreaterThan)); } }
        public Color[] Colour { get => _colour; set { _colour = value; RaisePropertyChanged(nameof(Colour)); } }

        public System.Windows.Input.ICommand CancelCommand { get; private set; }
        public System.Windows.Input.ICommand PreviousCommand { get; private set; }
        public System.Windows.Input.ICommand NextCommand { get; private set; }
        public System.Windows.Input.ICommand FinishCommand { get; private set; }
    }
}
