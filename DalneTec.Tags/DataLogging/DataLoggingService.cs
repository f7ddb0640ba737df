/*
 * Keeps one logging strategy per configured logging group, keyed by the group's ID. The
 * constructor loads the group list from the shared settings. It then builds and configures a
 * strategy for each group, and starts the ones marked IsLogging. Adding and removing a group keep
 * the settings' group list and the strategy dictionary in step, and both write the list back to
 * settings. A settings-changed handler refreshes the cached list when
 * DataLoggingSettingsConfiguration is replaced, but it does not rebuild running strategies.
 */
#region usings

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Timers;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.DALTATO.Common;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common.EntityDataModel;

#endregion usings

namespace DalneTec.Tags.DataLogging
{
    public class DataLoggingService
    {
        private DataLoggingSettings _dataLoggingSettings;
        private SettingsBase _settings;
        /// <summary>
        /// Maps a logging group ID to the strategy built for it; entries are added in
        /// ResolveDataLoggingStrategy and removed in RemoveLoggingGroup.
        /// </summary>
        private Dictionary<Guid, IDataLoggingStrategy> _strategyDictionary;

        public DataLoggingService(SettingsBase settings)
        {
            _settings = settings;

            // Registers SettingChanged so the cached _dataLoggingSettings follows later
            // replacements of DataLoggingSettingsConfiguration.
            SettingChangedEventManager.AddHandler(_settings, SettingChanged);

            _strategyDictionary = new Dictionary<Guid, IDataLoggingStrategy>();

            InitConfig();

            // Must follow InitConfig, because LoggingGroups dereferences _dataLoggingSettings and
            // would throw while it is still null.
            DoLogging();
        }

        public IDataLoggingStrategy GetDataLoggingStrategy(LoggingGroupConfiguration loggingGroupConfiguration)
        {
            // Throws KeyNotFoundException for a group whose strategy was never resolved or has
            // already been removed.
            return _strategyDictionary[loggingGroupConfiguration.ID];
        }

        private IDataLoggingStrategy ResolveDataLoggingStrategy(LoggingGroupConfiguration loggingGroupConfiguration)
        {
            DataLoggingStrategyEnum strategyType = loggingGroupConfiguration.StrategyConfiguration.StrategyType;

            IDataLoggingStrategy dataLoggingStrategy;

            switch (strategyType)
            {
                // Conditional and all-data groups share the same strategy class; with no condition it logs
                // every sample.
                case DataLoggingStrategyEnum.Conditional:
                    dataLoggingStrategy = new ConditionalDataLoggingStrategy();
                    break;
                case DataLoggingStrategyEnum.AllData:
                    dataLoggingStrategy = new ConditionalDataLoggingStrategy();
                    break;
                case DataLoggingStrategyEnum.TimeBased:
                    dataLoggingStrategy = new TimeBasedDataLoggingStrategy();
                    break;
                default:
                    throw new Exception();
            }

            // An existing entry for the ID is kept, and the returned instance is stored only when
            // the ID is new. This is why EditLoggingGroup removes the entry before adding the
            // group again.
            if (!_strategyDictionary.ContainsKey(loggingGroupConfiguration.ID))
            {
                _strategyDictionary.Add(loggingGroupConfiguration.ID, dataLoggingStrategy);
            }

            return dataLoggingStrategy;
        }

        public IEnumerable<LoggingGroupConfiguration> LoggingGroups
        {
            get
            {
                return _dataLoggingSettings.LoggingGroups;
            }
        }

        private void DoLogging()
        {
            foreach (LoggingGroupConfiguration loggingGroupConfiguration in LoggingGroups)
            {
                IDataLoggingStrategy dataLoggingStrategy = ResolveDataLoggingStrategy(loggingGroupConfiguration);

                // Configuring the strategy subscribes it to the tag store, creates its logger and
                // timers, and already switches logging on for IsLogging groups, so the
                // StartLogging call below repeats that for those groups.
                dataLoggingStrategy.DataLoggingStrategy(loggingGroupConfiguration);

                if (loggingGroupConfiguration.IsLogging)
                {
                    dataLoggingStrategy.StartLogging();
                }
            }
        }

        private void SettingChanged(object sender, SettingChangedEventArgs eventArgs)
        {
            // Only this setting name is handled; the new object replaces the cache, but strategies
            // already built keep their own group configuration.
            if (eventArgs.SettingName == "DataLoggingSettingsConfiguration")
            {
                _dataLoggingSettings = _settings.DataLoggingSettingsConfiguration;
            }
        }

        private void InitConfig()
        {
            _dataLoggingSettings = _settings.DataLoggingSettingsConfiguration;
        }


        public void AddLoggingGroup(LoggingGroupConfiguration logGroupConfiguration)
        {
            // Unlike groups started in the constructor, a group added here is always started,
            // whatever its IsLogging flag says.
            _dataLoggingSettings.AddLoggingGroup(logGroupConfiguration);
            var datalogStrategy = ResolveDataLoggingStrategy(logGroupConfiguration);
            datalogStrategy.DataLoggingStrategy(logGroupConfiguration);
            datalogStrategy.StartLogging();
            SaveLoggingConfiguration();
        }

        public void EditLoggingGroup(LoggingGroupConfiguration logGroupConfiguration)
        {
            // Edit is remove then add: the old strategy is disposed and its entry dropped, then a
            // new one is built from the edited configuration, so the settings are saved twice.
            RemoveLoggingGroup(logGroupConfiguration);
            AddLoggingGroup(logGroupConfiguration);
        }

        public void RemoveLoggingGroup(LoggingGroupConfiguration logGroupConfiguration)
        {
            // The strategy is fetched before anything changes, so an unknown ID throws here and
            // leaves the settings and dictionary untouched.
            var datalogging = GetDataLoggingStrategy(logGroupConfiguration);
            datalogging.RemoveLogging();
            _dataLoggingSettings.RemoveLoggingGroup(logGroupConfiguration.ID);
            if (_strategyDictionary.ContainsKey(logGroupConfiguration.ID))
            {
                _strategyDictionary.Remove(logGroupConfiguration.ID);
            }
            SaveLoggingConfiguration();
        }

        private void SaveLoggingConfiguration()
        {
            // Saving means assigning the cached object back to the settings property and logging
            // an info message.
            _settings.DataLoggingSettingsConfiguration = _dataLoggingSettings;
            ErrorLogService.Info(this.GetType(), "Data Logging configuration saved");
        }
    }
}
