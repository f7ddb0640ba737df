/*
 * Keeps a grid of temperature analysis rows for one device's video. Row zero summarises the whole
 * frame and each further row follows one region of interest. Frames from the video receiver arrive
 * through OnVideoUpdate and are only stored with their buffers locked; a 500 ms global timer then
 * reads the stored frame under _updateLock, fills the rows and raises their change notifications.
 * ROI configuration events add or remove rows under the same lock. Column choices live in an
 * AnalysisSettings object read from the view's control setting at construction and written back on
 * Dispose; the same choices decide which columns the CSV export writes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Timer;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.HelperClasses;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.VideoDisplay.Events;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Telerik.Windows.Data;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    public class AnalysisGridControlVM : MessageViewModel, IVideoObserver, IDisposable
    {
	    private bool _disposed;
	    /// <summary>
	    /// Interval of the global timer that drives UpdateAnalysisItems; frames arriving faster
	    /// only replace the stored frame.
	    /// </summary>
	    private const int AnalysisControlUpdateRateMs = 500;
		private ImageFrame _imageFrame;
		private IDisposable _videoReceiver;
		private readonly VideoService _videoService;
		private readonly DeviceConfiguration _deviceConfiguration;
		private readonly RoiConfiguration _roiConfiguration;
		private readonly AnalysisSettings _analysisSettings;
		private readonly IEventAggregator _eventAggregator;
		private FrameVideoAnalysisItem _frameAnalysisItem;
		/// <summary>
		/// Lock ID from LockBuffers for the frame held in _imageFrame, -1 while none is held; it is
		/// released with that frame when another replaces it.
		/// </summary>
		private int _analysisThreadLock = -1;
		private IDisposable _globalTimerEntry;
		private bool _canExportAnalysisData;
		private bool _isPlaying = true;
		/// <summary>
		/// Makes the first timer update pull the play state and current frame from the live view
		/// once.
		/// </summary>
		private bool _firstUpdate = true;
		private bool _showAnalysisColumns;
		private double _cameraTemperature;
		/// <summary>
		/// Guards _imageFrame, _analysisThreadLock and the row collection between incoming frames,
		/// the timer and ROI configuration events.
		/// </summary>
		private readonly object _updateLock = new object();

		public ObservableItemCollection<IVideoAnalysisItem> RoiVideoAnalysisItems {get;
            private set;} = new ObservableItemCollection<IVideoAnalysisItem>();

		public AnalysisGridControlVM(string deviceName, string viewId) : base(true)
		{
			_videoService = ServiceLocator.Current.GetInstance<VideoService>();

			DeviceName = deviceName;
			ViewId = viewId;

			// Column choices are restored from the setting stored under this view ID, which
			// Dispose writes back.
			_analysisSettings = AnalysisSettings.FromString(ru.DisplaySettings.GetControlSetting(ViewId).Value);

			var deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
			_deviceConfiguration = deviceService.GetDeviceConfiguration(DeviceName);
			_roiConfiguration = _deviceConfiguration.RoiConfiguration;
			// _roiConfiguration must already be set here because SubscribeToEvents attaches to its
			// change event.
			SubscribeToEvents();
			SetVideoReceiver();
			SetAnalysis();
			AnalysisDataExportCommand = new DelegateCommand(ExportAnalysisData);
			_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
			// Icon clicks are published for every device; RecordingControlPlayingIcon_Click
			// filters by DeviceName.
			_eventAggregator.GetEvent<AnalysisControlPluginIconClickEvent>().Subscribe(RecordingControlPlayingIcon_Click);
		}

		public ICommand AnalysisDataExportCommand { get; }

		public BackgroundMode BackgroundMode { get; set; }

		public string DeviceName { get; set; }

		public string ViewId { get;}

        public bool ShowAnalysisBackground {
            get => _analysisSettings.ShowBackground;
            set
            {
                if (_analysisSettings.ShowBackground != value)
                {
                    _analysisSettings.ShowBackground = value;
                    RaisePropertyChanged(nameof(ShowAnalysisBackground));
                }
            }
        }

        public bool ShowAnalysisLevelTemperaturePercent
        {
            get => _analysisSettings.ShowLevelTemperaturePercent;
            set
            {
                if (_analysisSettings.ShowLevelTemperaturePercent != value)
                {
                    _analysisSettings.ShowLevelTemperaturePercent = value;
                    RaisePropertyChanged(nameof(ShowAnalysisLevelTemperaturePercent));
                }
            }
        }

        public bool CanExportAnalysisData
        {
            get => _canExportAnalysisData;
            set
            {
                if (_canExportAnalysisData != value)
                {
                    _canExportAnalysisData = value;
                    RaisePropertyChanged(nameof(CanExportAnalysisData));
                }
            }
        }

        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                if (_isPlaying != value)
                {
                    _isPlaying = value;
                    RaisePropertyChanged(nameof(IsPlaying));
                }
            }
        }

        public bool ShowAnalysisMax
		{
            get => _analysisSettings.ShowMax;
            set
            {
                if (_analysisSettings.ShowMax != value)
                {
                    _analysisSettings.ShowMax = value;
                    RaisePropertyChanged(nameof(ShowAnalysisMax));
                }
            }
        }

		public bool ShowAnalysisColumns
		{
			get => _showAnalysisColumns;
			set
			{
                if (_showAnalysisColumns != value)
                {
                    _showAnalysisColumns = value;
                    RaisePropertyChanged(nameof(ShowAnalysisColumns));
                }
			}
		}

		public bool ShowAnalysisMean
		{
            get => _analysisSettings.ShowMean;
            set
            {
                if (_analysisSettings.ShowMean != value)
                {
                    _analysisSettings.ShowMean = value;
                    RaisePropertyChanged(nameof(ShowAnalysisMean));
                }
            }
        }

		public bool ShowAnalysisMin
		{
            get => _analysisSettings.ShowMin;
            set
            {
                if (_analysisSettings.ShowMin != value)
                {
                    _analysisSettings.ShowMin = value;
                    RaisePropertyChanged(nameof(ShowAnalysisMin));
                }
            }
        }

        public bool ShowAnalysisAlarms
        {
            get => _analysisSettings.ShowAlarms;
            set
            {
                if (_analysisSettings.ShowAlarms != value)
                {
                    _analysisSettings.ShowAlarms = value;
                    RaisePropertyChanged(nameof(ShowAnalysisAlarms));
                }
            }
        }

        public bool ShowAnalysisEmissivity
        {
            get => _analysisSettings.ShowEmissivity;
            set
            {
                if (_analysisSettings.ShowEmissivity != value)
                {
                    _analysisSettings.ShowEmissivity = value;
                    RaisePropertyChanged(nameof(ShowAnalysisEmissivity));
                }
            }
        }

        public double CameraTemperature
        {
            get => _cameraTemperature;
            set
            {
                if (_cameraTemperature != value)
                {
                    _cameraTemperature = value;
                    RaisePropertyChanged(nameof(CameraTemperature));
                }
            }
        }

        private void ExportAnalysisData()
        {
            CSVExportHelper csvExportHelper = new CSVExportHelper();
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = Environment
                    .GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Filter = StringResources.SaveFrame_CSVFilter +
                         @"|*.csv",
                FileName = @"AnalysisGridData.csv",
                DefaultExt = "csv",
            };
            // Only an accepted dialog writes a file; the helper is given AppendHeader and
            // AppendDataRows as callbacks that fill its content.
            if (saveFileDialog.ShowDialog() == true)
            {
                csvExportHelper.ExportToCsv(saveFileDialog.FileName, AppendHeader, AppendDataRows);
            }
        }

        private void AppendDataRows(System.Text.StringBuilder csvContent, string csvSep)
        {
            // One line per row in collection order, starting with the whole-frame row; each line
            // begins with the row's display name.
            foreach (var roiVideoAnalysisItem in RoiVideoAnalysisItems)
            {
                csvContent.Append($"{roiVideoAnalysisItem.DisplayName}{csvSep}");
                AppendData(csvContent, roiVideoAnalysisItem, csvSep);
                csvContent.Append('\n');
            }
        }

        /// <summary>
        /// Columns follow the same Show flags in the same order as AppendHeader, so values line up
        /// with the header names.
        /// </summary>
        private void AppendData(System.Text.StringBuilder csvContent, IVideoAnalysisItem roiVideoAnalysisItem, string csvSep)
        {
            if (ShowAnalysisMax)
            {
                csvContent.Append($"{roiVideoAnalysisItem.Max}{csvSep}");
            }
            if(ShowAnalysisMean)
            {
                csvContent.Append($"{roiVideoAnalysisItem.Mean}{csvSep}");
            }
            if (ShowAnalysisMin)
            {
                csvContent.Append($"{roiVideoAnalysisItem.Min}{csvSep}");
            }
            if (ShowAnalysisAlarms)
            {
                csvContent.Append($"{roiVideoAnalysisItem.AlarmStatus}{csvSep}");
            }
            if (ShowAnalysisEmissivity)
            {
                // A dash fills a column the row does not show, keeping later columns aligned.
                csvContent.Append(roiVideoAnalysisItem.ShowEmissivity == Visibility.Visible
                    ? $"{roiVideoAnalysisItem.Emissivity}{csvSep}"
                    : "-" + csvSep);
            }
            if (ShowAnalysisBackground)
            {
                csvContent.Append(roiVideoAnalysisItem.ShowBackgroundTemp == Visibility.Visible
                    ? $"{roiVideoAnalysisItem.BackgroundTemperature}{csvSep}"
                    : "-" + csvSep);
            }
            if (ShowAnalysisLevelTemperaturePercent)
            {
                csvContent.Append(roiVideoAnalysisItem.ShowLevelTemperaturePercentage == Visibility.Visible
                    ? $"{roiVideoAnalysisItem.ROILevelTemperaturePercentage}{csvSep}"
                    : "-" + csvSep);
            }
            // Drops the final character left by the last separator; with every column off, that is
            // the separator written after the display name.
            csvContent.Remove(csvContent.Length - 1, 1);
        }

        private void AppendHeader(System.Text.StringBuilder csvContent, string csvSep)
        {
            // First line holds date, time and temperature unit; the second line starts the column
            // header with the label for the name column.
            csvContent.Append($"{StringResources.Date}{csvSep}{DateTime.Now.ToString("MM/dd/yyyy")}(MM/dd/yyyy){csvSep}")
                .Append($"{StringResources.Time}{csvSep}{DateTime.Now.ToString("HH:mm:ss")}{csvSep}")
                .Append($"{StringResources.Analysis_Unit_Label} {ru.DisplaySettings.TemperatureUnits}\n")
                .Append($"{StringResources.Data}{csvSep}");
            if (ShowAnalysisMax)
            {
                csvContent.Append($"{StringResources.Max}{csvSep}");
            }
            if (ShowAnalysisMean)
            {
                csvContent.Append($"{StringResources.Mean}{csvSep}");
            }
            if (ShowAnalysisMin)
            {
                csvContent.Append($"{StringResources.Min}{csvSep}");
            }
            if (ShowAnalysisAlarms)
            {
                csvContent.Append($"{StringResources.Alarms}{csvSep}");
            }
            if (ShowAnalysisEmissivity)
            {
                csvContent.Append($"{StringResources.Emissivity}{csvSep}");
            }
            if (ShowAnalysisBackground)
            {
                csvContent.Append($"{StringResources.Background}{csvSep}");
            }
            if (ShowAnalysisLevelTemperaturePercent)
            {
                csvContent.Append($"{StringResources.Analysis_ROIPercentage}{csvSep}");
            }
            // Drops the trailing separator before ending the header line.
            csvContent.Remove(csvContent.Length - 1, 1);
            csvContent.Append('\n');
        }

        private void SetAnalysis()
		{
			// The frame row is told whether background values apply by comparing BackgroundMode
			// with Disabled.
			_frameAnalysisItem =
				new FrameVideoAnalysisItem(StringResources.Frame, _imageFrame, BackgroundMode != BackgroundMode.Disabled);
			// At construction index 0 is the frame row and ROI rows follow in configuration order;
			// UpdateRoiAnalysis relies on this offset.
			RoiVideoAnalysisItems = new ObservableItemCollection<IVideoAnalysisItem> { _frameAnalysisItem };

			foreach (RegionOfInterest roi in _roiConfiguration.Rois)
				RoiVideoAnalysisItems.Add(new RoiVideoAnalysisItem(roi));
		}

		private void SetVideoReceiver()
		{
			// The previous subscription is disposed first, so replacing the receiver leaves only
			// the new one; with no receiver for the device, no frames arrive until the next server
			// change.
			_videoReceiver?.Dispose();
			_videoReceiver = null;

			VideoReceiver videoReceiver = _videoService.GetVideoReceiver(DeviceName);
			if (videoReceiver == null)
				return;
			_videoReceiver = videoReceiver.SubscribeObserver(this);
		}

		private void SubscribeToEvents()
		{
			_videoService.VideoServerChanged += VideoService_VideoServerChanged;
			ru.DisplaySettings.DisplayUnitsChanged += DisplaySettings_DisplayUnitsChanged;
			_roiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
			// Bind to the global timer
			_globalTimerEntry?.Dispose();
			_globalTimerEntry = GlobalEventTimer.Instance.RegisterInterval(AnalysisControlUpdateRateMs,
				GlobalTimerElapsed);
		}

        /// <summary>
        /// Called on every timer tick; does nothing until a frame has been stored.
        /// </summary>
        private void UpdateAnalysisItems()
        {
	        // The field is copied because OnVideoUpdate can replace it between the null check
	        // and its use.
	        ImageFrame imgFrame = _imageFrame;
	        if (imgFrame == null)
		        return;
			if (_firstUpdate)
			{
				_firstUpdate = false;
				// The live view and its recording plugin are read on the UI dispatcher; if that
				// view is paused, IsPlaying becomes false and its current frame is stored so the
				// grid shows the same image.
				Application.Current.Dispatcher.BeginInvoke(() =>
				{
					if(ServiceLocator.Current.GetInstance<ViewService>().GetImagerLiveView(DeviceName) is VideoDisplayControl videoDisplayControl) 
					{
						if(videoDisplayControl.DataContext is VideoDisplayControlVM vm)
						{
							if(vm.Record is RecordingControlPlugin plugin)
							{
								IsPlaying = plugin.IsPlaying;
							}
							if (vm.CurrentFrame != null)
							{
								UpdateVideoFrame(vm.CurrentFrame);
							}
						}					
					}
				});
			}
			lock (_updateLock)
			{
				// Read again under the lock: a frame that arrived since the copy above has released
				// the copied frame's buffers.
				imgFrame = _imageFrame;
				// Buffers stay locked while frame and ROI values are read, and the finally block
				// releases them even if an update throws.
				int lockId = imgFrame.LockBuffers();
				try 
				{
        			CameraTemperature = imgFrame.AmbientC;
        			UpdateFrameAnalysis(imgFrame);
        			UpdateRoiAnalysis(imgFrame);
        			RefreshAnalysisItems();
				}
				finally
				{
					imgFrame.ReleaseLock(lockId);
				}
			}
		}

		private void UpdateFrameAnalysis(ImageFrame imageFrame)
		{
			_frameAnalysisItem?.UpdateAnalysisItem(imageFrame, BackgroundMode != BackgroundMode.Disabled);
        }

        private void UpdateRoiAnalysis(ImageFrame imageFrame)
        {
            // Row idx reads RoiMetaData[idx - 1] because row 0 is the frame row. Example: three
            // rows and one metadata entry update row 1 from entry 0 and leave row 2 with its
            // previous values.
            int metaDataCount = imageFrame.RoiMetaData.Length;
            ObservableItemCollection<IVideoAnalysisItem> roiVideoAnalysisItems = RoiVideoAnalysisItems;
            int analysisItemCount = roiVideoAnalysisItems.Count;
            for (int idx = 1; idx < analysisItemCount; idx++)
            {
                if (idx - 1 >= metaDataCount) continue;
                // Rows that are not ROI rows are skipped.
                if (roiVideoAnalysisItems[idx] is not RoiVideoAnalysisItem roiVideoAnalysisItem) continue;
                roiVideoAnalysisItem.UpdateAnalysisItem(imageFrame.RoiMetaData[idx - 1]);
            }
        }

        private void RefreshAnalysisItems()
        {
	        ((RadObservableCollection<IVideoAnalysisItem>)RoiVideoAnalysisItems).SuspendNotifications();
	        foreach (var item in RoiVideoAnalysisItems)
            {
                item.RaisePropertiesChanged();
            }
	        ((RadObservableCollection<IVideoAnalysisItem>)RoiVideoAnalysisItems).ResumeNotifications();
        }

		public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
		{
			// Null frames are ignored, and while paused new frames are dropped so the grid keeps
			// the last stored one.
			if (imageFrame == null)
			{ 
				return;
			}
			if(!_isPlaying)
			{
				return;
			}
			UpdateVideoFrame(imageFrame);
		}

		private void UpdateVideoFrame(ImageFrame imageFrame)
		{
			lock (_updateLock)
			{
				// The new frame is locked before the old frame's lock is released, and frame and
				// lock ID are swapped together under _updateLock.
				var lockId = imageFrame.LockBuffers();
				_imageFrame?.ReleaseLock(_analysisThreadLock);
				_imageFrame = imageFrame;
				_analysisThreadLock = lockId;
			}
		}

		private void RoiConfiguration_RoiConfigurationChanged(object sender,
			RoiConfigurationChangedEventArgs e)
		{
			// Items change under the same lock as the timer update, so it never iterates them
			// while they are modified.
			lock (_updateLock)
			{
				switch (e.RoiChangeType)
				{
					// New ROIs are appended after the existing rows.
					case RoiChangeType.Add:
				        RoiVideoAnalysisItems.Add(new RoiVideoAnalysisItem(e.Roi));
				        break;
					case RoiChangeType.Remove:
					{
						// Matches by Name and removes only the first match; an unknown name leaves
						// the rows unchanged, and other change types are ignored.
						IVideoAnalysisItem itemToRemove =
							RoiVideoAnalysisItems.FirstOrDefault(x => x.Name == e.Roi.Name);
						if (itemToRemove != null)
							RoiVideoAnalysisItems.Remove(itemToRemove);
						break;
					}
				}
			}
		}

		private void VideoService_VideoServerChanged(object sender,
			VideoServerChangedEventArgs e)
		{
			// Only a server change for this device resubscribes.
			if (e.Name == DeviceName)
				SetVideoReceiver();
		}

		private void GlobalTimerElapsed()
		{
			UpdateAnalysisItems();
		}

		private void DisplaySettings_DisplayUnitsChanged(object sender, EventArgs e)
		{
			// The stored value is unchanged; the notification lets bound displays read it again
			// after the unit change.
			RaisePropertyChanged("CameraTemperature");
		}

        private void RecordingControlPlayingIcon_Click(AnalysisControlPluginIconClickEventArgs args)
        {
            if (DeviceName != args.Device)
            {
                return;
            }
            IsPlaying = args.IsPlaying;
            CanExportAnalysisData = args.CanExportAnalysisData;
        }

        public override void Dispose()
		{
			// Repeat calls return at once. The column settings are saved under ViewId first, and
			// the constructor reads them back next time.
			if (_disposed) return;
            ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(ViewId, _analysisSettings.AsString()));
            ru.DisplaySettings = ru.DisplaySettings;
			_disposed = true;
            // The receiver is disposed before the held frame's buffer lock is released, then event
            // and timer subscriptions are removed.
            _videoReceiver?.Dispose();
            _imageFrame?.ReleaseLock(_analysisThreadLock);
            UnsubscribeEvents();
            base.Dispose();
		}

		private void UnsubscribeEvents()
		{
			_roiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
			ru.DisplaySettings.DisplayUnitsChanged -= DisplaySettings_DisplayUnitsChanged;
			_videoService.VideoServerChanged -= VideoService_VideoServerChanged;
			// Disposing the timer entry stops further GlobalTimerElapsed calls from this
			// registration.
			_globalTimerEntry?.Dispose();
			_eventAggregator.GetEvent<AnalysisControlPluginIconClickEvent>().Unsubscribe(RecordingControlPlayingIcon_Click);
		}
	}
}
