/*
 * Manages the list of data log groups in the log configuration view. The view model mirrors
 * DataLogService.LogProcesses as LogGroupItem rows, each wrapping one log process and calling back
 * into this view model for edit and delete. Adding and editing go through a LogSettingsWindow
 * dialog, and play or pause of all groups is delegated to the service. LogGroupItem listens to its
 * process's StatusChanged event to refresh its state flags and a file access warning, builds a
 * multi-line Description from the process settings, and detaches the handler on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

using CommonServiceLocator;
using DalneTec.Common.Enumerations;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Processors.Logging;
using DalneTec.UI.Wpf.HelperClasses;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class LogConfigurationViewModel : MessageViewModel
    {
        public LogConfigurationViewModel()
        {
            _dataLogService = ServiceLocator.Current.GetInstance<DataLogService>();

            AddContinuousLoggingCommand = new DelegateCommand( () => AddLogGroup( LogType.Continuous ) );
            AddTriggerLoggingCommand = new DelegateCommand( () => AddLogGroup( LogType.Triggered ) );
            AddAlarmLoggingCommand = new DelegateCommand( () => AddLogGroup( LogType.Alarmed ) );
            PlayAllLogGroupsCommand = new DelegateCommand( PlayAllLogGroups );
            PauseAllLogGroupsCommand = new DelegateCommand( PauseAllLogGroups );

            // Created here for LogSettingsWindow. The public setter lets it be replaced
            // afterwards.
            LogGroupConfigurationWindowDialog = new DialogService<Views.LogSettingsWindow>();

            _logGroupItems = new ObservableCollection<LogGroupItem>();
            foreach( var logProcess in _dataLogService.LogProcesses )
            {
                _logGroupItems.Add( new LogGroupItem( logProcess, EditLogging, DeleteRecording ) );
            }

            // Raised after the rows are loaded, so the bound play/pause controls read the right
            // enabled state.
            RaisePropertyChanged( "PlayPauseLogGroupsIsEnabled" );
        }

        private ObservableCollection<LogGroupItem> _logGroupItems;
        public ObservableCollection<LogGroupItem> LogGroupListItems
        {
            get { return _logGroupItems; }
            set
            {
                _logGroupItems = value;
                RaisePropertyChanged( "LogGroupListItems" );
            }
        }

        public ICommand AddContinuousLoggingCommand { get; private set; }
        public ICommand AddTriggerLoggingCommand { get; private set; }
        public ICommand AddAlarmLoggingCommand { get; private set; }
        public ICommand PlayAllLogGroupsCommand { get; private set; }
        public ICommand PauseAllLogGroupsCommand { get; private set; }


        public IDialogService LogGroupConfigurationWindowDialog { get; set; }

        /// <summary>
        /// Adds a row only when the dialog returns true, using a new process built from the
        /// dialog's settings. The enabled flag is raised either way, and the dialog view model is
        /// disposed once the dialog has closed.
        /// </summary>
        private void AddLogGroup( LogType logType )
        {
            LogSettingsViewModel LogSettingsViewModel = new LogSettingsViewModel( logType );

            var dialogResult = LogGroupConfigurationWindowDialog.ShowNewDialog( LogSettingsViewModel );
            if( dialogResult.HasValue && dialogResult.Value )
            {
                LogProcessBase logProcess = _dataLogService.AddProcess( LogSettingsViewModel.AsSettings() );
                _logGroupItems.Add( new LogGroupItem( logProcess, EditLogging, DeleteRecording ) );
            }
            RaisePropertyChanged( "PlayPauseLogGroupsIsEnabled" );
            LogSettingsViewModel.Dispose();
        }

        /// <summary>
        /// Copies the dialog's values into the existing LogSettings object in place. LogMode is not
        /// copied, so editing never changes the log type.
        /// </summary>
        private void EditLogging( LogGroupItem logGroupItem )
        {
            LogSettings logSettings = logGroupItem.LogProcess.LogSettings;

            LogSettingsViewModel logSettingsVM = new LogSettingsViewModel( logSettings );

            var dialogResult = LogGroupConfigurationWindowDialog.ShowNewDialog( logSettingsVM );
            if( dialogResult.HasValue && dialogResult.Value )
            {
                logSettings.DeviceName = logSettingsVM.DeviceName;
                logSettings.ContinuousStartTime = logSettingsVM.ContinuousStartTime;
                logSettings.ContinuousStopTime = logSettingsVM.ContinuousStopTime;
                logSettings.TriggerName = logSettingsVM.TriggerName;
                logSettings.TimeSpanFrequency = logSettingsVM.TimeSpanFrequency;
                logSettings.TagIDs = logSettingsVM.TagsToLog;
                logSettings.LogStorageConfiguration = logSettingsVM.LogStorageConfiguration;
                logSettings.IsAlarmLoggingOnly = logSettingsVM.IsAlarmLoggingOnly;
                logSettings.IsIncludeTagValueInFileName = logSettingsVM.IsIncludeTagValueInFileName;
                logSettings.TagNameForFileName = logSettingsVM.SelectedTagName;

                // Assigns the property to itself so that its setter runs after the settings were
                // changed in place.
                ru.LogGroupConfiguration = ru.LogGroupConfiguration;

                // update connected log process based on user changes
                logGroupItem.LogProcess.UpdateSettings();
                // Runs after UpdateSettings, so the description reflects the applied settings.
                logGroupItem.UpdateDescription();
            }
            logSettingsVM.Dispose();
        }

        /// <summary>
        /// Removes the row, deletes its process from the service, refreshes the enabled flag, then
        /// disposes the row so its StatusChanged handler is removed.
        /// </summary>
        private void DeleteRecording( LogGroupItem logGroupItem )
        {
            _logGroupItems.Remove( logGroupItem );
            _dataLogService.DeleteProcess( logGroupItem.LogProcess );
            RaisePropertyChanged( "PlayPauseLogGroupsIsEnabled" );
            logGroupItem.Dispose();
        }

        public bool PlayPauseLogGroupsIsEnabled
        {
            get { return _logGroupItems.Count > 0; }
        }

        private void PlayAllLogGroups()
        {
            _dataLogService.PlayAllLogGroups();
        }

        private void PauseAllLogGroups()
        {
            _dataLogService.PauseAllLogGroups();
        }

        /// <summary>
        /// Disposes and clears every row. The log processes themselves stay with the service.
        /// </summary>
        public override void Dispose()
        {
            if( _logGroupItems is not null )
            {
                foreach( var item in _logGroupItems )
                {
                    item?.Dispose();
                }

                _logGroupItems.Clear();
            }

            base.Dispose();
        }

        private readonly DataLogService _dataLogService;
    }

    public class LogGroupItem : Prism.Mvvm.BindableBase, IDisposable
    {
        internal LogProcessBase LogProcess
        {
            get { return _logProcess; }
        }

        public ICommand EditCommand { get; private set; }
        public ICommand PlayPauseCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }
        
        public string Description { get; private set; }

        public bool IsLogging
        {
            // The three flags split the process state. When paused, only IsPaused is true. When
            // not paused with tags configured, IsLogging follows the process and IsWaiting is its
            // opposite. When not paused with no tags, IsLogging is true and IsWaiting is false.
            get { return (_logProcess.LogSettings.TagIDs.Count == 0 || _logProcess.IsLogging) && !_logProcess.IsPaused; }
        }

        public bool IsPaused
        {
            get { return _logProcess.IsPaused; }
        }

        public bool IsWaiting
        {
            get { return _logProcess.LogSettings.TagIDs.Count > 0 && !_logProcess.IsLogging && !_logProcess.IsPaused; }
        }

        private string? _warningMessage;
        public string? WarningMessage
        {
            get { return _warningMessage; }
            set 
            { 
                _warningMessage = value;
                RaisePropertyChanged( "WarningMessage" );
            }
        }

        private bool _isErrorOccured;
        public bool IsErrorOccured
        {
            get { return _isErrorOccured; }
            set
            {
                _isErrorOccured = value;
                RaisePropertyChanged( "IsErrorOccured" );
            }
        }

        /// <summary>
        /// Subscribes to the process's StatusChanged event and builds the first description. The
        /// edit and delete commands pass this row to the callbacks.
        /// </summary>
        public LogGroupItem( LogProcessBase logProcess, Action<LogGroupItem> editCallback, Action<LogGroupItem> deleteCallback )
        {
            _logProcess = logProcess;
            _logProcess.StatusChanged += LogProcess_StatusChanged;
            EditCommand = new DelegateCommand( () => editCallback( this ) );
            PlayPauseCommand = new DelegateCommand( () => OnTogglePlayPause() );
            DeleteCommand = new DelegateCommand( () => deleteCallback( this ) );
            UpdateDescription();
        }

        /// <summary>
        /// Builds the text by log mode. Any mode not handled by the switch produces an empty
        /// description.
        /// </summary>
        public void UpdateDescription()
        {
            StringBuilder stringBuilder = new StringBuilder();
            LogSettings settings = _logProcess.LogSettings;
            var logMode = settings.LogMode;

            switch( logMode )
            {
                case LogType.Continuous:
                    stringBuilder.AppendLine( Resources.StringResources.LogSettings_ContinuousRecordFrom );

                    UpdateDeviceAndTags( stringBuilder );

                    // Start and stop times are formatted with "g", the general short date and time
                    // pattern.
                    stringBuilder.AppendLine( string.Format( Resources.StringResources.VideoRecordingSettings_ActiveFrom, settings.ContinuousStartTime.ToString( "g" ), settings.ContinuousStopTime.ToString( "g" ) ) );

                    break;

                case LogType.Alarmed:
                    stringBuilder.AppendLine( Resources.StringResources.VideoRecordingSettings_AlarmLogging );
                    var description = settings.IsAlarmLoggingOnly ? Resources.StringResources.VideoRecordingSettings_LoggingAlarms : Resources.StringResources.VideoRecordingSettings_LoggingAlarmsWarnings;
                    stringBuilder.AppendLine( string.Format( description, settings.TimeSpanFrequency.AsFriendlyString() ) );
                    break;

                case LogType.Triggered:
                    // Trigger details are added only when the process is a TriggerLogProcess.
                    // Otherwise the description stops after the device and tag lines.
                    TriggerSettings? triggerSettings = null;
                    if( _logProcess is TriggerLogProcess triggerProcess )
                    {
                        triggerSettings = triggerProcess.TriggerSetting;
                    }

                    stringBuilder.AppendLine( Resources.StringResources.LogSettings_TriggerRecordFrom );

                    UpdateDeviceAndTags( stringBuilder );

                    if( triggerSettings != null )
                    {
                        DescriptionUpdateHelper.TriggerDescriptionUpdate( triggerSettings, ref stringBuilder );
                    }

                    break;

                default:
                    break;
            }

            Description = stringBuilder.ToString();
            RaisePropertyChanged( "Description" );
        }

        /// <summary>
        /// Writes one block per distinct device: a "device: " line, then "Tags: " with that
        /// device's tag names joined by commas. For example, A.x, A.y and B.z give the tag lines
        /// "x,y" and "z". Every device comes from at least one tag, so the Length decrement always
        /// removes a trailing comma. The returned string is not used by the callers.
        /// </summary>
        private string UpdateDeviceAndTags( StringBuilder stringBuilder )
        {
            var settings = _logProcess.LogSettings;

            foreach( var deviceName in settings.TagIDs.Select( p => p.DeviceName ).Distinct() )
            {
                stringBuilder.AppendLine( deviceName + ": " );
                stringBuilder.Append( Resources.StringResources.Tags + ": " );

                foreach( var tagId in settings.TagIDs.Where( x => x.DeviceName == deviceName ) )
                {
                    stringBuilder.Append( tagId.TagName );
                    stringBuilder.Append( ',' );
                }

                stringBuilder.Length--;
                stringBuilder.AppendLine();
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// May be raised by the process at any time. It refreshes all three state flags and the
        /// file access warning together.
        /// </summary>
        private void LogProcess_StatusChanged( object? sender, EventArgs e )
        {
            RaisePropertyChanged( "IsLogging" );
            RaisePropertyChanged( "IsPaused" );
            RaisePropertyChanged( "IsWaiting" );
            ShowFileAccessMessage();
        }

        /// <summary>
        /// Resumes a paused process and pauses any other. The resulting state change arrives
        /// through StatusChanged.
        /// </summary>
        void OnTogglePlayPause()
        {
            if( _logProcess.IsPaused )
            {
                _logProcess.PlayLogging();
            }
            else
            {
                _logProcess.PauseLogging();
            }
        }

        /// <summary>
        /// Sets the error flag and an access-denied message naming the storage path when the
        /// settings lack write access. Otherwise it clears both.
        /// </summary>
        private void ShowFileAccessMessage()
        {
            if( !_logProcess.LogSettings.HasFileWriteAccess )
            {
                IsErrorOccured = true;
                WarningMessage = "Access denied to the path: " + _logProcess.LogSettings.LogStorageConfiguration.FilePath;
            }
            else
            {
                IsErrorOccured = false;
                WarningMessage = string.Empty;
            }
        }

        public void Dispose()
        {
            // The _disposed flag makes repeated calls return without touching the event again.
            if( _disposed )
            {
                return;
            }

            _disposed = true;

            if( _logProcess is not null )
            {
                _logProcess.StatusChanged -= LogProcess_StatusChanged;
            }
        }

        private readonly LogProcessBase _logProcess;

        private bool _disposed;
    }
}
