/*
 * Holds the editable recording duration and frame rate for a settings dialog and derives from them
 * the frame count and disk space a recording would take. Setting RecordingTime, or a FrameRate the
 * setter accepts, recomputes both totals. Save requires at least one frame before requesting a
 * close with true; Cancel requests a close with false. ReadAsSettings packs the duration and rate
 * into a new LiveImageSettings.
 */
using DalneTec.Common;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.ViewModels;
using Prism.Commands;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    public class RecordingSettingContentVM : MessageViewModel
    {
        /// <summary>
        /// Multiplied by the frame count in CalculateSummary to give the disk space.
        /// </summary>
        private readonly int _frameSize;

        #region Private field
        private string _errorMsg = string.Empty;
        private bool _isRecordingEnabled;
        private readonly double _maxFrameRate;
        private bool _isRecordingTimeEnabled;
        private TimeSpan _recordingTime;
        private double _frameRate;
        private ulong _totalDiskSpaceMb;
        private ulong _totalRecordedFrames;
        #endregion

        #region CTOR
        /// <summary>
        /// Mutates the settings object passed in: a frame rate of 0, or one above maxFrameRate, is
        /// replaced by maxFrameRate before it is read. RecordingTime is assigned before FrameRate,
        /// so its CalculateSummary sees a rate of 0, and the FrameRate assignment then computes the
        /// real totals. If maxFrameRate is 0, the FrameRate setter rejects the value and the rate
        /// stays 0.
        /// </summary>
        public RecordingSettingContentVM(LiveImageSettings recordingSettings, double maxFrameRate, bool isContinuousRecordingEnabled, int frameSize)
        {
            _frameSize = frameSize;
            _maxFrameRate = maxFrameRate;
            _isRecordingEnabled = isContinuousRecordingEnabled;

            if (recordingSettings.FrameRate == 0 || recordingSettings.FrameRate > _maxFrameRate)
            {
                recordingSettings.FrameRate = _maxFrameRate;
            }

            RecordingTime = recordingSettings.RecordingTime;
            FrameRate = recordingSettings.FrameRate;
            IsRecordingTimeEnabled = recordingSettings.IsRecordingTimeEnabled;
            CreateCommandInstance();

        }
        #endregion CTOR
        public ICommand? SaveCommand { get; private set; }
        public ICommand? CancelCommand { get; private set; }

        #region Method
        private void CreateCommandInstance()
        {
            SaveCommand = new DelegateCommand(OnSave);
            CancelCommand = new DelegateCommand(OnCancel);
        }
        #endregion Method

        #region Property

        public bool IsRecordingEnabled
        {
            set
            {
                if (_isRecordingEnabled != value)
                {
                    _isRecordingEnabled = value;
                    RaisePropertyChanged();
                }
            }

            get => _isRecordingEnabled;
        }

        public bool IsRecordingTimeEnabled
        {
            set
            {
                _isRecordingTimeEnabled = value;
                RaisePropertyChanged();
            }

            get => _isRecordingTimeEnabled;
        }

        public string ErrorMsg
        {
            set
            {
                _errorMsg = value;
                RaisePropertyChanged();
            }

            get => _errorMsg;
        }

        public TimeSpan RecordingTime
        {
            set
            {
                _recordingTime = value;
                CalculateSummary();
                RaisePropertyChanged();
            }

            get => _recordingTime;
        }

        public double FrameRate
        {
            set
            {
                // Rejects any value above the maximum, and every value while the maximum is 0. A
                // rejected value leaves _frameRate and the totals unchanged and raises no
                // notification.
                if (_maxFrameRate != 0 && value <= _maxFrameRate)
                {
                    _frameRate = value;
                    CalculateSummary();
                    RaisePropertyChanged();
                }
            }

            get => _frameRate;
        }

        public ulong TotalDiskSpaceMb
        {
            set
            {
                _totalDiskSpaceMb = value;
                RaisePropertyChanged();
            }

            get => _totalDiskSpaceMb;
        }

        public ulong TotalRecordedFrames
        {
            set
            {
                _totalRecordedFrames = value;
                RaisePropertyChanged();
            }

            get => _totalRecordedFrames;
        }
        #endregion Property

        public LiveImageSettings ReadAsSettings()
        {
            // Only RecordingTime and FrameRate go into the result.
            return new LiveImageSettings(RecordingTime, FrameRate);
        }

        #region Private Methods

        private void CalculateSummary()
        {
            // The casts truncate. 10 s at 25 fps gives 250 frames, and with _frameSize 4,194,304
            // that makes 1,048,576,000, which divided by 1,048,576 gives 1000. By contrast, 0.02 s
            // at 25 fps gives 0.5, which truncates to 0 frames.
            TotalRecordedFrames = (ulong)(RecordingTime.TotalSeconds * FrameRate);
            TotalDiskSpaceMb = (ulong)(_frameSize * (long)TotalRecordedFrames) / 1048576UL;
        }

        private void OnSave()
        {
            try
            {
                if (!ValidateSource()) return;

                OnCloseRequest(true);
            }
            catch (Exception exc)
            {
                ErrorLogService.Fatal(GetType(), "Error while saving the recording setting", exc, nameof(OnSave));
            }
        }

        private bool ValidateSource()
        {
            // A frame count of 0, for example from a zero recording time, blocks saving and shows
            // the validation text. Any other count clears the message.
            if (_totalRecordedFrames < 1)
            {
                ErrorMsg = StringResources.PlaybackSettings_Number_Of_Frames_Validation;
                return false;
            }

            ErrorMsg = string.Empty;
            return true;
        }

        private void OnCancel()
        {
            try
            {
                OnCloseRequest(false);
            }
            catch (Exception exc)
            {
                ErrorLogService.Fatal(GetType(), "Error while closing the recording setting window", exc, nameof(OnCancel));
            }
        }
        #endregion Private Methods
    }
}
