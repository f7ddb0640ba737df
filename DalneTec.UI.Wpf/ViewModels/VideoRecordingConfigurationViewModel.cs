/*
 * Shows the recording processes held by VideoRecordingService as a list and lets the user add,
 * edit, delete, play and pause them. The constructor resolves the service, builds the commands and
 * the dialog service, then wraps each existing process in a RecordingListItem that calls back into
 * EditRecording and DeleteRecording. Adding and editing both open a
 * VideoRecordingSettingsViewModel in a modal dialog and change nothing unless the dialog returns
 * true. Editing writes the dialog values onto the process's existing settings object, stopping or
 * restarting the recording when file-related values change.
 */
using Prism.Commands;
using DalneTec.Common;
using CommonServiceLocator;
using DalneTec.Processors.Recording;
using DalneTec.UI.Wpf.Views;
using ru = DalneTec.Common.Settings.RuntimeSettings;
using System.Windows.Input;
using DalneTec.Common.Settings;
using DalneTec.Common.Enumerations;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels
{
  public class VideoRecordingConfigurationViewModel : MessageViewModel
  {
    private const string timedAcquisition = "TimedAcquisition";
    private readonly VideoRecordingService _videoRecordingService;
    private bool _disposed;
    private ObservableCollection<RecordingListItem> _recordingListItems;

    public VideoRecordingConfigurationViewModel()
    {
      _videoRecordingService = ServiceLocator.Current.GetInstance<VideoRecordingService>();
      InitializeCommands();
      VideoRecordingSettingsWindowDialog = new DialogService<VideoRecordingSettingsWindow>();

      // Fills the backing field directly, so no property-changed notification is raised for this
      // first list.
      AddRecordingListItem();
    }

    public ICommand AddContinuousRecordingCommand { get; private set; }
    public ICommand TimedAcquisitionRecordingCommand { get; private set; }
    public ICommand AddTriggerRecordingCommand { get; private set; }
    public ICommand PlayAllRecordingsCommand { get; private set; }
    public ICommand PauseAllRecordingsCommand { get; private set; }
    public IDialogService VideoRecordingSettingsWindowDialog { get; set; }

    /// <summary>
    /// Replacing the collection also notifies PlayPauseRecordingIsEnabled, because that value is
    /// derived from the item count.
    /// </summary>
    public ObservableCollection<RecordingListItem> RecordingListItems
    {
      get => _recordingListItems;
      set
      {
        _recordingListItems = value;
        this.RaisePropertyChanged(nameof(RecordingListItems));
        this.RaisePropertyChanged(nameof(PlayPauseRecordingIsEnabled));
      }
    }

    private bool PlayPauseRecordingIsEnabled => _recordingListItems.Count > 0;

    private void InitializeCommands()
    {
      // The three add commands differ only in the BackgroundRecordingMode handed to the settings
      // dialog.
      AddContinuousRecordingCommand = new DelegateCommand(() => AddRecording(BackgroundRecordingMode.Continuous));
      TimedAcquisitionRecordingCommand = new DelegateCommand(() => AddRecording(BackgroundRecordingMode.TimedAcquisition));
      AddTriggerRecordingCommand = new DelegateCommand(() => AddRecording(BackgroundRecordingMode.Triggered));
      PlayAllRecordingsCommand = new DelegateCommand(PlayAllRecordings);
      PauseAllRecordingsCommand = new DelegateCommand(PauseAllRecordings);
    }

    /// <summary>
    /// Takes a snapshot of the service's processes when called; processes added to the service
    /// later appear here only through AddRecording.
    /// </summary>
    private void AddRecordingListItem()
    {
      _recordingListItems = new ObservableCollection<RecordingListItem>();

      foreach (var item in _videoRecordingService.RecordingProcesses)
      {
        _recordingListItems.Add(new RecordingListItem(item, EditRecording, DeleteRecording));
      }
    }

    private void AddRecording(BackgroundRecordingMode recordingMode)
    {
      var addViewModel = new VideoRecordingSettingsViewModel(recordingMode);

      // Only an explicit true result counts as accepted; any other result discards the new
      // settings and creates no process.
      if (VideoRecordingSettingsWindowDialog.ShowNewDialog(addViewModel) == true)
      {
        var process = _videoRecordingService.AddProcess(addViewModel.AsSettings());
        _recordingListItems.Add(new RecordingListItem(process, EditRecording, DeleteRecording));
      }
      // The dialog view model is disposed whether the dialog was accepted or cancelled.
      addViewModel.Dispose();
    }

    private void EditRecording(RecordingListItem recording)
    {
      // The settings object is edited in place rather than replaced, so the process keeps the same
      // instance and ID.
      var settings = recording.Process.VideoRecordingSettings;
      var editViewModel = new VideoRecordingSettingsViewModel(settings);
      editViewModel.IsEditMode = true;
      if (VideoRecordingSettingsWindowDialog.ShowNewDialog(editViewModel) == true)
      {
        settings.DeviceName = editViewModel.DeviceName;
        settings.FrameRate = editViewModel.FrameRate;
        settings.ContinuousStartTime = editViewModel.ContinuousStartTime;
        settings.ContinuousStopTime = editViewModel.ContinuousStopTime;

        settings.TriggerName = editViewModel.TriggerName;
        settings.TriggerRecordingDelay = editViewModel.TriggerRecordingDelayTime;
        settings.TriggerPreRecordingTime = editViewModel.TriggerPreRecordingTime;
        settings.TriggerPostRecordingTime = editViewModel.TriggerPostRecordingTime;
        settings.IsStopRecordingAfterTimePeriod = editViewModel.IsStopRecordingAfterTimePeriod;
        settings.TriggerRecordingStopTime = editViewModel.TriggerRecordingStopTime;
        settings.IsSignalStopRecordingAfterTimePeriod = editViewModel.IsSignalStopRecordingAfterTimePeriod;
        settings.SignalRecordingStopTime = editViewModel.SignalRecordingStopTime;
        settings.TimeAcquiredInterval = editViewModel.TimeAcquiredInterval;
        settings.IsPrefixNameToFileName = editViewModel.IsPrefixNameToFileName;
        settings.RecordDuration = editViewModel.RecordDuration;
        settings.RecordingFormat = editViewModel.RecordingFormat;
        settings.SelectedTagName = editViewModel.SelectedTagName;
        // RecordingName is written before the save-location block below, which passes the new name
        // when registering a timed-acquisition drive entry.
        settings.RecordingName = editViewModel.RecordingName;
        // The comparison must run before the assignment on the next line; assigning first would
        // hide the change and skip the stop.
        if (editViewModel.IsFileSettingsEnabled != settings.IsFileSettingsEnabled)
        {
          recording.StopRecording();
        }
        settings.IsFileSettingsEnabled = editViewModel.IsFileSettingsEnabled;

        // A changed save location moves this recording's drive-info entry. The old entry is
        // removed only when the old path was non-empty and not a network drive. A new entry is
        // added only for a non-network path.
        if (editViewModel.FileSaveLocation != settings.FileSaveLocation)
        {
          var prevSaveLocationIsNetworkDrive = Helper.IsNetworkDrive(settings.FileSaveLocation);
          var newSaveLocationIsNetworkDrive = Helper.IsNetworkDrive(editViewModel.FileSaveLocation);
          if (!string.IsNullOrEmpty(settings.FileSaveLocation) && !prevSaveLocationIsNetworkDrive)
          {
            // Finds the drive-info entry by this recording's settings ID.
            var recordingDriveInfo = _videoRecordingService.RecordingDriveInfoList.Single(x => x.RecordingID == settings.ID);
            if (recordingDriveInfo != null) _videoRecordingService.RecordingDriveInfoList.Remove(recordingDriveInfo);
          }
          // Stops the recording on any location change. If the new path is a network drive,
          // nothing below restarts it.
          recording.StopRecording();
          if (!newSaveLocationIsNetworkDrive)
          {
            // Timed-acquisition recordings label their drive entry with the recording name; the
            // other modes use the trigger name.
            if(settings.RecordingMode == BackgroundRecordingMode.TimedAcquisition)
            {
              _videoRecordingService.RecordingDriveInfoList.Add(_videoRecordingService.RecordingDriveInfo(editViewModel.FileSaveLocation, settings.RecordingName, settings.ID));
            }
            else
            {
              _videoRecordingService.RecordingDriveInfoList.Add(_videoRecordingService.RecordingDriveInfo(editViewModel.FileSaveLocation, editViewModel.TriggerName, settings.ID));
            }
            
            var driveName = _videoRecordingService.GetRecordingDriveName(editViewModel.FileSaveLocation);
            // With a ReserveLevel of 90, a drive that is 92 percent used pauses the recording,
            // while one that is 85 percent used plays it.
            if (_videoRecordingService.GetPercentageOfDiskSpaceUsed(driveName) >= ru.DataManagementSettings.ReserveLevel)
            {
              recording.PauseRecording();
            }
            else
            {
              recording.PlayRecording();
            }
          }
        }
        // Assigned only after the block above, because that block compares against and looks up
        // the old location.
        settings.FileSaveLocation = editViewModel.FileSaveLocation;

        // A change to either file-name append flag stops the recording.
        if (settings.IsAppendTriggerNameToFileName != editViewModel.IsAppendTriggerNameToFileName
          || settings.IsAppendTagValueToFileName != editViewModel.IsAppendTagValueToFileName)
        {
          recording.StopRecording();
        }
        settings.IsAppendTriggerNameToFileName = editViewModel.IsAppendTriggerNameToFileName;
        settings.IsAppendTagValueToFileName = editViewModel.IsAppendTagValueToFileName;

        // Assigning the property to itself runs its setter again with the current configuration
        // object.
        ru.VideoRecordingConfiguration = ru.VideoRecordingConfiguration;

        // Runs only after every field is written, so the process and the list item's description
        // both see the complete set of new values.
        recording.Process.UpdateSettings();
        recording.UpdateDescription();
      }

      editViewModel.Dispose();
    }

    /// <summary>
    /// The item leaves the visible list first, then its process is deleted from the service, and
    /// the item is disposed last.
    /// </summary>
    private void DeleteRecording(RecordingListItem recording)
    {
      _recordingListItems.Remove(recording);
      _videoRecordingService.DeleteProcess(recording.Process);
      recording.Dispose();
    }

    private void PlayAllRecordings()
    {
      _videoRecordingService.PlayAllRecordings();
    }

    private void PauseAllRecordings()
    {
      _videoRecordingService.PauseAllRecordings();
    }

    public override void Dispose()
    {
      // The flag makes repeated Dispose calls no-ops, so list items are never disposed twice.
      if (_disposed) { return; }

      _disposed = true;
      if (_recordingListItems != null)
      {
        foreach (var item in _recordingListItems)
        {
          item?.Dispose();
        }
        // Every item is disposed before the list is cleared, and the base class is disposed last.
        _recordingListItems.Clear();
      }

      base.Dispose();
    }
  }
}
