/*
 * Wraps one background video recording process as a list entry that can be shown and controlled.
 * The constructor subscribes to the process's status event, builds the edit, play/pause and delete
 * commands, and builds the Description text once. After that the status handler only re-announces
 * the three state flags, so Description changes only when UpdateDescription is called again.
 * Play/pause resumes only after the target folder passes validation; otherwise a message box names
 * the first check that failed. Dispose removes the event subscription, so the process no longer
 * holds a reference to this item.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using CommonServiceLocator;
using Prism.Commands;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Processors.Recording;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.Resources;
using DalneTec.Common.Settings;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class RecordingListItem : MessageViewModel
    {
        private readonly VideoRecordingProcessBase _process;
        private bool _disposed;
        /// <summary>
        /// These three flags and the drive name are filled only as out targets of the validation in
        /// OnTogglePlayPause, and are read right after it to choose the error message.
        /// </summary>
        private bool _isDirectoryExist;
        private bool _hasWriteAccess;
        private bool _isSpaceAvailable;
        private string _driveName;

        /// <summary>
        /// The edit and delete callbacks receive this item itself, so the owner can tell which
        /// entry was acted on. UpdateDescription runs here because Description has a private setter
        /// and nothing else fills it at creation.
        /// </summary>
        public RecordingListItem(VideoRecordingProcessBase process, Action<RecordingListItem> editCallback, Action<RecordingListItem> deleteCallback)
        {
            _process = process;
            // This subscription is undone in Dispose; until then the process keeps a reference to
            // this item and keeps calling its handler.
            _process.StatusChanged += Process_StatusChanged;

            EditCommand = new DelegateCommand(() => editCallback(this));
            PlayPauseCommand = new DelegateCommand(OnTogglePlayPause);
            DeleteCommand = new DelegateCommand(() => deleteCallback(this));
            UpdateDescription();
        }

        /// <summary>
        /// IsRecording, IsPaused and IsWaiting are computed from the process on every read, so a
        /// status change only has to tell bindings to read them again.
        /// </summary>
        private void Process_StatusChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("IsRecording");
            RaisePropertyChanged("IsPaused");
            RaisePropertyChanged("IsWaiting");
        }


        public ICommand EditCommand { get; private set; }

        public ICommand PlayPauseCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// True while the process records and is not paused; a paused process counts as paused even
        /// if its recording flag is also set.
        /// </summary>
        public bool IsRecording
        {
            get { return _process.IsRecording && !_process.IsPaused; }
        }

        public bool IsPaused
        {
            get { return _process.IsPaused; }

        }

        /// <summary>
        /// True only when the process neither records nor is paused. Together with the two getters
        /// above, exactly one of IsRecording, IsPaused and IsWaiting is true at any time.
        /// </summary>
        public bool IsWaiting
        {
            get { return !_process.IsRecording && !_process.IsPaused; }

        }

        /// <summary>
        /// The entry is shown only in Signal recording mode.
        /// </summary>
        public bool IsVisible
        {
            get { 
                return _process.VideoRecordingSettings.RecordingMode == BackgroundRecordingMode.Signal; 
            }

        }

        /// <summary>
        /// Builds a multi-line summary from the process settings: source text chosen by the
        /// recording mode, then one line about frame capture. Continuous mode adds its own two
        /// lines first, then passes through the mode chain below without matching any branch, so it
        /// gets no further mode text.
        /// </summary>
        public void UpdateDescription()
        {
            var buffer = new StringBuilder();

            var backgroundRecordSetting = _process.VideoRecordingSettings;
            if (backgroundRecordSetting.RecordingMode == BackgroundRecordingMode.Continuous)
            {
                buffer.AppendLine(string.Format(StringResources.VideoRecordingSettings_ContinuousRecordFrom, backgroundRecordSetting.DeviceName));
                buffer.AppendLine(string.Format(StringResources.VideoRecordingSettings_ActiveFrom, backgroundRecordSetting.ContinuousStartTime.ToString("g"), backgroundRecordSetting.ContinuousStopTime.ToString("g")));
            }

            if (backgroundRecordSetting.RecordingMode == BackgroundRecordingMode.TimedAcquisition)
            {
                buffer.AppendLine(string.Format(StringResources.VideoRecordingSettings_TimedAcquisitionRecordFrom, backgroundRecordSetting.RecordingName, backgroundRecordSetting.DeviceName));
            }
            else
            {
                if (backgroundRecordSetting.RecordingMode == BackgroundRecordingMode.Triggered)
                {
                    // The trigger is known only when the process is a
                    // TriggerVideoRecordingProcess; for any other process type in Triggered mode,
                    // only the source line is written.
                    TriggerSettings selectedTrigger = null;
                    var triggerVideoRecordingProcess = _process as TriggerVideoRecordingProcess;
                    if (triggerVideoRecordingProcess != null)
                    {
                        selectedTrigger = triggerVideoRecordingProcess.Trigger;
                    }
                    buffer.AppendLine(string.Format(StringResources.VideoRecordingSettings_TriggerRecordFrom, backgroundRecordSetting.DeviceName));
                    if (selectedTrigger != null)
                    {
                        buffer.Append(StringResources.VideoRecordingSettings_TriggeredWhen + " ");

                        string highValue;
                        string lowValue;
                        // Percentage thresholds are converted with no tag context. Other trigger
                        // types use the source tag's data context, so values appear in that tag's
                        // display unit with one decimal place from "F1". If the tag store has no
                        // tag with that name, the raw numbers are printed as they are.
                        if (selectedTrigger.SelectedType == TriggerType.Percentage)
                        {
                            highValue = MetricToDisplayUnitConverter.ConvertAndAppendUnit(selectedTrigger.HighThreshold, TagDataContext.None, "F1");
                            lowValue = MetricToDisplayUnitConverter.ConvertAndAppendUnit(selectedTrigger.LowThreshold, TagDataContext.None, "F1");
                        }
                        else
                        {
                            var sourceTag = ServiceLocator.Current.GetInstance<TagStore>().GetTag(selectedTrigger.Source);
                            if (sourceTag != null)
                            {
                                highValue = MetricToDisplayUnitConverter.ConvertAndAppendUnit(selectedTrigger.HighThreshold, sourceTag.DataContext, "F1");
                                lowValue = MetricToDisplayUnitConverter.ConvertAndAppendUnit(selectedTrigger.LowThreshold, sourceTag.DataContext, "F1");
                            }
                            else
                            {
                                highValue = selectedTrigger.HighThreshold.ToString();
                                lowValue = selectedTrigger.LowThreshold.ToString();
                            }
                        }
                        // Each case prints only the thresholds it uses: the high value alone, the
                        // low value alone, or both for range checks. The equality cases print the
                        // boolean value instead. Any other condition appends nothing after the
                        // triggered-when prefix.
                        switch (selectedTrigger.Condition)
                        {
                            case TriggerCondition.HighThreshold:
                                buffer.AppendLine(string.Format("{0} > {1}", selectedTrigger.Source, highValue));
                                break;
                            case TriggerCondition.LowThreshold:
                                buffer.AppendLine(string.Format("{0} < {1}", selectedTrigger.Source, lowValue));
                                break;
                            case TriggerCondition.InsideRange:
                                buffer.AppendLine(string.Format(StringResources.VideoRecordingSettings_TriggerInsideRange, selectedTrigger.Source, lowValue, highValue));
                                break;
                            case TriggerCondition.OutsideRange:
                                buffer.AppendLine(string.Format(StringResources.VideoRecordingSettings_TriggerOutsideRange, selectedTrigger.Source, lowValue, highValue));
                                break;
                            case TriggerCondition.EqualsTo:
                                buffer.AppendLine(string.Format(StringResources.VideoRecordingSettings_TriggerEqual, selectedTrigger.Source, selectedTrigger.BoolValue));
                                break;
                            case TriggerCondition.NotEqualTo:
                                buffer.AppendLine(string.Format(StringResources.VideoRecordingSettings_TriggerNotEqual, selectedTrigger.Source, selectedTrigger.BoolValue));
                                break;
                        }
                    }
                }
                else
                {
                    if (backgroundRecordSetting.RecordingMode == BackgroundRecordingMode.Signal)
                    {
                        // The literal "IsRecording" is passed as the second format argument into
                        // the resource string.
                        buffer.AppendLine(string.Format(StringResources.VideoRecordingSettings_SignalRecordingFrom, backgroundRecordSetting.DeviceName, "IsRecording"));
                    }
                }                
            }

            // Still-image formats record single frames, so no rate text is added for them.
            if (backgroundRecordSetting.RecordingFormat == RecordingFormat.Jpeg ||
                backgroundRecordSetting.RecordingFormat == RecordingFormat.Png ||
                backgroundRecordSetting.RecordingFormat == RecordingFormat.Bmp ||
                backgroundRecordSetting.RecordingFormat == Common.Enumerations.RecordingFormat.Imgx)
            {
                buffer.Append(StringResources.VideoRecordingSettings_RecordingSingleFrame);
            }
            else if (backgroundRecordSetting.FrameRate < 1)
            {
                // Rates below one frame per second are shown as an interval instead. For example,
                // a FrameRate of 0.5 gives 1 / 0.5 = 2 seconds between frames.
                buffer.Append(string.Format(StringResources.VideoRecordingSettings_RecordingFrameEvery, TimeSpan.FromSeconds(1 / backgroundRecordSetting.FrameRate).AsFriendlyString()));
            }
            else
            {
                // At one frame per second or more, the rate itself is shown.
                buffer.Append(string.Format(StringResources.VideoRecordingSettings_RecordingFrameAt, backgroundRecordSetting.FrameRate));
            }
            Description = buffer.ToString();
            // The setter is private and raises nothing, so the change is announced here.
            RaisePropertyChanged("Description");
        }

        internal VideoRecordingProcessBase Process
        {
            get { return _process; }
        }

        internal void StopRecording()
        {
            _process.StopRecording();
        }

        internal void PauseRecording()
        {
            _process.PauseRecording();
        }
        /// <summary>
        /// These pass-through calls are for the owning view model; unlike the play/pause command,
        /// PlayRecording here runs without folder validation.
        /// </summary>
        internal void PlayRecording()
        {
            _process.PlayRecording();
        }

        /// <summary>
        /// Resumes a paused process and pauses it otherwise, so a waiting process is also sent
        /// PauseRecording.
        /// </summary>
        private void OnTogglePlayPause()
        {
            if (_process.IsPaused)
            {
                // Recordings go to the path from the data management settings by default;
                // triggered recordings use their own save location instead.
                string path = ru.DataManagementSettings.RecordingPath;
                if (_process.VideoRecordingSettings.RecordingMode == BackgroundRecordingMode.Triggered)
                {
                    path = _process.VideoRecordingSettings.FileSaveLocation;
                }
                // The path is checked against the reserve level, and each result comes back
                // through the out fields; recording resumes only when the whole check passes.
                if (Helper.ValidateRecording(path, ru.DataManagementSettings.ReserveLevel, out _isDirectoryExist, out _hasWriteAccess, out _isSpaceAvailable, out _driveName))
                {
                    _process.PlayRecording();
                }
                else
                {
                    // The message names the first failed check, in this order: missing folder, no
                    // write access, then lack of space. If none of these failed, an empty message
                    // is shown.
                    var message = !_isDirectoryExist ? string.Format(StringResources.Drive_Location_Not_Found, path) : !_hasWriteAccess ? StringResources.ErrorCannotWriteToFolder + " " + path : !_isSpaceAvailable ? string.Format(_driveName + " " + StringResources.DriveSpaceIsFullForRecording) : string.Empty;
                    ShowMessageBox(message);
                }
            }
            else
            {
                _process.PauseRecording();
            }
        }

        /// <summary>
        /// Shows a modal message box centered on its owner, with the cancel button hidden.
        /// </summary>
        private void ShowMessageBox(string message)
        {
            var vm = new DalneTec.UI.Wpf.Views.RadMessageBox
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                CancelButtonVisibility = System.Windows.Visibility.Collapsed
            };
            vm.DisplayDialog(message);
        }

        /// <summary>
        /// The flag makes repeated calls harmless: the handler is removed and the base disposed
        /// only once.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _process.StatusChanged -= Process_StatusChanged;
                base.Dispose();
            }
        }
    }
}
