using DalneTec.Common;
using DalneTec.Tags;
using Prism.Commands;
using Prism.Mvvm;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using DalneTec.Processors.Logging;
using DalneTec.Common.Enumerations;
using System.Globalization;

namespace DalneTec.UI.Wpf.ViewModels
{
    // Manages all the data settings, display settings for the Detail and Trend views
    public class DataDisplayManager : BindableBase, IObserver<Tag>, IDisposable
    {
        #region Interfaces
        // notifies subscribers that a view accessing this singleton determined that the refresh rate of the graph should change by whatever amount
        public event EventHandler<EventArgs> RefreshRateChanged;
        // notifies subscribers that a view accessing this singleton determined that the time should be shited by whatever amount
        public event EventHandler<EventArgs> DateRangeChanged;
        // notifies subscribers that a view accessing this singleton determined that the play/pause state should be changed 
        public event EventHandler<EventArgs> PlayPauseChanged;
        // notifies subscribers that a view accessing this singleton determined that the data source should be changed 
        public event EventHandler<EventArgs> DataSourceChanged;
        #endregion

        #region Properties

        // set the master set of time in the view model. The view will time shift this accordingly,
        // then set the settings,graph, and all other data sources that are reading the manager will read off this as source of truth
        public DateRange XAxisRange { get; set; }
        //Set the minimum interval between logged points
        public long MinLogIntervalMs { get; set; } = 1;
        #endregion
        #region Data Setup

        /// <summary>
        /// While these stay null, the range follows the clock: the last ten minutes up to now.
        /// </summary>
        private DateTime? _startTime;
        private DateTime? _endTime;

        // we want to maintain one set of data and reference it instead of trying to rebuild the data every timestamp in both the main model and the views
        // we wont know what tags were selected until runtime, so we need this to scale and keep track of them accordingly
        private bool _isInstrumentData = true;
        private DataLogService _dataLogService;
        private bool _isPlaying = true;
        private int _refreshRateMS = 100;
        private readonly bool _isShared;
        private ConcurrentDictionary<TagId, DisplayTags> _tagsById = new ConcurrentDictionary<TagId, DisplayTags>();
        private ConcurrentDictionary<TagId, DisplayTags> _loggingTagsById = new ConcurrentDictionary<TagId, DisplayTags>();
        // asynchronous collection to support calculated values, which can occur as tags are updated
        private List<TagId> _tagList = new List<TagId>();
        private List<TagId> _loggingTagList = new List<TagId>();
        private ConcurrentDictionary<DateTime, DisplayTags> _loggingTagsByDateTime = new ConcurrentDictionary<DateTime, DisplayTags>();

        private Stopwatch _intervalTimer = new Stopwatch();

        #endregion

        #region Constructors

        // primary constructor for the singleton. It builds the command interface with buttons for the main graph
        public DataDisplayManager(bool isShared)
        {
            _isShared = isShared;
            DataValiditySpan = new TimeSpan(0, 0, 30);

            AllDataCommand = new DelegateCommand(() =>
            {
                ToggleDataDisplay(showAll: true);
            });

            LoggedDataCommand = new DelegateCommand(() =>
            {
                ToggleDataDisplay(showAll: false);
            });

            PlayPauseToggleCommand = new DelegateCommand(TogglePlayPause);

            ResetTimeCommand = new DelegateCommand(ResetTime);

            _dataLogService = CommonServiceLocator.ServiceLocator.Current.GetInstance<DataLogService>();
            _dataLogService.LogProcessChanged += DataLogService_LogProcessChanged;

            foreach (var process in _dataLogService.LogProcesses)
            {
                TagLogEventManager.AddHandler(process, TagLogged);
            }

            _intervalTimer.Start();

        }

        #endregion
        #region Commands

        // command to flip to shared view
        public ICommand AllDataCommand { get; private set; }
        // command to flip to session unique view
        public ICommand LoggedDataCommand { get; private set; }
        // command to flip to flip the play/pause button
        public ICommand PlayPauseToggleCommand { get; private set; }
        // command to reset the clock to the current timestamp
        public ICommand ResetTimeCommand { get; private set; }

        #endregion
        #region Accessors

