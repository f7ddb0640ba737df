/*
 * Presents one device's slag recording options for editing: recording taps, saving the trend
 * graph, the default tap number and its auto-increment, using the tap number in file names, and
 * the recording frame rate. Values come in through LoadSettings from a SlagSettings object, while
 * the recording path is read live from the shared SettingsBase. Whenever auto-increment changes or
 * settings are loaded, the view model asks the IO server whether the device's tap-number tag is
 * bound to an IO pair. If it is and auto-increment is on, it sets a warning message saying that
 * auto-increment has no effect.
 */
using DalneTec.Common;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.Devices.Api.IO;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagRecordingSettingsViewModel : BindableBase
    {

        private SettingsBase _settings;
        private IOServer _ioServer;

        /// <summary>
        /// Identifies this device's tap-number tag. It is used only to ask the IO server about the
        /// tag's binding.
        /// </summary>
        private TagId _tapNumberTagId;

        private bool _isRecordTaps;
        private bool _isSaveTrendGraph;
        private int _defaultTapNumber;
        private bool _isTapNumberAutoIncrement;
        private bool _isUseTapNumberInFileName;
        private bool _isSetDefaultTapNumber;
        private double _recordingFps;

        public SlagRecordingSettingsViewModel(SlagSettings settings, string DeviceName)
        {
            _settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>();
            _ioServer = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOServer>();

            // The tag group is the device name with a "-SDS" suffix, so a device named "Cam1"
            // gives group "Cam1-SDS" and tag "TapNumber".
            _tapNumberTagId = new TagId($"{DeviceName}-SDS", "TapNumber");

            // The services and the tag id are set first because LoadSettings ends in the IO check,
            // which needs both of them.
            LoadSettings(settings);
        }

        public bool IsRecordTaps
        {
            get => _isRecordTaps;
            set
            {
                _isRecordTaps = value;
                RaisePropertyChanged(nameof(IsRecordTaps));
            }
        }
        public bool IsSaveTrendGraph
        {
            get => _isSaveTrendGraph;
            set
            {
                _isSaveTrendGraph = value;
                RaisePropertyChanged(nameof(IsSaveTrendGraph));
            }
        }

        public int DefaultTapNumber
        {
            get => _defaultTapNumber;
            set
            {
                _defaultTapNumber = value;
                RaisePropertyChanged(nameof(DefaultTapNumber));
            }
        }

        public bool IsTapNumberAutoIncrement
        {
            get => _isTapNumberAutoIncrement;
            set
            {
                // The field is written before validation because ValidateTapNumberMappedInIO reads
                // _isTapNumberAutoIncrement, not the incoming value.
                _isTapNumberAutoIncrement = value;
                ValidateTapNumberMappedInIO();
                RaisePropertyChanged(nameof(IsTapNumberAutoIncrement));
            }
        }

        public bool IsUseTapNumberInFileName
        {
            get => _isUseTapNumberInFileName;
            set
            {
                _isUseTapNumberInFileName = value;
                RaisePropertyChanged(nameof(IsUseTapNumberInFileName));
            }
        }

        public bool IsSetDefaultTapNumber
        {
            get => _isSetDefaultTapNumber;
            set
            {
                _isSetDefaultTapNumber = value;
                RaisePropertyChanged(nameof(IsSetDefaultTapNumber));
            }
        }

        public double RecordingFps
        {
            get => _recordingFps;
            set
            {
                _recordingFps = value;
                RaisePropertyChanged(nameof(RecordingFps));
            }
        }

        public string RecordingPath
        {
            // Read from the shared settings on every get, with no change notification, so a
            // binding shows a new path only when it reads the property again.
            get => _settings.DataManagementSettings.RecordingPath;
        }

        /// <summary>
        /// This auto-property raises no notification of its own, so ValidateTapNumberMappedInIO
        /// raises PropertyChanged for it after each update.
        /// </summary>
        public string TapNumberFromExternalInputMessage {get;set;}

        public void LoadSettings(SlagSettings slagSettings)
        {
            var slagRecordingSettings = slagSettings.RecordingSettings;
            
            // Without a recording section the properties keep their current values, which are the
            // C# defaults on a new instance, and the warning is not recomputed.
            if(slagSettings.RecordingSettings is not null)
            {
                IsRecordTaps = slagRecordingSettings.IsRecordTaps;
                IsSaveTrendGraph = slagRecordingSettings.IsSaveTrendGraph;
                DefaultTapNumber = slagRecordingSettings.DefaultTapNumber;
                IsTapNumberAutoIncrement = slagRecordingSettings.IsTapNumberAutoIncrement;
                IsUseTapNumberInFileName = slagRecordingSettings.IsUseTapNumberInFileName;
                RecordingFps = slagRecordingSettings.RecordingFPS;
                ValidateTapNumberMappedInIO();
            }
           
        }

        private void ValidateTapNumberMappedInIO()
        {
            // The warning needs both conditions: the tag is bound to an IO pair and auto-increment
            // is on. A bound tag with auto-increment off, or an unbound tag with it on, clears the
            // message to an empty string.
            if(_ioServer.CheckIfTagIsBindedToIOPair(_tapNumberTagId) && _isTapNumberAutoIncrement)
            {
                // The two resource strings are joined with a newline so they show on separate
                // lines.
                TapNumberFromExternalInputMessage = StringResources.TapNumber_Mapped + "\n" + StringResources.Auto_Increment_Doesnt_Work;
            }
            else
            {
                TapNumberFromExternalInputMessage = string.Empty; 
            }


            RaisePropertyChanged(nameof(TapNumberFromExternalInputMessage));
        }
    }
}
