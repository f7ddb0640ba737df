/*
 * Edits the Modbus part of the IO manager settings: the mode index and a remote server address.
 * The constructor loads both from ru.IOManagerSettings.Modbus and falls back to IPAddress.Any when
 * the stored address does not parse. Save writes the values back and rebuilds the IOServer's
 * Modbus link only when something changed, then closes with true; Cancel closes with false.
 * UpdateServer stops the server, waits for it to stop, builds a ModbusClient or ModbusServer from
 * the saved settings, attaches it and restarts the server. On failure it calls
 * Helper.RestartWithoutModbus and rethrows the exception, so OnSave logs it and shows it.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api.IO;
using DalneTec.Modbus;
using DalneTec.UI.Wpf.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Input;
using CommonServiceLocator;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class ConfigureModbusViewModel : MessageViewModel
    {
        #region Variables
        private int _modbusType;
        private IPAddress _remoteAddress;
        private DelegateCommand _saveCommand;
        private DelegateCommand _cancelCommand;
        #endregion

        #region Constructors
        public ConfigureModbusViewModel()
        {
            // The stored ModbusType is an index into this list: 0 is none, 1 is client and 2 is
            // server, which matches the switch in UpdateServer.
            ModbusTypes = [StringResources.AddDevice_None, StringResources.Client, StringResources.Server];

            IOManagerModbusSettings settings = ru.IOManagerSettings.Modbus;
            _modbusType = settings.ModbusType;
            if (IPAddress.TryParse(settings.ServerAddress, out _remoteAddress) == false)
            {
                _remoteAddress = IPAddress.Any;
            }
        }
        #endregion

        #region Properties
        public List<string> ModbusTypes { get; }

        public int ModbusType
        {
            get { return _modbusType; }
            set
            {
                _modbusType = value;
                RaisePropertyChanged(nameof(ModbusType));
                // IsClient is derived from ModbusType, so it is announced with it.
                RaisePropertyChanged(nameof(IsClient));
            }
        }

        public bool IsClient
        {
            get
            {
                // Index 1 is client mode, the only mode in which UpdateServer connects to the
                // server address.
                return ModbusType == 1;
            }
        }

        public IPAddress RemoteAddress
        {
            get { return _remoteAddress; }
            set
            {
                _remoteAddress = value;
                RaisePropertyChanged(nameof(RemoteAddress));
            }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand ?? (_saveCommand = new DelegateCommand(OnSave)); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new DelegateCommand(OnCancel)); }
        }

        public IDialogService ExceptionWindowDialog { get; set; }
        #endregion

        #region Event handlers
        private void OnSave()
        {
            try
            {
                IOManagerSettings settings = ru.IOManagerSettings;
                IOManagerModbusSettings modbusSettings = settings.Modbus;
                // Compares the address as text. When neither the type nor the address changed, the
                // server is left running untouched, but the dialog still closes.
                if ((modbusSettings.ModbusType != ModbusType) || (modbusSettings.ServerAddress != RemoteAddress.ToString()))
                {
                    modbusSettings.ModbusType = ModbusType;
                    modbusSettings.ServerAddress = RemoteAddress.ToString();
                    // Assigns the settings back before UpdateServer runs, because UpdateServer
                    // rereads the Modbus settings from ru.IOManagerSettings.
                    ru.IOManagerSettings = settings;

                    UpdateServer();
                }

                // Reached only without an exception. On failure the dialog stays open and the
                // exception window is shown instead.
                OnCloseRequest(true);
            }
            catch (Exception ex)
            {
                ErrorLogService.Fatal(GetType(), "Error saving Modbus configuration", ex, nameof(OnSave));
                ExceptionWindowViewModel exceptionModel = new ExceptionWindowViewModel(ex);
                // Nothing is shown when no dialog service has been set.
                ExceptionWindowDialog?.ShowDialog(exceptionModel);
            }
        }

        private void OnCancel()
        {
            try
            {
                OnCloseRequest(false);
            }
            catch (Exception ex)
            {
                ErrorLogService.Fatal(GetType(), "Error closing Modbus configuration window", ex, nameof(OnCancel));
                ExceptionWindowViewModel exceptionModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog?.ShowDialog(exceptionModel);
            }
        }
        #endregion

        #region Utility
        private void UpdateServer()
        {
            IOServer server = ServiceLocator.Current.GetInstance<IOServer>();
            if (server == null)
            {
                return;
            }

            try
            {
                // Polls every 100 ms until IsRunning turns false, and only then changes the Modbus
                // link.
                server.Stop();
                while (server.IsRunning)
                {
                    Thread.Sleep(100);
                }

                // Stays null for any other type, such as 0, so the server restarts with no Modbus
                // link.
                IModbusSynchronisation synchronisation = null;
                IOManagerModbusSettings settings = ru.IOManagerSettings.Modbus;
                switch (settings.ModbusType)
                {
                    case 1:
                        ModbusClient client = new ModbusClient();
                        client.Connect(IPAddress.Parse(settings.ServerAddress), 1500);
                        synchronisation = client;
                        break;
                    case 2:
                        Dictionary<ushort, RegisterEntry> serverEntries = new();
                        // Only pairs on the Modbus interface become register entries, keyed by
                        // their channel id cast to ushort. Dictionary.Add throws if two pairs
                        // share a channel id, which takes the catch path.
                        foreach (IOPair pair in server.Pairs.Where(p => p.InterfaceId == IOPair.ModbusId))
                        {
                            serverEntries.Add((ushort)pair.ChannelId, new RegisterEntry((ushort)pair.ChannelId, 0, pair.TagId.ToString()));
                        }

                        synchronisation = new ModbusServer(serverEntries);
                        break;
                }

                server.SetModbus(synchronisation);
                server.Start();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error updating io server", ex,
                    nameof(UpdateServer));
                // Restarts the server by way of Helper.RestartWithoutModbus, then rethrows so that
                // OnSave's catch reports the error and keeps the dialog open.
                Helper.RestartWithoutModbus(server, GetType());
                throw;
            }
        }
        #endregion
    }
}
