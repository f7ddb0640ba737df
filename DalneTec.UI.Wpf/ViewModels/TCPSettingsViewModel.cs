/*
 * Edits the TCP port and enable flag for the communication settings dialog. The constructor copies
 * the current values into local properties, OKCommand validates them and closes, and the caller
 * then applies them with UpdateSettings, which asks for a restart when anything changed. The GTV
 * mode index, by contrast, is written straight to the communication settings as soon as it is set.
 */
using System;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Processors;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class TCPSettingsViewModel : MessageViewModel
    {
        private int _port;
        private bool _isEnabled;
        private string _errorStatus;

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                RaisePropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Out-of-range indices are ignored: with the enum's value count as the limit, a negative
        /// index or one equal to the count leaves the setting unchanged. No change notification is
        /// raised.
        /// </summary>
        public int GtvModeIndex
        {
            get { return (int)ru.CommunicationSettings.TCPGTVMode; }
            set
            {
                if (value < 0)
                {
                    return;
                }
                if (value >= Enum.GetValues(typeof(AlarmParameter)).Length)
                {
                    return;
                }
                ru.CommunicationSettings.TCPGTVMode = (AlarmParameter)value;
            }
        }

        /// <summary>
        /// Names of the enum values, used as the list whose positions GtvModeIndex selects.
        /// </summary>
        public string[] GtvModeItems
        {
            get { return Enum.GetNames(typeof(AlarmParameter)); }
        }

        public string ErrorStatus
        {
            get { return _errorStatus; }
            set 
            {
                _errorStatus = value;
                RaisePropertyChanged();
            }
        }

        public ICommand OKCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// If ru or its communication settings are missing, Port stays 0 and IsEnabled stays false.
        /// </summary>
        public TCPSettingsViewModel()
        {
            ErrorStatus = "";
            if (ru != null && ru.CommunicationSettings != null)
            {
                Port = ru.CommunicationSettings.TCPPortNumber;
                IsEnabled = ru.CommunicationSettings.IsTCPEnabled;
            }
            OKCommand = new DelegateCommand(Save);
            CancelCommand = new DelegateCommand(Cancel);
        }

        /// <summary>
        /// A disabled server closes with true without checking the port. An enabled one fails only
        /// if the port is in use by something other than the running TCP processor bound to that
        /// same port; for example, port 5000 held by another program sets ErrorStatus to "5000: "
        /// plus the resource text and leaves the dialog open.
        /// </summary>
        void Save()
        {
            if (!IsEnabled)
            {
                OnCloseRequest(true);
                return;
            }

            if (Helper.IsPortInUse(_port) && !(TcpProcessor.IsAlive && TcpProcessor.BoundPort == _port))
            {
                ErrorStatus = $"{_port}: {StringResources.OnlineServer_ErrorStatus}";
            }
            else
            {
                OnCloseRequest(true);
            }
        }

        void Cancel()
        {
            OnCloseRequest(false);
        }

        /// <summary>
        /// Copies back only the values that changed and shows one restart message if the port, the
        /// enable flag or both differ; it returns the same communication settings object it
        /// updated.
        /// </summary>
        public CommunicationSettings UpdateSettings()
        {
            bool resetRequired = false;
            if (ru.CommunicationSettings.TCPPortNumber != Port)
            {
                ru.CommunicationSettings.TCPPortNumber = Port;
                resetRequired = true;
            }
            if (ru.CommunicationSettings.IsTCPEnabled != IsEnabled)
            {
                ru.CommunicationSettings.IsTCPEnabled = IsEnabled;
                resetRequired = true;
            }
            if (resetRequired)
            {
                OnMessageBoxRequest(StringResources.DisplaySettings_RestartApplication);
            }
            return ru.CommunicationSettings;
        }

    }
}