        // determines if this is the shared or unique manager
        public bool IsShared
        {
            get { return _isShared; }
        }
        // start time value for the graph
        public DateTime StartTime
        {
            get
            {
                if (_startTime.HasValue)
                {
                    return _startTime.Value;
                }

                // With no start time stored, the window is recalculated on every read, so it keeps
                // moving forward.
                return DateTime.Now - new TimeSpan(hours: 0, minutes: 10, seconds: 0);
            }
            set
            {
                _startTime = value;
                RaisePropertyChanged(nameof(StartTime));
                FireDateRangeChanged();
            }
        }
        // end time value for the graph
        public DateTime EndTime
        {
            get
            {
                if (_endTime.HasValue)
                {
                    return _endTime.Value;
                }
                return DateTime.Now;
            }
            set
            {
                _endTime = value;
                RaisePropertyChanged(nameof(EndTime));
                FireDateRangeChanged();
            }
        }
        // determines the mode of the button panel. If this is set to false, its in "saved data" mode
        // otherwise, it will display all the data coming off the tag list for the selected device
        public bool IsInstrumentData
        {
            get { return _isInstrumentData; }
            set
            {
                _isInstrumentData = value;
                RaisePropertyChanged(nameof(IsInstrumentData));
                RaisePropertyChanged(nameof(CanFilterDate));
                FireDataSourceChanged();
            }
        }
        // determines if the play/pause button is playing. If this is set to false, the graph will pause scrolling
        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                // Change notifications and the event only fire when the value really changes.
                if (_isPlaying != value)
                {
                    _isPlaying = value;
                    RaisePropertyChanged(nameof(IsPlaying));
                    RaisePropertyChanged(nameof(CanFilterDate));
                    FirePlayPauseChanged();
                }
            }
        }
        // checks if IsPlaying is true or if the Data source is the plugged in instrument
        public bool CanFilterDate
        {
            get
            {
                // A date filter is only allowed for paused, saved data; live instrument data
                // always scrolls.
                return !IsPlaying && !IsInstrumentData;
            }
        }
        // time in seconds to discard old, but valid data
        public TimeSpan DataValiditySpan { get; set; }
        // value in ms to determine hom many ms between each tick.
        public int RefreshRateMS
        {
            get
            {
                return _refreshRateMS;
            }
            set
            {
                // Values outside 100 to 1000 ms are ignored without notice; the old rate is kept
                // and no event fires.
                if (value >= 100 && value <= 1000)
                {
                    _refreshRateMS = value;
                    RaisePropertyChanged(nameof(RefreshRateMS));
                    FireRefreshRateChanged();
                }
            }
        }
        // collection of asynchronous data streams, indexed by tagId
        public ConcurrentDictionary<TagId, DisplayTags> TagsById
        {
            get
            {
                return _tagsById;
            }
            set
            {
                _tagsById = value;
                RaisePropertyChanged(nameof(TagsById));
            }
        }
        public ConcurrentDictionary<DateTime, DisplayTags> LoggingTagsByDateTime
        {
            get
            {
                return _loggingTagsByDateTime;
            }
            set
            {
                _loggingTagsByDateTime = value;
                RaisePropertyChanged(nameof(LoggingTagsByDateTime));
            }
        }
        // collection of asynchronous data streams, indexed by tagId
        public ConcurrentDictionary<TagId, DisplayTags> LoggingTagsById
        {
            get
            {
                return _loggingTagsById;
            }
            set
            {
                _loggingTagsById = value;
                RaisePropertyChanged(nameof(LoggingTagsById));
            }
        }
        // list of tagIds that each view should maintain
        public List<TagId> TagList
        {
            get
            {

                return _tagList;
            }
            set
            {
                _tagList = value;
                RaisePropertyChanged(nameof(TagList));
            }
        }
        public List<TagId> LoggingTagList
        {
            get
            {
                return _loggingTagList;
            }
            set
            {
                _loggingTagList = value;
                RaisePropertyChanged(nameof(LoggingTagList));
            }
        }
        #endregion

        #region Command methods
        // toggle the date and time settings
        private void ToggleDataDisplay(bool showAll)
        {
            IsInstrumentData = showAll;
        }
        // change the data/time to match the play/pause setting
        private void TogglePlayPause()
        {
            // The IsPlaying setter has already fired PlayPauseChanged, so the call at the end
            // fires it a second time.
            IsPlaying = !IsPlaying;
            // show time as duration
            if (!IsPlaying)
            {
                // On pause the backing fields are set directly, so DateRangeChanged is not fired;
                // subscribers get the new range through PlayPauseChanged.
                _endTime = DateTime.Now;
                _startTime = _endTime - new TimeSpan(hours: 0, minutes: 10, seconds: 0);
                RaisePropertyChanged(nameof(EndTime));
                RaisePropertyChanged(nameof(StartTime));
            }
            FirePlayPauseChanged();
        }
        private void ResetTime()
        {
            _endTime = DateTime.Now;
            _startTime = _endTime - new TimeSpan(hours: 0, minutes: 10, seconds: 0);
            RaisePropertyChanged(nameof(EndTime));
            RaisePropertyChanged(nameof(StartTime));
            FireDateRangeChanged();
        }
        #endregion
        #region Private methods

        // fire a refresh rate changed event
        private void FireRefreshRateChanged()
        {
            var handler = RefreshRateChanged;
            handler?.Invoke(this, new EventArgs());
        }
        // fire a date range changed event
        private void FireDateRangeChanged()
        {
            var handler = DateRangeChanged;
            handler?.Invoke(this, new EventArgs());
        }
        // fire a play pause change
        private void FirePlayPauseChanged()
        {
            var handler = PlayPauseChanged;
            handler?.Invoke(this, new EventArgs());
        }
        // fire a data source change
        private void FireDataSourceChanged()
        {
            var handler = DataSourceChanged;
            handler?.Invoke(this, new EventArgs());
        }
        #endregion

        /// <summary>
        /// Only tags listed in LoggingTagList are kept; all other logged tags are dropped.
        /// </summary>
        private void TagLogged(object sender, TagLogEventArgs eventArgs)
        {
            if (eventArgs.Tag == null)
            {
                return;
            }
            Tag tag = eventArgs.Tag;

            if (LoggingTagList.Contains(tag.Id))
            {
                // The check and the add are separate steps, but TryAdd leaves an existing queue in
                // place, so a race never replaces collected data.
                if (!LoggingTagsById.ContainsKey(tag.Id))
                {
                    LoggingTagsById.TryAdd(tag.Id, new DisplayTags());
                }

                LoggingTagsById[tag.Id].Enqueue(tag);
            }
        }

        private void DataLogService_LogProcessChanged(object sender, ProcessConfigurationChangedEventArgs e)
        {
            if (e.ProcessChangeType == ProcessChangeType.Add)
            {
                // Handlers follow log processes as they are added or removed, so processes created
                // after construction are covered too.
                TagLogEventManager.AddHandler(e.LogProcess, TagLogged);
            }
            else if (e.ProcessChangeType == ProcessChangeType.Remove)
            {
                TagLogEventManager.RemoveHandler(e.LogProcess, TagLogged);
            }
        }
        private bool IsTemperatureUnit(string header)
        {
            if (header == "[Temperature Unit in(C)]" || header == "[Temperature Unit in(F)]" || header == "[Temperature Unit in(K)]")
            {
                return true;
            }
            return false;
        }
        #region Subscription methods when a subscription is on

        public void OnNext(Tag tag)
        {
            if (TagList.Contains(tag.Id))
            {
                // Uses time since construction, not wall clock, to throttle samples.
                long timestamp = _intervalTimer.ElapsedMilliseconds;
                DisplayTags tags;
                if (TagsById.TryGetValue(tag.Id, out tags))
                {
                    // A sample is only kept if more than MinLogIntervalMs have passed since the
                    // last kept one. With the default of 1, samples at 10 and 11 ms are both kept
                    // only if the gap is over 1 ms, so the 11 ms sample is dropped.
                    if (tags.LastLogTimestamp + MinLogIntervalMs < timestamp)
                    {
                        tags.Enqueue(tag);
                        tags.LastLogTimestamp = timestamp;
                    }
                }
                else
                {
                    tags = new DisplayTags();
                    tags.Enqueue(tag);
                    tags.LastLogTimestamp = timestamp;
                    // The first sample of a tag creates its queue and is always kept.
                    TagsById.TryAdd(tag.Id, tags);

                }
            }
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
        /// <summary>
        /// Only the LogProcessChanged subscription is removed; the TagLogged handlers added to each
        /// log process are not removed here.
        /// </summary>
        public void Dispose()
        {
            if (_dataLogService != null)
            {
                _dataLogService.LogProcessChanged -= DataLogService_LogProcessChanged;
            }
        }
        #endregion
        #region TestMethods
        /// <summary>
        /// This presumes a single device and will not work with multiple device
        /// </summary>
        /// <param name="file"></param>
        public void ReadCSVFile(string file)
        {
            int linesToRead, colsToRead;
            string[] header, data;

            Dictionary<int, TagId> tagIdByIndex = new Dictionary<int, TagId>();
            TagDataContext dataContext = TagDataContext.TemperatureC;
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            try
            {
                // The first line is the header and the second is the first data row; with fewer
                // than two lines nothing changes.
                string[] lines = File.ReadAllLines(file);
                if (lines == null || lines.Length < 2)
                {
                    return;
                }
                header = lines[0].Split(',');
                linesToRead = (lines.Length - 1);
                colsToRead = (header.Length);
                // The tag lists are replaced and the existing dictionaries are emptied, so queues
                // from earlier loads are dropped.
                TagList = new List<TagId>();
                LoggingTagList = new List<TagId>();
                TagsById.Clear();
                LoggingTagsById.Clear();
                LoggingTagsByDateTime.Clear();
                // Device names and temperature units are read from the first data row only.
                string[] row = lines[1].Split(',');
                for (int i = 0; i < header.Length; i++)
                {
                    if (header[i] == "[Device]")
                    {
                        string devName = row[i];
                        // Every column after a "[Device]" column, up to the next one, becomes a
                        // tag of that device; temperature-unit columns are skipped.
                        for (int j = i + 1; j < header.Length; j++)
                        {
                            if (header[j] == "[Device]")
                            {
                                break;
                            }
                            if (header[j] == "[Device]" || IsTemperatureUnit(header[j]))
                            {
                                continue;
                            }

                            string tagName = header[j].Trim(new char[] { '[', ']' });
                            TagId tagId = new TagId(devName, tagName);

                            // Two "[Device]" columns followed by the same column index would make
                            // Add throw; the catch below then ends the load.
                            tagIdByIndex.Add(j, tagId);
                            TagList.Add(tagId);
                            TagsById.TryAdd(tagId, new DisplayTags());

                            LoggingTagList.Add(tagId);
                            LoggingTagsById.TryAdd(tagId, new DisplayTags());
                        }
                    }
                    if (IsTemperatureUnit(header[i]))
                    {
                        // Any unit value other than "C" or "F" is treated as Kelvin.
                        if (row[i] == "C")
                        {
                            dataContext = TagDataContext.TemperatureC;
                        }
                        else if (row[i] == "F")
                        {
                            dataContext = TagDataContext.TemperatureF;
                        }
                        else
                        {
                            dataContext = TagDataContext.TemperatureK;
                        }
                    }
                }

                // Each row's columns 0 and 1 hold the date and the time as the data loggers write
                // them, e.g. "2020-01-02" and "03:04:05.678".
                for (int i = 0; i < linesToRead; i++)
                {
                    data = lines[i + 1].Split(',');
                    // The first row with the wrong column count stops the load; rows before it
                    // stay loaded and the time range is not set.
                    if (data.Length != colsToRead)
                    {
                        return;
                    }
                    DateTime dateTime = DateTime.ParseExact(data[0] + " " + data[1], "yyyy-MM-dd " + Formats.DisplayTimeMillisecond, CultureInfo.CurrentCulture);

                    // start begins at the time of loading, so it only moves back for past
                    // timestamps; end takes the last row, assuming rows are in time order.
                    if (dateTime < start)
                    {
                        start = dateTime;
                    }
                    end = dateTime;

                    // Rows with the same timestamp share one queue.
                    LoggingTagsByDateTime.TryAdd(dateTime, new DisplayTags());

                    for (int j = 0; j < colsToRead; j++)
                    {

                        if (tagIdByIndex.ContainsKey(j))
                        {
                            var tagId = tagIdByIndex[j];
                            double value;
                            // A value that cannot be parsed is stored as 0, with no error.
                            double.TryParse(data[j], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
                            var timedValue = new TimedDouble(value, dateTime);
                            TagsById[tagId].Enqueue(new Tag(tagId, "", typeof(TimedDouble), timedValue, new TimedDouble(0), new TimedDouble(2000), TagState.Good, TagAccess.Read, TagUserLevel.Customer, TagStatus.Good, tagDataContext: dataContext));
                            LoggingTagsById[tagId].Enqueue(new Tag(tagId, "", typeof(TimedDouble), timedValue, new TimedDouble(0), new TimedDouble(2000), TagState.Good, TagAccess.Read, TagUserLevel.Customer, TagStatus.Good, tagDataContext: dataContext));
                            LoggingTagsByDateTime[dateTime].Enqueue(new Tag(tagId, "", typeof(TimedDouble), timedValue, new TimedDouble(0), new TimedDouble(2000), TagState.Good, TagAccess.Read, TagUserLevel.Customer, TagStatus.Good, tagDataContext: dataContext));
                        }
                    }
                }

                // Each setter fires DateRangeChanged, so subscribers are notified twice.
                StartTime = start;
                EndTime = end;
                var range = new DateRange(start, end);
                this.XAxisRange = range;

            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Error while loading the CSV file", e, nameof(ReadCSVFile));
            }
        }
        #endregion
    }
}
