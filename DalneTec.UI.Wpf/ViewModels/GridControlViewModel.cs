/*
 * Shows logged tag values as a table, with one row per timestamp and one column per logged tag,
 * each value converted to display units and formatted with two decimals. Rows come either from
 * imported data held by the DataDisplayManager (ShowCSVData) or from a DataLogService query over
 * the manager's StartTime to EndTime. That query runs when the manager's date range or play/pause
 * state changes and CanFilterDate is true. The manager's LoggingTagList is shared state:
 * SetLogging writes it, Columns exposes it, and ShowLoggedData uses its order for column
 * positions. Dispose detaches the handlers from the manager's events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CommonServiceLocator;

using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Model;
using DalneTec.Common.Settings;
using DalneTec.Processors.Logging;
using DalneTec.UI.Wpf.Converters;

using Telerik.Windows.Data;

namespace DalneTec.UI.Wpf.ViewModels;

public class GridControlData
{
    public GridControlData(int colCount, DateTime timeStamp)
    {
        this.TagValues = new List<string>();
        // Pads the row with colCount empty strings so each column has a slot that can be replaced
        // by index. A count of 0 gives an empty row that values are appended to.
        while (this.TagValues.Count < colCount)
            this.TagValues.Add("");
        this.TimeStamp = timeStamp;
    }

    public DateTime TimeStamp { get; private set; }
    public IList<string> TagValues { get; private set; }
}

public class GridControlViewModel : MessageViewModel, IDisposable
{
    private DataDisplayManager _displayManager;
    private RadObservableCollection<GridControlData> _loggedData = new();
    private bool _disposed;

    public GridControlViewModel(DataDisplayManager displayManager)
    {
        _displayManager = displayManager;

        // A manager shared with other views keeps its playback state. An unshared one is paused
        // and switched away from instrument data.
        if (!_displayManager.IsShared)
        {
            _displayManager.IsPlaying = false;
            _displayManager.IsInstrumentData = false;
        }

        _displayManager.DateRangeChanged += DisplayManager_DateRangeChanged;
        _displayManager.PlayPauseChanged += DisplayManager_PlayPauseChanged;
        SetLogging(ru.LogGroupConfiguration);
    }
    public GridControlViewModel(DataDisplayManager displayManager, bool isHistoricalTrend)
    {
        // This overload subscribes to no manager events, skips SetLogging and pauses the manager
        // whether or not it is shared. Columns then shows whatever tag list the manager already
        // holds.
        _displayManager = displayManager;

            _displayManager.IsPlaying = false;
            _displayManager.IsInstrumentData = false;        
    }


    public DataDisplayManager DisplayManager
    {
        get => _displayManager;
    }

    public List<TagId> Columns { get => _displayManager.LoggingTagList; }
    public RadObservableCollection<GridControlData> GridData
    {
        get { return _loggedData; }
    }

    public string FileName { get; set; }

    /// <summary>
    /// Builds rows from the imported data in LoggingTagsByDateTime. Each row gets its values in
    /// dequeue order, and invalid tags get an empty value.
    /// </summary>
    public void ShowCSVData()
    {
        GridData.Clear();

        ConcurrentQueue<GridControlData> fetchedData = new();

        this.RaisePropertyChanged(nameof(this.Columns));

        foreach (KeyValuePair<DateTime, DisplayTags> dataByColumns in _displayManager.LoggingTagsByDateTime)
        {
            if (_displayManager.LoggingTagsByDateTime.TryGetValue(dataByColumns.Key, out var tags))
            {
                // The row starts empty, so its width is the number of tags dequeued for this time,
                // not Columns.Count. Example: a converted value of 3.14159 is shown as "3.14".
                GridControlData gridControlData = new(0, dataByColumns.Key);
                while (tags.TryDequeue(out var tag))
                {
                    if (tag.IsValid)
                    {
                        string val = MetricToDisplayUnitConverter.Convert(tag.Value, tag.DataContext).ToString("F2");
                        gridControlData.TagValues.Add(val);
                    }
                    else
                    {
                        gridControlData.TagValues.Add("");
                    }
                }
                fetchedData.Enqueue(gridControlData);
            }
        }

        GridData.Clear();
        GridData.AddRange(fetchedData);
    }
    protected override void SettingChanged(object sender, SettingChangedEventArgs eventArgs)
    {
        base.SettingChanged(sender, eventArgs);
        // Only a change to the "LogSettings" setting rebuilds the column list.
        if (eventArgs.SettingName == "LogSettings")
        {
            SetLogging(ru.LogGroupConfiguration);
        }
    }

    /// <summary>
    /// Because this is async void, the caller cannot await completion, and an exception from the
    /// query does not come back to it.
    /// </summary>
    public async void GetQueryDataStorage()
    {
        await this.QueryDataFromStorage();
    }

    public void SetLogging(LogGroupConfiguration logConfig)
    {
        // Concatenates the TagIDs of every LogSettings entry in collection order and keeps
        // duplicates. A tag's position in this list becomes its column index in ShowLoggedData.
        List<TagId> LoggedTags = new();
        foreach (LogSettings settings in logConfig.LogSettingsCollection)
        {
            foreach (TagId tag in settings.TagIDs)
            {
                LoggedTags.Add(tag);
            }
        }
        _displayManager.LoggingTagList = LoggedTags;
        this.RaisePropertyChanged(nameof(this.Columns));
    }

    private void ShowLoggedData(IEnumerable<DataTag> loggedDataTags, DateTime queryStart, DateTime queryEnd)
    {
        GridData.Clear();

        if (loggedDataTags.Any())
        {
            ConcurrentQueue<GridControlData> fetchedData = new();
            GridControlData currentData = null;
            foreach(DataTag tag in loggedDataTags)
            {
                int idx = this.FindLoggedTagIndex(tag.TagId);
                if (idx >= 0)
                {
                    // A new row starts when the tag's time is more than 10 ticks (1 microsecond)
                    // from the current row's time. Only the latest row is compared, so tags have
                    // to arrive grouped by time. Example with columns [A, B]: A at t, B at t + 5
                    // ticks and A at t + 1 s give rows t: [A, B] and t + 1 s: [A, ""].
                    if ((currentData == null) || ((currentData.TimeStamp - tag.DateTime).Duration() > new TimeSpan(10)))
                    {
                        currentData = new(_displayManager.LoggingTagList.Count, tag.DateTime);
                        fetchedData.Enqueue(currentData);
                    }

                    // Insert followed by RemoveAt replaces slot idx and keeps the row at
                    // LoggingTagList.Count entries. A tag without a value stores null, unlike the
                    // "" left in untouched columns, and a second tag for the same column in one
                    // row overwrites the first.
                    currentData.TagValues.Insert(idx,
                        tag.Value.HasValue ? MetricToDisplayUnitConverter.Convert(tag.Value.Value, (TagDataContext)tag.DataContext.Value).ToString("F2") : null);
                    currentData.TagValues.RemoveAt(idx + 1);
                }
            }

            GridData.AddRange(fetchedData);
        }
    }

    private int FindLoggedTagIndex(string tagId)
    {
        // Matches by the TagId's string form, then IndexOf gives the position of the first entry
        // equal to the match. The result -1 makes ShowLoggedData skip the tag.
        TagId id = _displayManager.LoggingTagList.FirstOrDefault(colId => colId.ToString() == tagId);
        if (id != null)
        {
            return _displayManager.LoggingTagList.IndexOf(id);
        }
        return -1;
    }
    private async void DisplayManager_DateRangeChanged(object sender, EventArgs e)
    {
        if (_displayManager.CanFilterDate)
        {
            await this.QueryDataFromStorage();
        }
    }

    private async void DisplayManager_PlayPauseChanged(object sender, EventArgs e)
    {
        if (_displayManager.CanFilterDate)
        {
            await this.QueryDataFromStorage();
        }
    }

    private async Task QueryDataFromStorage()
    {
        var dataLogService = ServiceLocator.Current.GetInstance<DataLogService>();

        // Polls CanQuery up to 19 times at 100 ms intervals, about 1.9 s, because the
        // pre-decrement ends the loop when tryCount reaches 0. If the service is still not ready,
        // the method returns and the grid is left unchanged.
        int tryCount = 20;
        while (!dataLogService.CanQuery() && --tryCount > 0)
            await Task.Delay(100);

        if (!dataLogService.CanQuery())
            return;

        var dataTags = await dataLogService.QueryLog(_displayManager.StartTime, _displayManager.EndTime);
        // A null result keeps the current rows, while an empty result clears the grid inside
        // ShowLoggedData.
        if (dataTags != null)
        {
            this.ShowLoggedData(dataTags, _displayManager.StartTime, _displayManager.EndTime);
        }
    }

    #region IDisposable Support

    public override void Dispose()
    {
        // The flag turns every Dispose call after the first into a no-op.
        if (!_disposed)
        {
            _disposed = true;

            base.Dispose();

            _displayManager.DateRangeChanged -= DisplayManager_DateRangeChanged;
            _displayManager.PlayPauseChanged -= DisplayManager_PlayPauseChanged;
        }
    }

    #endregion
}
