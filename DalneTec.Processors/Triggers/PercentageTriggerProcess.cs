/*
 * Sets a trigger status from the share of pixels in one camera ROI that meet a temperature
 * condition. The video server named by SelectedHost is looked up, the ROI whose Id matches
 * SelectedRoi is taken, and the trigger subscribes to that server's video receiver. For each frame
 * it counts the ROI pixel indices whose deci-Kelvin value passes the condition, then gives
 * percentage >= Percentage to UpdateStatus. The subscription and ROI are rebuilt when settings
 * change or when the video service reports a change to the current server.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Tags;

namespace DalneTec.Processors.Triggers
{
    /// <summary>
    /// Percentage Trigger Process
    /// </summary>
    public class PercentageTriggerProcess : TriggerProcessBase, IVideoObserver
    {
        private VideoService _videoService;
        private IDisposable _unsubscriber = null;
        private RegionOfInterest _roi = null;
        private string _deviceName;
        private bool _isDisposed;

        /// <summary>
        /// Initiate Class Object of Percentage Trigger Process
        /// </summary>
        /// <param name="triggerSettings">Current Trigger row in Triggers Grid</param>
        /// <param name="tagStore">All Tags</param>
        /// <param name="videoService">Video Service Interface</param>
        public PercentageTriggerProcess(TriggerSettings triggerSettings, TagStore tagStore, VideoService videoService)
            : base(triggerSettings, tagStore)
        {
            // UpdateSettings already ran in the base constructor, before _videoService was
            // assigned, so there SetActiveServer only cleared _roi. The call below makes the
            // actual subscription.
            _videoService = videoService;

            _videoService.VideoServerChanged += VideoService_VideoServerChanged;
            SetActiveServer(triggerSettings.SelectedHost);
            _deviceName = triggerSettings.SelectedHost;
        }

        /// <summary>
        /// Returns 0 when no ROI is currently selected.
        /// </summary>
        public int RoiNumber
        {
            get
            {
                return _roi?.Number ?? 0;
            }
        }

        #region Overrides
        public override void UpdateSettings()
        {
            base.UpdateSettings();

            // A blank host leaves the current subscription and ROI in place.
            if (!string.IsNullOrWhiteSpace(_triggerSettings.SelectedHost))
            {
                // Reset Device and ROI
                SetActiveServer(_triggerSettings.SelectedHost);

                _deviceName = _triggerSettings.SelectedHost; 
            }
        }
        #endregion Overrides

        #region IVideoObserver
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            if (_roi != null)
            {
                // Get data of Video
                ushort[] frameValues = imageFrame.FrameData.DeciKValues;

                // Get ROI Pixels
                int[] selectedRoiPixels = _roi.Pixels;

                // Count Pixel as condition
                int countPixel = 0;

                try
                {
                    // Convert to Deci Kelvin
                    ushort highThresholdDK = TemperatureConverter.ConvertCelsiusToDeciKelvin(_triggerSettings.HighThreshold);
                    ushort lowThresholdDK = TemperatureConverter.ConvertCelsiusToDeciKelvin(_triggerSettings.LowThreshold);

                    // Put Condition is a predicate
                    Predicate<int> predicate;
                    switch (_triggerSettings.Condition)
                    {
                        // Here both bounds are excluded, unlike the inclusive range in
                        // ConditionalTriggerProcess.
                        case TriggerCondition.InsideRange:
                            // Count for Between
                            predicate = (x) => x > lowThresholdDK && x < highThresholdDK;
                            break;

                        case TriggerCondition.OutsideRange:
                            // Count for Not Between
                            predicate = (x) => x < lowThresholdDK || x > highThresholdDK;
                            break;

                        case TriggerCondition.LowThreshold:
                            // Count for Lower
                            predicate = (x) => x < lowThresholdDK;
                            break;

                        // Any other condition, such as EqualsTo or ValueChanged, falls through to
                        // counting pixels above the high threshold.
                        case TriggerCondition.HighThreshold:
                        default:
                            // Count for Higher
                            predicate = (x) => x > highThresholdDK;
                            break;
                    }

                    // Iterate over pixels in temperature data
                    foreach (var item in selectedRoiPixels)
                    {
                        // ROI pixels are indices into the flat frame array. If one is out of
                        // range, the exception is caught below and the percentage uses only the
                        // pixels counted before it.
                        if (predicate.Invoke(frameValues[item]))
                        {
                            countPixel++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(GetType(), "Error in trigger: " + _triggerSettings.Name, ex, nameof(OnVideoUpdate));
                }

                // Calculate the Percentage
                double percentageValue = countPixel / (double)selectedRoiPixels.Length * 100;

                // Update Status
                UpdateStatus(percentageValue >= _triggerSettings.Percentage);
            }
        }
        #endregion IVideoObserver

        #region User Code
        // When video server changed
        private void VideoService_VideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            try
            {
                // Only changes to this trigger's own server are handled, and the lookup is
                // repeated so the ROI and receiver match the changed server.
                if (e.Name == _deviceName)
                {
                    SetActiveServer(e.Name);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in videoServerChangedEvent Handler", ex, nameof(VideoService_VideoServerChanged));
            }
        }

        // Register Camera IVideo Observer and read the ROI
        private void SetActiveServer(string serverName)
        {
            // The old subscription is dropped first so frames from a previous server stop
            // arriving. Clearing _roi makes frames be ignored until a matching ROI is found, and
            // if the server is not found the trigger stays unsubscribed.
            if (_unsubscriber != null)
            {
                _unsubscriber.Dispose();
                _unsubscriber = null;
            }

            _roi = null;
            if (_videoService != null)
            {
                VideoServer videoServer = _videoService.GetVideoServer(serverName);
                if (videoServer != null)
                {
                    RegisterVideoServer(videoServer);
                }
            }
        }

        // Register Camera IVideo Observer and read the ROI
        private void RegisterVideoServer(VideoServer videoServer)
        {
            if (videoServer != null)
            {
                // _roi can be null when no ROI matches, yet the receiver is still subscribed;
                // OnVideoUpdate then ignores those frames.
                _roi = videoServer.RoiConfiguration.Rois.FirstOrDefault(x => x.Id == _triggerSettings.SelectedRoi);

                VideoReceiver videoReceiver = _videoService.GetVideoReceiver(videoServer.Name);
                if (videoReceiver != null)
                {
                    _unsubscriber = videoReceiver.SubscribeObserver(this);
                }
            }
        }
        #endregion User Code

        #region IDisposable
        public override void Dispose()
        {
            Dispose(true);

            base.Dispose();
        }

        /// <summary>
        /// Drops the frame subscription and the server-change handler. The flag is set only on a
        /// managed dispose, so only that path is guarded against repeated calls.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if(_isDisposed)
            {
                return;
            }

            if(isDisposing)     // Managed disposing
            {
                _isDisposed = true;

                if (_unsubscriber != null)
                {
                    _unsubscriber.Dispose();
                    _unsubscriber = null;
                }

                if (_videoService != null)
                {
                    _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
                }
            }
        }
        #endregion IDisposable
    }
}
