/*
 * Writes slag tag values to a CSV file, building on CsvLogger, with the file name fixed by the
 * start of the current hourly, daily, weekly or monthly period. The constructor first reloads the
 * slag settings from the application settings and picks the folder. It then builds a file-storage
 * LogSettings with a five-minute frequency, passes it to the base Initialize, and sets the file
 * path and CSV headers. AddDataTag reads the current value of each configured tag into
 * TagLogQueue; ValidateFilePath moves to a new file name when the period changes. ReInitialize
 * swaps in new settings and first moves an existing file with the new name to a numbered name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Logging;
using DalneTec.Common.Model;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.DataLoggers.Csv;
using DalneTec.Tags;

namespace DalneTec.Processors.Logging
{
    public class SDSLogProcess : CsvLogger
    {
        public Queue<DataTag> TagLogQueue
        {
            get { return _tagLogQueue; }
        }

        /// <summary>
        /// Filled by AddDataTag and exposed through TagLogQueue; this class itself never dequeues
        /// from it.
        /// </summary>
        private Queue<DataTag> _tagLogQueue = new Queue<DataTag>();

        #region Private Variables
        /// <summary>
        /// Folder for the CSV files, set by InitializeStorage and used in the storage
        /// configuration.
        /// </summary>
        private string _logFilePath;
        private SlagSettings _slagSettings;
        private string _deviceName;
        private readonly TagStore _tagStore;
        private string _ext = ".csv";
        private IDisposable _unsubscriber;
        private SettingsBase _settings;
        public LogIntervalType LogInterval { get; set; }
        public bool IsSaveSummaryToCsv { get; set; }
        public LogSettings LogSettings { get; set; }
        #endregion

        #region Public Methods
        public SDSLogProcess(SlagSettings slagSettings, string deviceName)
        {
            _slagSettings = slagSettings;
            _deviceName = deviceName;
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            // Must run before InitializeLogSettings, which puts _logFilePath into the storage
            // configuration; it also replaces the slagSettings argument with settings parsed from
            // the application settings.
            InitializeStorage();
            base.Initialize(InitializeLogSettings());
            LogInterval = _slagSettings.LogSettings.SelectedLogInterval;

            InitializeSdsCsvLogger();

        }

        private LogSettings InitializeLogSettings()
        {
            LogStorageConfiguration logStorageConfiguration = new LogStorageConfiguration(LogStorageType.FileStorage, _logFilePath, "CSV");
            // The frequency is fixed at five minutes, whatever the slag settings hold.
            LogSettings  = new LogSettings(LogType.Slag, _deviceName, TimeSpan.FromMinutes(5), _slagSettings.LogSettings.SelectedTagIds, logStorageConfiguration);
            return LogSettings;
        }

        private void InitializeStorage(bool isFirstTime = true)
        {
           // Settings are parsed afresh on every call, so interval and CSV flag always come from
           // the stored application settings.
           _slagSettings = SlagSettings.FromString(_settings.ApplicationSettings.GetSetting(SlagSettings.SettingsName).Value);
           IsSaveSummaryToCsv = _slagSettings.LogSettings.IsLogToCSV;
            // First call: the folder is the recording path or the custom location; later calls
            // keep the current LogSettings path when it is not empty, and otherwise the previous
            // folder.
            if (isFirstTime)
            {
              if(_slagSettings.LogSettings.IsUseSameFolderAsErfx)
                _logFilePath = _settings.DataManagementSettings.RecordingPath;
              else
                    _logFilePath = _slagSettings.LogSettings.CustomLogFileLocation;
            }
            else {
                // In this case this LogSettings is swaped with the other one to , Below path can be used.
                if (!string.IsNullOrEmpty(LogSettings.LogStorageConfiguration.FilePath))
                     _logFilePath = LogSettings.LogStorageConfiguration.FilePath;
            }


        }

        public void AddDataTag()
        {
            foreach (var _tagConfiguration in LogSettings.TagIDs)
            {
                DataTag dataTag = new DataTag();
                dataTag.TagName = _tagConfiguration.TagName;
                dataTag.DeviceName = _tagConfiguration.DeviceName;
                dataTag.DateTime = DateTime.Now;
                object value = _tagStore.ReadTagValue<object>(_tagConfiguration);

                // Null values are skipped, so the queue can hold fewer records than there are
                // configured tags.
                if (value != null)
                {
                    if (value is TimedDouble)
                    {
                        // Rounded to two decimals, so 12.3456 becomes 12.35.
                        dataTag.Value = Math.Round(((TimedDouble)value).Value, 2);
                        dataTag.DataContext = Convert.ToInt16( TagDataContext.Unknown);
                    }
                    else if (value is DateTime || value is bool)
                    {
                        // DateTime and bool values only get DataContext 0; Value is left unset.
                        dataTag.DataContext = 0;
                    }
                    else
                    {
                        dataTag.Value = Math.Round(Convert.ToDouble(value), 2);
                    }
                    _tagLogQueue.Enqueue(dataTag);
                }

            }
      
        }

        public void ReInitialize(LogSettings logsettings)
        { 
            // Assigned first because InitializeStorage(false) reads its file path.
            LogSettings = logsettings;
            InitializeStorage(false);
            LogInterval = _slagSettings.LogSettings.SelectedLogInterval;
            base.Initialize(logsettings);
            InitializeSdsCsvLogger(true);

        }

        private void InitializeSdsCsvLogger(bool isRenameOldFile =false)
        {
            var filePath = GetNewFileName();

            // _filePath, _tagHeaders and _logPath belong to CsvLogger; this class only assigns or
            // reads them.
            this._filePath = filePath;
            if (isRenameOldFile && File.Exists(_filePath)) 
            {
                // An existing file with the new name is moved aside so that writing starts in a
                // fresh file.
                var newFilePath = GetUniqueFilename(_filePath);
                System.IO.File.Move(_filePath, newFilePath);
            }
                
            this._tagHeaders = LogSettings.TagIDs;
        }

        private string GetUniqueFilename(string basePath)
        {
            var basePathWithoutExtension = Path.GetFileNameWithoutExtension(basePath);
            var basePathDirectory = Path.GetDirectoryName(basePath);
            var extension = Path.GetExtension(basePath);

            var finalPath = basePath;
          

            var i = 1;


            // Numbering always starts from the base name: "LandData X.csv" becomes "LandData
            // X_1.csv", or "LandData X_2.csv" if that one exists too.
            while (File.Exists(finalPath))
            {
                var num = $"{basePathWithoutExtension}_{i}{extension}";

                finalPath = Path.Combine(basePathDirectory, num);
                i++;
            }
            return finalPath;
        }

        /// <summary>
        /// Updates the file path to the file name of the current log interval.
        /// </summary>
        public void ValidateFilePath()
        {
            // With hourly files, a call at 10:59 and one at 11:00 give different names, so the
            // path switches; unlike ReInitialize, no file is moved.
            var filePath = GetNewFileName();

            if (this._filePath != filePath)
                this._filePath = filePath;
        }

        private string GetNewFileName()
        {
            // Create the SDS csv file name in the appropriate format.
            DateTime dateTimeSelected = DateTime.Now;
            DateTime dateTime;

            string start = string.Empty;
            if (_slagSettings.LogSettings.SelectedLogInterval == LogIntervalType.Hourly)
            {
                // The time is cut to the start of the hour, so 14:37:05 gives a name ending in
                // "-14-00-00".
                dateTime = new DateTime(dateTimeSelected.Year, dateTimeSelected.Month, dateTimeSelected.Day, dateTimeSelected.Hour, 0, 0);
                start = dateTime.ToString("yyyy-MM-dd-HH-mm-ss");
            }
            else if (_slagSettings.LogSettings.SelectedLogInterval == LogIntervalType.Daily)
            {
                dateTime = new DateTime(dateTimeSelected.Year, dateTimeSelected.Month, dateTimeSelected.Day, 0, 0, 0);
                start = dateTime.ToString("yyyy-MM-dd-HH-mm-ss");
            }
            else if (_slagSettings.LogSettings.SelectedLogInterval == LogIntervalType.Weekly)
            {
                dateTime = dateTimeSelected.Date;

                //to calculate starting of a week.
                dateTime = dateTime.AddDays(-((int)(dateTimeSelected.DayOfWeek)));

                int startingDay = dateTime.Day;
                dateTime = new DateTime(dateTime.Year, dateTime.Month, startingDay, 0, 0, 0);

                start = dateTime.ToString("yyyy-MM-dd-HH-mm-ss");
            }
            else if (_slagSettings.LogSettings.SelectedLogInterval == LogIntervalType.Monthly)
            {
                // Monthly names use the current month at 01:01:01; in March the name is
                // "…-03-01-01-01-01".
                dateTime = new DateTime(dateTimeSelected.Year, dateTimeSelected.Month, 1, 1, 1, 1);
                start = dateTime.ToString("yyyy-MM-dd-HH-mm-ss");
            }

            // When no interval matches, start stays empty and the name is "LandData .csv".
            return Path.Combine(_logPath, "LandData " + start + _ext);
        }
        #endregion
    }
}
