/*
 * Backs a grid with one row for the frame followed by one row per region of interest. Each row's
 * statistics are refreshed from the latest image frame every 500 ms, and the rows can be exported
 * to CSV. UpdateAnalysisFrame swaps in a new frame and keeps a buffer lock on it. A global timer
 * then calls UpdateAnalysisItems, which copies frame and per-ROI metadata into the items under
 * _lockObjForAnalysis. ROI add and remove events change the same collection under that lock, and
 * OnExport reads it under the lock. The Show* properties write through to the shared
 * AnalysisSettings and decide both the computed grid width and the exported columns.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Timer;
using DalneTec.Tags;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using Microsoft.Win32;
using Prism.Commands;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Data;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Implements IDisposable because it registers with a global timer and subscribes to events
    /// that Dispose must detach.
    /// </summary>
    public class AnalysisGridControlViewModel : MessageViewModel, IDisposable
    {
        #region Constants
        /// <summary>
        /// The grid is refreshed on this tick, not on each new frame, so a frame replaced before
        /// the next tick is never read into the grid.
        /// </summary>
        private const int AnalysisControlUpdateRateMs = 500;
        #endregion
        #region Private Fields

        /// <summary>
        /// Latest frame passed in by UpdateAnalysisFrame and read by the timer-driven update, which
        /// sets it to null once the frame reports being disposed.
        /// </summary>
        private ImageFrame _analysisThreadFrame = default;
        /// <summary>
        /// Id returned by LockBuffers for _analysisThreadFrame, passed back to ReleaseLock when the
        /// frame is replaced or on Dispose; -1 when no frame is held.
        /// </summary>
        private int _analysisThreadLockId = -1;
        /// <summary>
        /// Set by Dispose; the update entry points check it and return early.
        /// </summary>
        private bool _disposed;

        private bool _allowAlarmsColumn = true;
        private bool _allowEmissivityColumn = true;
        private bool _allowBackgroundColumn = true;
        private bool _allowTemperaturePercentageColumn = true;
        /// <summary>
        /// Shared settings object; the Show* properties read and write it directly, so column
        /// choices are kept there rather than in this view model.
        /// </summary>
        private AnalysisSettings _analysisSettings = default;
        private RoiConfiguration _roiConfiguration = default;
        /// <summary>
        /// Registration handle from the global timer; disposing it stops the GlobalTimerElapsed
        /// callbacks.
        /// </summary>
        private IDisposable _globalTimerEntry;
        private bool _isPlaying;
        private bool _showAnalysis;
        private bool _showAnalysisColumns;
        /// <summary>
        /// Guards RoiVideoAnalysisItems across the timer update, the export and ROI add/remove
        /// events, so an export never reads the items halfway through an update or a list change.
        /// </summary>
        private readonly object _lockObjForAnalysis = new object();

        #endregion Private Fields

        #region Constructors

        public AnalysisGridControlViewModel(AnalysisSettings analysisSettings, RoiConfiguration roiConfiguration)
        {
            _analysisSettings = analysisSettings;
            _roiConfiguration = roiConfiguration;
            // Detached again in Dispose; the handler only re-raises TemperatureUnit so bound unit
            // labels follow the display setting.
            ru.DisplaySettings.DisplayUnitsChanged += DisplaySettings_DisplayUnitsChanged;
            AnalysisDataExportCommand = new DelegateCommand(OnExport);
            // From here on GlobalTimerElapsed runs every AnalysisControlUpdateRateMs until Dispose
            // disposes the returned entry.
            _globalTimerEntry = GlobalEventTimer.Instance.RegisterInterval(AnalysisControlUpdateRateMs, GlobalTimerElapsed);
            // Builds the item collection; no frame has been supplied yet, so the frame item starts
            // with a null frame.
            SetAnalysis();
        }

        private void GlobalTimerElapsed()
        {
            UpdateAnalysisNow();
        }

        #endregion Constructors

        #region Public Properties

        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                _isPlaying = value;
                RaisePropertyChanged(nameof(IsPlaying));
            }
        }
        public ICommand AnalysisDataExportCommand { get; private set; }

        public BackgroundMode BackgroundMode { get; set; }

        public ObservableItemCollection<IVideoAnalysisItem> RoiVideoAnalysisItems { get; set; }
        /// <summary>
        /// The setter notifies AnalysisWidth, which collapses to 0 while this is false.
        /// </summary>
        public bool ShowAnalysis
        {
            get => _showAnalysis;
            set
            {
                _showAnalysis = value;
                RaisePropertyChanged(nameof(AnalysisWidth));
            }
        }
        /// <summary>
        /// Adds a fixed width for each visible column to a base of 120. For example, Max, Mean and
        /// Alarms shown gives 120 + 50 + 50 + 30 = 250, and all seven columns give 120 + 150 + 90 +
        /// 40 = 400.
        /// </summary>
        public int AnalysisWidth
        {
            get
            {
                if (!_showAnalysis)
                    return 0;

                int baseWidth = 120;
                if (ShowAnalysisMax)
                    baseWidth += 50;
                if (ShowAnalysisMean)
                    baseWidth += 50;
                if (ShowAnalysisMin)
                    baseWidth += 50;
                if (ShowAnalysisEmissivity)
                    baseWidth += 30;
                if (ShowAnalysisBackground)
                    baseWidth += 30;
                if (ShowAnalysisAlarms)
                    baseWidth += 30;
                if (ShowAnalysisLevelTemperaturePercent)
                    baseWidth += 40;

                return baseWidth;
            }
        }
        /// <summary>
        /// Each Show* setter writes through to _analysisSettings and also notifies AnalysisWidth,
        /// because the width sum depends on every one of these flags; the same flags select the
        /// exported CSV columns.
        /// </summary>
        public bool ShowAnalysisMax
        {
            get => _analysisSettings.ShowMax;
            set
            {
                _analysisSettings.ShowMax = value;
                RaisePropertyChanged(nameof(ShowAnalysisMax));
                RaisePropertyChanged(nameof(AnalysisWidth));
            }
        }

        public bool ShowAnalysisMean
        {
            get => _analysisSettings.ShowMean;
            set
            {
                _analysisSettings.ShowMean = value;
                RaisePropertyChanged(nameof(ShowAnalysisMean));
                RaisePropertyChanged(nameof(AnalysisWidth));
            }
        }

        public bool ShowAnalysisMin
        {
            get => _analysisSettings.ShowMin;
            set
            {
                _analysisSettings.ShowMin = value;
                RaisePropertyChanged(nameof(ShowAnalysisMin));
                RaisePropertyChanged(nameof(AnalysisWidth));
            }
        }

        public bool ShowAnalysisAlarms
        {
            get => _analysisSettings.ShowAlarms;
            set
            {
                _analysisSettings.ShowAlarms = value;
                RaisePropertyChanged(nameof(ShowAnalysisAlarms));
                RaisePropertyChanged(nameof(AnalysisWidth));
            }
        }
        public bool ShowAnalysisEmissivity
        {
            get => _analysisSettings.ShowEmissivity;
            set
            {
                _analysisSettings.ShowEmissivity = value;
                RaisePropertyChanged(nameof(ShowAnalysisEmissivity));
                RaisePropertyChanged(nameof(AnalysisWidth));
            }
        }
        public bool ShowAnalysisBackground
        {
            get => _analysisSettings.ShowBackground;
            set
            {
                _analysisSettings.ShowBackground = value;
                RaisePropertyChanged(nameof(ShowAnalysisBackground));
                RaisePropertyChanged(nameof(AnalysisWidth));
            }
        }

        public bool ShowAnalysisLevelTemperaturePercent
        {
            get => _analysisSettings.ShowLevelTemperaturePercent;
            set
            {
                _analysisSettings.ShowLevelTemperaturePercent = value;
                RaisePropertyChanged(nameof(ShowAnalysisLevelTemperaturePercent));
                RaisePropertyChanged(nameof(AnalysisWidth));
            }
        }

        /// <summary>
        /// The Allow* flags are plain notifying properties; this class stores them but does not
        /// consult them for width or export.
        /// </summary>
        public bool AllowAlarmsColumn
        {
            get => _allowAlarmsColumn;
            set
            {
                _allowAlarmsColumn = value;
                RaisePropertyChanged(nameof(AllowAlarmsColumn));
            }
        }

        public bool AllowEmissivityColumn
        {
            get => _allowEmissivityColumn;
            set
            {
                _allowEmissivityColumn = value;
                RaisePropertyChanged(nameof(AllowEmissivityColumn));
            }
        }

        public bool AllowBackgroundColumn
        {
            get => _allowBackgroundColumn;
            set
            {
                _allowBackgroundColumn = value;
                RaisePropertyChanged(nameof(AllowBackgroundColumn));
            }
        }
        public bool AllowTemperaturePercentageColumn
        {
            get => _allowTemperaturePercentageColumn;
            set
            {
                _allowTemperaturePercentageColumn = value;
                RaisePropertyChanged(nameof(AllowTemperaturePercentageColumn));
            }
        }

        public bool ShowAnalysisColumns
        {  
            get => _showAnalysisColumns;
            set
            {
                _showAnalysisColumns = value;
                RaisePropertyChanged(nameof(ShowAnalysisColumns));
            }
        }

        /// <summary>
        /// Kelvin is shown without a degree sign and any other unit with one, so C gives "°C".
        /// Falls back to C when DisplaySettings is null.
        /// </summary>
        public string TemperatureUnit
        {
            get
            {
                var units = ru.DisplaySettings?.TemperatureUnits ?? TemperatureUnits.C;
                switch (units)
                {
                    case TemperatureUnits.K:
                        return $"{units}";
                    default:
                        return $"°{units}";
                }
            }
        }
        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Runs only with a non-null configuration; otherwise RoiVideoAnalysisItems stays null, and
        /// UpdateRoiConfiguration will then not subscribe to change events either.
        /// </summary>
        private void SetAnalysis()
        {
            if (_roiConfiguration != null)
            {
                // Paired with the unsubscription in UpdateRoiConfiguration and Dispose.
                _roiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;

                RoiVideoAnalysisItems = new ObservableItemCollection<IVideoAnalysisItem>();
                // Index 0 holds the frame item; UpdateAnalysisItems updates it there and matches
                // ROI metadata from index 1 onward.
                RoiVideoAnalysisItems.Add(new FrameVideoAnalysisItem(StringResources.Frame, _analysisThreadFrame, BackgroundMode != BackgroundMode.Off));

                // Iterates a ToList snapshot; ROI items follow in the configuration's order, and
                // frame metadata entries are matched to these positions in order.
                foreach (RegionOfInterest regionOfInterest in _roiConfiguration.Rois.ToList())
                {
                    RoiVideoAnalysisItems.Add(new RoiVideoAnalysisItem(regionOfInterest));
                }
            }
        }

        /// <summary>
        /// Asks for a target path and, if the user confirms, overwrites the file with a two-line
        /// header and one row per grid item, separating fields with the current culture's list
        /// separator.
        /// </summary>
        private void OnExport()
        {
            SaveFileDialog openFileDialog = new SaveFileDialog
            {
                InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                Filter = $"{StringResources.SaveFrame_CSVFilter}|*.csv",
                FileName = "AnalysisGridData.csv",
                DefaultExt = "csv"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // Culture list separator, for example "," under en-US and ";" under de-DE, so the
                // file splits into columns in spreadsheet tools set to the same culture.
                var ls = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

                // false overwrites an existing file instead of appending to it.
                using (var file = new StreamWriter(openFileDialog.FileName, false))
                {
                    // The first header line holds the date label, the date with its format hint,
                    // the time label, the time, then the unit label and unit. The second line
                    // holds Data followed by one heading per enabled column.
                    var headerString = new System.Text.StringBuilder();
                    headerString.Append(StringResources.Date);
                    headerString.Append(ls);
                    headerString.Append(DateTime.Now.ToString("MM/dd/yyyy"));
                    headerString.Append("(MM/dd/yyyy)");
                    headerString.Append(ls);
                    headerString.Append(StringResources.Time);
                    headerString.Append(ls);
                    headerString.Append(DateTime.Now.ToString("HH:mm:ss"));
                    headerString.Append(ls);
                    headerString.Append(StringResources.Analysis_Unit_Label);
                    headerString.Append(" ");
                    headerString.Append(ru.DisplaySettings.TemperatureUnits);
                    headerString.Append("\n");
                    headerString.Append(StringResources.Data);
                    headerString.Append(ls);

                    // Headings use the same flags and order as the row fields below, so both must
                    // be edited together; every heading and field is followed by the separator, so
                    // lines end with a trailing separator.
                    if (ShowAnalysisMax)
                    {
                        headerString.Append(StringResources.Max);
                        headerString.Append(ls);
                    }
                    if (ShowAnalysisMean)
                    {
                        headerString.Append(StringResources.Mean);
                        headerString.Append(ls);
                    }
                    if (ShowAnalysisMin)
                    {
                        headerString.Append(StringResources.Min);
                        headerString.Append(ls);
                    }
                    if (ShowAnalysisAlarms)
                    {
                        headerString.Append(StringResources.Alarms);
                        headerString.Append(ls);
                    }
                    if (ShowAnalysisEmissivity)
                    {
                        headerString.Append(StringResources.Emissivity);
                        headerString.Append(ls);
                    }
                    if (ShowAnalysisBackground)
                    {
                        headerString.Append(StringResources.Background);
                        headerString.Append(ls);

                    }
                    if (ShowAnalysisLevelTemperaturePercent)
                    {
                        headerString.Append(StringResources.Analysis_ROIPercentage);
                        headerString.Append(ls);
                    }

                    var sb = new System.Text.StringBuilder();

                    // Held for the whole row build, so neither a timer update nor a ROI add/remove
                    // can change the collection or its values mid-export.
                    lock (_lockObjForAnalysis)
                    {
                        foreach (var rn in RoiVideoAnalysisItems)
                        {
                            sb.Append(rn.DisplayName);
                            sb.Append(ls);

                            if (ShowAnalysisMax)
                            {
                                sb.Append(rn.Max);
                                sb.Append(ls);
                            }
                            if (ShowAnalysisMean)
                            {
                                sb.Append(rn.Mean);
                                sb.Append(ls);
                            }
                            if (ShowAnalysisMin)
                            {
                                sb.Append(rn.Min);
                                sb.Append(ls);
                            }
                            if (ShowAnalysisAlarms)
                            {
                                sb.Append(rn.AlarmStatus);
                                sb.Append(ls);
                            }
                            // With the column on, an item contributes its value or a dash,
                            // depending on which of its two visibility flags is Visible; the
                            // background and percentage columns follow the same pattern.
                            if (ShowAnalysisEmissivity && rn.ShowEmissivity == Visibility.Visible)
                            {
                                sb.Append(rn.Emissivity);
                                sb.Append(ls);
                            }
                            else if (ShowAnalysisEmissivity && rn.ShowEmissivityDash == Visibility.Visible)
                            {
                                sb.Append("-");
                                sb.Append(ls);
                            }

                            if (ShowAnalysisBackground && rn.ShowBackgroundTemp == Visibility.Visible)
                            {
                                sb.Append(rn.BackgroundTemperature);
                                sb.Append(ls);
                            }
                            else if (ShowAnalysisBackground && rn.ShowBackgroundTempDash == Visibility.Visible)
                            {
                                sb.Append("-");
                                sb.Append(ls);
                            }

                            if (ShowAnalysisLevelTemperaturePercent && rn.ShowLevelTemperaturePercentage == Visibility.Visible)
                            {
                                sb.Append(rn.ROILevelTemperaturePercentage);
                                sb.Append(ls);
                            }
                            else if (ShowAnalysisLevelTemperaturePercent && rn.ShowLevelTemperaturePercentageDash == Visibility.Visible)
                            {
                                sb.Append("-");
                                sb.Append(ls);
                            }

                            // Each row, including the last, ends with "\n"; the last one is
                            // trimmed below.
                            sb.Append("\n");
                        }
                    }

                    System.Text.StringBuilder str = new System.Text.StringBuilder();
                    str.Append(headerString);
                    str.Append("\n");
                    str.Append(sb);
                    // Drops the final "\n", because WriteLine appends its own line terminator and
                    // the file would otherwise end with an extra blank line.
                    str.Remove(str.Length - 1, 1);
                    file.WriteLine(str.ToString());
                }
            }
        }

        /// <summary>
        /// Runs on each timer tick. It snapshots the current frame and holds its own buffer lock
        /// for the duration. Under _lockObjForAnalysis it copies frame statistics into item 0 and
        /// per-ROI metadata into the items after it.
        /// </summary>
        private void UpdateAnalysisItems()
        {
            if (_disposed)
                return;

            // Local copy, so a concurrent UpdateAnalysisFrame replacing the field does not change
            // the frame used during this pass.
            var tmp = _analysisThreadFrame;
            if (tmp != null)
            {
                // A disposed frame is dropped, and the grid keeps its previous values until a new
                // frame arrives.
                if (tmp.IsDisposed)
                {
                    _analysisThreadFrame = null;
                    return;
                }
                // This pass's own lock id, released in finally, separate from the long-lived lock
                // held through _analysisThreadLockId.
                var lockId = tmp.LockBuffers();
                try
                {
                    lock (_lockObjForAnalysis)
                    {
                        if (RoiVideoAnalysisItems[0] is FrameVideoAnalysisItem FVAI)
                        {
                            FVAI.UpdateAnalysisItem(tmp, BackgroundMode != BackgroundMode.Off);
                        }

                        // Metadata entries are matched by position, so entry n updates item n+1.
                        // Example: 3 entries and 2 ROI items (Count 3) update items 1 and 2, and
                        // the third entry finds objectIndex 3 >= Count and is skipped. If a slot
                        // is not a RoiVideoAnalysisItem, the index does not advance, so the next
                        // entry tries the same slot.
                        var objectIndex = 1;

                        var roiMetaData = tmp.RoiMetaData;
                        if (roiMetaData != null)
                        {
                            var count = roiMetaData.Length;

                            foreach (var nmd in roiMetaData)
                            {
                                if (objectIndex > count || objectIndex >= RoiVideoAnalysisItems.Count)
                                    continue;

                                if (RoiVideoAnalysisItems[objectIndex] is RoiVideoAnalysisItem rvai)
                                {
                                    rvai.UpdateAnalysisItem(nmd);
                                    objectIndex++;
                                }
                            }
                        }

                        // Each item raises its property changes between SuspendNotifications and
                        // ResumeNotifications, after every value for this pass has been set.
                        RoiVideoAnalysisItems.SuspendNotifications();

                        foreach (var rvai in RoiVideoAnalysisItems)
                        {
                            rvai.RaisePropertiesChanged();
                        }

                        RoiVideoAnalysisItems.ResumeNotifications();
                    }
                }
                catch (Exception e)
                {
                    // Only the message is logged and the pass ends; the next tick tries again with
                    // whatever frame is current.
                    ErrorLogService.Error(
                        GetType(),
                        "Error updating the Analysis data",
                        e.Message);
                }
                finally
                {
                    // Releases this pass's lock whether the update succeeded or threw.
                    tmp?.ReleaseLock(lockId);
                }
            }
        }
        /// <summary>
        /// Only membership changes touch the list. Change returns early because values come from
        /// frame metadata on each tick. Add appends a new ROI item at the end, and Remove drops the
        /// first item whose Name matches the removed ROI.
        /// </summary>
        private void RoiConfiguration_RoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {
            if (e.RoiChangeType == RoiChangeType.Change)
                return;

            if (e.RoiChangeType == RoiChangeType.Add)
            {
                lock (_lockObjForAnalysis)
                {
                    RoiVideoAnalysisItems.Add(new RoiVideoAnalysisItem(e.Roi));
                }
            }
            else if (e.RoiChangeType == RoiChangeType.Remove)
            {
                lock (_lockObjForAnalysis)
                {
                    var itemToRemove = RoiVideoAnalysisItems.FirstOrDefault(x => x.Name == e.Roi.Name);
                    if (itemToRemove != null)
                    {
                        RoiVideoAnalysisItems.Remove(itemToRemove);
                    }
                }
            }
        }

        private void DisplaySettings_DisplayUnitsChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(TemperatureUnit));
        }

        #endregion Private Methods

        #region Internal Methods

        /// <summary>
        /// Releases the lock on the previous frame, stores the new one and locks it, so this field
        /// holds a lock on at most one frame at a time. Passing null releases the current frame and
        /// leaves the id at -1.
        /// </summary>
        internal void UpdateAnalysisFrame(ImageFrame frame)
        {
            if (_disposed)
                return;

            _analysisThreadFrame?.ReleaseLock(_analysisThreadLockId);
            _analysisThreadFrame = frame;
            _analysisThreadLockId = _analysisThreadFrame?.LockBuffers() ?? -1;
        }

        /// <summary>
        /// Lets callers refresh the grid at once instead of waiting for the next timer tick.
        /// </summary>
        internal void UpdateAnalysisNow()
        {
            UpdateAnalysisItems();
        }

        /// <summary>
        /// Replaces the reference and moves the change-event subscription from the previous
        /// configuration to the new one, and Dispose unsubscribes from whichever configuration is
        /// current.
        /// </summary>
        internal void UpdateRoiConfiguration(RoiConfiguration roiConfiguration)
        {
            if (_roiConfiguration != null)
                _roiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
            _roiConfiguration = roiConfiguration;
            // Subscribes only when the collection exists, because the handler adds to and removes
            // from RoiVideoAnalysisItems.
            if (_roiConfiguration != null && RoiVideoAnalysisItems != null)
                _roiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
        }

        /// <summary>
        /// _disposed is set first so timer callbacks or frame updates arriving during teardown
        /// return early; base.Dispose runs on every call, including repeated ones.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _globalTimerEntry?.Dispose();

                _analysisThreadFrame?.ReleaseLock(_analysisThreadLockId);

                if (_roiConfiguration != null)
                {
                    _roiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
                }
                if (ru != null)
                {
                    ru.DisplaySettings.DisplayUnitsChanged -= DisplaySettings_DisplayUnitsChanged;
                }

                // The update paths check _disposed and return before they would touch the nulled
                // collection.
                RoiVideoAnalysisItems = null;
            }
            base.Dispose();
        }
        #endregion Internal Methods
    }
}
