/*
 * Opens a recorded image file for playback and shows one frame at a time. Setting SelectedFileName
 * unloads any open reader, opens the new file through ImageFileFactory, builds a temperature
 * lookup table from the header calibration and the frame at the current index, runs that frame
 * through the processing pipeline, seeds the palette ranges and fills PlaybackFileInfo. After
 * that, setting CurrentFrameIndex reads the requested frame, attaches the same lookup table,
 * applies the inherited correction and pushes the frame to the palette, the status panel and the
 * video pane. UnloadPlaybackFile releases the reader and resets the index and frame count, and it
 * runs before every load, on close and on dispose.
 */
using DalneTec.Common;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using System;
using System.IO;
using System.Windows.Input;
using VideoDisplayPlayBackControlSettings = DalneTec.UI.Wpf.DisplaySettings.VideoDisplayPlayBackControlSettings;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class FileBrowserWindowViewModel : VideoControlViewModelBase
    {
        //Settings
        private readonly RoiConfiguration _roiConfiguration;
        //PlayBack Properties
        private ushort[] _framelutBuffer = new ushort[ushort.MaxValue + 1];
        /// <summary>
        /// Open reader for the loaded file; null whenever nothing is loaded, which
        /// IsRecordingLoaded, UnloadPlaybackFile and ReinitializeVideoPane test.
        /// </summary>
        private IImageFileReader _rfReader;
        private FileInfo _fileInfo;
        /// <summary>
        /// Built once per loaded file and attached to every frame read afterwards, so all frames of
        /// a file convert raw values with the same table.
        /// </summary>
        private DalneTec.Common.Imaging.TemperatureLUT _frameLUT;
        private readonly FrameProcessPipeline _frameProcessPipeline = new FrameProcessPipeline();

        //ViewModels
        private readonly VideoStatusPlayBackControlViewModel _videoStatusPlayBackControlVM;

        //Others
        private bool _isFileLoaded;
        private bool _canPlay;
        private int _currentFrameIndex;
        private PlaybackFileInformation _playbackFileInfo = new PlaybackFileInformation();

        public FileBrowserWindowViewModel()
        {
            // Settings are stored as a string under this view's id and parsed into
            // playback-specific display settings.
            DisplaySettings = VideoDisplayPlayBackControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewId).Value);
            VideoControlVM = new VideoControlViewModel(DisplaySettings);
            PaletteControlVM = new PaletteControlViewModel(_displaySettings.PaletteSettings, null);
            _roiConfiguration = new RoiConfiguration();
            // The ROI control is created but starts hidden in this window.
            RoiControlVM = new RoiControlViewModel(_displaySettings.RoiSettings,
                _roiConfiguration, null, false)
            {
                IsVisible = false
            };
            CameraType = Common.Enumerations.Cameras.Unknown;
            _videoStatusPlayBackControlVM = new VideoStatusPlayBackControlViewModel(DeviceName)
            {
                CameraType = Common.Enumerations.Cameras.Unknown,
                Emissivity = DisplaySettings.PlaybackSettings.AdjustEmissivity ? DisplaySettings.PlaybackSettings.Emissivity : Emissivity
            };
            CanPlay = false;
            CloseCommand = new DelegateCommand(OnClose);
            IsFileLoaded = false;
            // Lens correction is switched off in the camera settings handed to the frame pipeline.
            _cameraSettings = new CameraSettings { LensCorrectionEnabled = false };
            ExceptionWindowDialog = new DialogService<ExceptionWindow>();
        }

        public override RoiConfiguration RoiConfiguration => _roiConfiguration;

        public VideoStatusPlayBackControlViewModel VideoStatusPlayBackControlVM => _videoStatusPlayBackControlVM;

        public bool IsFileLoaded
        {
            get => _isFileLoaded;
            set
            {
                _isFileLoaded = value;
                RaisePropertyChanged("IsFileLoaded");
                // IsRecordingLoaded depends on the reader rather than a field, so it is announced
                // whenever the loaded flag changes.
                RaisePropertyChanged("IsRecordingLoaded");
            }
        }

        /// <summary>
        /// A file counts as a recording only with more than one frame, so a single-frame file loads
        /// but reports false here.
        /// </summary>
        public bool IsRecordingLoaded => _rfReader != null && _rfReader.FrameCount > 1;


        public bool CanPlay
        {
            get => _canPlay;
            set
            {
                _canPlay = value;
                RaisePropertyChanged("CanPlay");
            }
        }
        public PlaybackFileInformation PlaybackFileInfo
        {
            get => _playbackFileInfo;
            set
            {
                _playbackFileInfo = value;
                RaisePropertyChanged("PlaybackFileInfo");
            }
        }
        public int CurrentFrameIndex
        {
            get => _currentFrameIndex;
            set
            {
                // Indices outside 0 to TotalFrames-1 are ignored without reading; with 100 frames,
                // 99 is shown and 100 is dropped. Unloading sets TotalFrames to 0, so every index
                // is ignored until a file is loaded again.
                if (value >= 0 && value < _playbackFileInfo.TotalFrames)
                {
                    _currentFrameIndex = value;
                    _rfReader.ReadFrame(_currentFrameIndex, ref _currentFrame);
                    // The file's lookup table is attached before correction so the corrected frame
                    // uses the same conversion as the first frame.
                    _currentFrame.MetaData.FrameLUT = _frameLUT;
                    CorrectFrame(_rfReader.Header.FileVersion, _currentFrame);
                    UpdateVideoFrame(_currentFrame);
                    RaisePropertyChanged("CurrentFrameIndex");
                }
            }
        }
        public string SelectedFileName
        {
            get => _currentOpenFilePath;
            set
            {
                // Only a different path triggers a load; assigning the same path again does not
                // reload. The load result is discarded, and a failed load leaves IsFileLoaded
                // false.
                if (_currentOpenFilePath != value)
                {
                    _currentOpenFilePath = value;
                    LoadPlaybackFile();
                    RaisePropertyChanged("SelectedFileName");
                }
            }
        }

        private VideoDisplayPlayBackControlSettings DisplaySettings
        {
            get => _displaySettings as VideoDisplayPlayBackControlSettings;
            set => _displaySettings = value;
        }

        public ICommand CloseCommand { get; private set; }

        private void OnClose()
        {
            try
            {
                UnloadPlaybackFile();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error unloading playback file", ex, "OnClose");
                var errorViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(errorViewModel);
            }
        }

        /// <summary>
        /// Returns true only after a frame has been read, processed and displayed. A missing or
        /// offline file returns false silently, a file failing ValidateFrameRate raises an alert,
        /// and any exception is logged and shown in the exception dialog before returning false.
        /// </summary>
        private bool LoadPlaybackFile()
        {
            UnloadPlaybackFile();
            // Files carrying the Offline attribute are skipped before any attempt to open them.
            if (!File.Exists(_currentOpenFilePath) || (File.GetAttributes(_currentOpenFilePath) & FileAttributes.Offline) == FileAttributes.Offline)
            {
                return false;
            }

            try
            {
                _fileInfo = new FileInfo(_currentOpenFilePath);
                _rfReader = ImageFileFactory.OpenRead(_currentOpenFilePath);
                if (ValidateFrameRate())
                {
                    int frameCount = _rfReader.FrameCount;
                    CameraType = _rfReader.Header.CameraType;
                    TemperatureCorrection temperatureCorrection = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(_rfReader.Header.CameraType, _rfReader.Header.CalLabel1, _rfReader.Header.CalLabel2, (int)_rfReader.Header.ImageWidth, (int)_rfReader.Header.ImageHeight);
                    // The header's window transmission is divided by 1000, so a stored 950 is
                    // passed as 0.95.
                    temperatureCorrection.SetRawInputModifiers(1, _rfReader.Header.WindowTransmission / 1000d, false, 0);
                    _roiConfiguration.ImportRois(null, null);
                    if (frameCount > 0)
                    {
                        // Set before UpdateVideoFrame, which draws nothing while the flag is
                        // false.
                        IsFileLoaded = true;
                        _rfReader.ReadFrame(_currentFrameIndex, ref _currentFrame);
                        // The table takes emissivity, background and ambient temperatures from
                        // this one frame with manual background mode, and those values then apply
                        // to every later frame of the file.
                        _frameLUT = new DalneTec.Common.Imaging.TemperatureLUT(temperatureCorrection, _currentFrame.MetaData.Emissivity, _currentFrame.MetaData.BgTempC, Common.Enumerations.BackgroundMode.Manual, _currentFrame.AmbientC);
                        _frameLUT.CopyLut(ref _framelutBuffer);
                        _currentFrame.MetaData.FrameLUT = _frameLUT;
                        _frameProcessPipeline.FrameLUT = _frameLUT;
                        _frameProcessPipeline.ProcessImage(_currentFrame, null, _cameraSettings, null);
                        var paletteSettings = _rfReader.MetaData.PaletteSettings;
                        // The overall temperature range comes from the palette settings saved in
                        // the file, while the palette control's range takes the frame's auto min
                        // and max truncated to whole degrees, e.g. 23.7 becomes 23.
                        TemperatureRangeMax = paletteSettings.PaletteRangeMaxC;
                        TemperatureRangeMin = paletteSettings.PaletteRangeMinC;
                        if (PaletteControlVM != null)
                        {
                            PaletteControlVM.SelectedPalette = paletteSettings.SelectedPalette;
                            PaletteControlVM.PaletteState = paletteSettings.PaletteState;
                            PaletteControlVM.PaletteRangeMin = (int)_currentFrame.MetaData.AutoPaletteMinC;
                            PaletteControlVM.PaletteRangeMax = (int)_currentFrame.MetaData.AutoPaletteMaxC;
                        }
                        UpdateVideoFrame(_currentFrame);
                        UpdatePlayBackFileInfo();
                        return true;
                    }
                }
                else
                {
                    string msg = _currentOpenFilePath + ": " + Resources.StringResources.VideoPlayback_File_Corrupted_Not_Supported;
                    ErrorLogService.Error(GetType(), msg, "LoadPlaybackFile");
                    RadMessageBox.Alert(msg);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error Loading playback file", ex, "LoadPlaybackFile");
                var errorViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(errorViewModel);
            }
            return false;
        }
        /// <summary>
        /// Updates the fields of the existing PlaybackFileInfo object in place from the reader
        /// header and the file system.
        /// </summary>
        private void UpdatePlayBackFileInfo()
        {
            PlaybackFileInfo.CameraType = CameraType.ToString();
            PlaybackFileInfo.Width = _rfReader.Header.ImageWidth;
            PlaybackFileInfo.Height = _rfReader.Header.ImageHeight;
            PlaybackFileInfo.TotalFrames = _rfReader.FrameCount;
            PlaybackFileInfo.PlaybackFPS = _rfReader.Header.FrameRate;
            // The extension match is exact and case-sensitive; .imgx files hide the duration
            // field.
            if (Path.GetExtension(_currentOpenFilePath) == ".imgx")
            {
                PlaybackFileInfo.IsDurationVisible = false;
            }
            else
            {
                // Whole seconds, truncated: 250 frames at 30 fps gives 8. ValidateFrameRate has
                // already ruled out a zero frame rate here.
                PlaybackFileInfo.Duration = (int)(_rfReader.FrameCount / _rfReader.Header.FrameRate);
                PlaybackFileInfo.IsDurationVisible = true;
            }
            PlaybackFileInfo.FileName = _fileInfo.Name;
            PlaybackFileInfo.CreationDate = _fileInfo.CreationTime;
            PlaybackFileInfo.FileSizeBytes = (ulong)_fileInfo.Length;
        }
        /// <summary>
        /// Requires an open reader with at least one frame and a nonzero frame rate;
        /// LoadPlaybackFile reports the file as corrupted or unsupported otherwise.
        /// </summary>
        private bool ValidateFrameRate()
        {
            return _rfReader != null && _rfReader.FrameCount > 0 && _rfReader.Header.FrameRate != 0;
        }
        private void UpdateVideoFrame(Common.Imaging.ImageFrame frame)
        {
            if (IsFileLoaded)
            {
                ApplyColorPalette(frame);
                if (_videoStatusPlayBackControlVM != null)
                {
                    _videoStatusPlayBackControlVM.UpdateStatus(frame);
                }
                UpdateVideoPane(false, false);
            }
        }
        /// <summary>
        /// Does nothing when no reader is open. The index is reset through the field rather than
        /// the setter, because the setter would try to read a frame, and the change is then
        /// announced by hand.
        /// </summary>
        internal void UnloadPlaybackFile()
        {
            if (_rfReader != null)
            {
                _currentFrameIndex = 0;
                _rfReader.Dispose();
                _rfReader = null;
                PlaybackFileInfo.TotalFrames = 0;
                IsFileLoaded = false;
                RaisePropertyChanged("CurrentFrameIndex");
            }
        }
        internal void DeleteCurrentRecording(string fileName)
        {
            try
            {
                // The given path is deleted only if it exists; an IOException such as a file still
                // in use shows an alert, and other exceptions reach the caller.
                if (File.Exists(fileName)) { File.Delete(fileName); }
            }
            catch (IOException)
            {
                RadMessageBox.Alert(Resources.StringResources.FileIsInUseError);
            }
        }
        protected override void ReinitializeVideoPane(Common.Enumerations.Cameras cameraType)
        {
            // Without an open file the pane falls back to the default dimensions; otherwise it
            // matches the file's image size.
            int width = DEFAULT_WIDTH, height = DEFAULT_HEIGHT;
            if (_rfReader != null)
            {
                width = (int)_rfReader.Header.ImageWidth;
                height = (int)_rfReader.Header.ImageHeight;
            }
            ReinitializeVideoPaneBase(cameraType, width, height);
        }
        public override void Dispose()
        {
            // The flag makes repeated calls no-ops; the reader is released and the palette control
            // disposed before the base class cleans up.
            if (!_disposed)
            {
                _disposed = true;
                UnloadPlaybackFile();
                PaletteControlVM?.Dispose();
                PaletteControlVM = null;

                base.Dispose();
            }
        }
    }
}
