/*
 * Lets the user edit the communication settings held in ru.CommunicationSettings. The constructor
 * copies the host name, gRPC port, online port and online flag into bindable properties. The OK
 * command runs Save, which checks the online port and closes the dialog with true only if that
 * check passes. The Cancel command closes it with false. UpdateSettings writes the edited values
 * back into the same settings object and returns it.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class OnlineServerConfigurationViewModel : MessageViewModel
    {
        private int _grpcPortNumber;
        private int _onlinePortNumber;
        private bool _isOnlineEnabled;
        private string _errorStatus;

        public OnlineServerConfigurationViewModel()
        {
            // Starts as an empty string so the bound error text has a defined value before any
            // Save.
            ErrorStatus = "";

            if (ru != null && ru.CommunicationSettings != null)
            {
                HostName = ru.CommunicationSettings.HostName;
                GrpcPortNumber = ru.CommunicationSettings.GrpcPortNumber;
                OnlinePortNumber = ru.CommunicationSettings.OnlinePortNumber;
                IsOnlineEnabled = ru.CommunicationSettings.IsOnlineEnabled;
            }

            OKCommand = new DelegateCommand(Save);
            CancelCommand = new DelegateCommand(Cancel);
        }
        /// <summary>
        /// HostName is set only here in the constructor and raises no change notification, even
        /// though URL uses it.
        /// </summary>
        public string HostName { get; private set; }
        public int GrpcPortNumber
        {
            get => _grpcPortNumber;
            set
            {
                _grpcPortNumber = value;
                RaisePropertyChanged(nameof(GrpcPortNumber));
            }
        }
        public int OnlinePortNumber
        {
            get => _onlinePortNumber;
            set
            {
                _onlinePortNumber = value;
                RaisePropertyChanged(nameof(OnlinePortNumber));
                // URL is computed from OnlinePortNumber, so views bound to URL need this extra
                // notification; the gRPC port does not appear in URL.
                RaisePropertyChanged(nameof(URL));
            }
        }
        public bool IsOnlineEnabled
        {
            get => _isOnlineEnabled;
            set
            {
                _isOnlineEnabled = value;
                RaisePropertyChanged(nameof(IsOnlineEnabled));
            }
        }
        public string URL => $"http://{HostName}:{OnlinePortNumber}/";
        public string ErrorStatus
        {
            get => _errorStatus;
            set
            {
                _errorStatus = value;
                RaisePropertyChanged(nameof(ErrorStatus));
            }
        }

        public ICommand OKCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        private void Save()
        {
            // Clearing the error first removes the message left by an earlier failed attempt.
            ErrorStatus = "";
            // Only the online port is checked. A port already in use, other than the one this
            // app's running online server holds, keeps the dialog open and
            // shows, e.g., "8080: " followed by the localized error text.
            bool isOwnPort = ru != null && ru.CommunicationSettings != null
                && ru.CommunicationSettings.IsOnlineEnabled
                && ru.CommunicationSettings.OnlinePortNumber == _onlinePortNumber;
            if (!isOwnPort && Helper.IsPortInUse(_onlinePortNumber))
            {
                ErrorStatus = $"{_onlinePortNumber}: {StringResources.OnlineServer_ErrorStatus}";
                return;
            }
            OnCloseRequest(true);
        }

        private void Cancel() => OnCloseRequest(false);
        /// <summary>
        /// Each of the three editable values is written back only when it differs from the stored
        /// one. HostName is never written back.
        /// </summary>
        public CommunicationSettings UpdateSettings()
        {
            bool isRestart = false;
            if (ru.CommunicationSettings.IsOnlineEnabled != IsOnlineEnabled)
            {
                ru.CommunicationSettings.IsOnlineEnabled = IsOnlineEnabled;
                isRestart = true;
            }

            if (ru.CommunicationSettings.OnlinePortNumber != OnlinePortNumber)
            {
                ru.CommunicationSettings.OnlinePortNumber = OnlinePortNumber;
                isRestart = true;
            }

            if (ru.CommunicationSettings.GrpcPortNumber != GrpcPortNumber)
            {
                ru.CommunicationSettings.GrpcPortNumber = GrpcPortNumber;
                isRestart = true;
            }

            // A single message covers any number of changes; changing both ports still shows it
            // once.
            if (isRestart)
            {
                OnMessageBoxRequest(StringResources.DisplaySettings_RestartApplication);
            }

            return ru.CommunicationSettings;
        }

    }
}
