/*
 * Hosts an OPC UA server that mirrors tag store values into OPC UA variable nodes. Constructing
 * the object starts a background task that opens the server, asks OpcUANodeManager for device,
 * ROI, user data, glass batch and SDS nodes built from the settings, and only then subscribes to
 * the TagStore. Tag updates arrive through OnNext, which writes the value into each node whose Tag
 * equals the tag id; the background loop publishes pending node changes about every 500 ms.
 * Settings events add or remove nodes while the server runs, Stop ends the loop and the server,
 * and Dispose detaches subscriptions and device nodes.
 */
using DalneTec.Common;
using DalneTec.Common.OPC;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.Glass;
using DalneTec.Tags;
using CommonServiceLocator;
using Opc.UaFx;
using Opc.UaFx.Server;

namespace DalneTec.Communication.Opc
{
    /// <summary>
    /// Class implementing the OPC UA Server
    /// </summary>
    public class OpcUAServer : IOpcUAServer, IDisposable, IObserver<Tag>
    {
        private readonly TagStore _tagStore;
        /// <summary>
        /// Shared list of node/tag pairs. It is handed to OpcUANodeManager in the constructor and
        /// read by both the sync loop and OnNext.
        /// </summary>
        private readonly OpcUAPairConfiguration _opcUAPairConfiguration;
        private OpcUANodeManager _opcUANodeManager;
        /// <summary>
        /// Serialises SetNodeValue writes when several tag updates arrive at once.
        /// </summary>
        private readonly object _syncObj = new object();
        /// <summary>
        /// Set on the background task. Whichever of Stop or the end of RunSynchronisation runs
        /// first clears it with Interlocked.Exchange, so only that caller stops and disposes this
        /// server instance.
        /// </summary>
        private OpcServer _opcServer;
        private OpcUASettings _opcUASettings;
        private IDisposable _subscription;
        private CancellationTokenSource _cancellationTokenSource;
        private readonly SettingsBase _settings;
        private bool _isDisposed;
        private GlassFurnaceSettings _furnaceSettings;
        public event Action<bool> OpcUAStatusChanged;

        /// <summary>
        /// Every field used by RunSynchronisation is assigned before Start, because Start launches
        /// that work on another thread immediately. The two license flags decide whether glass and
        /// SDS nodes are built.
        /// </summary>
        public OpcUAServer(TagStore tagStore, SettingsBase settings, bool isGlassLicenced = false, bool isSDSLicensed = false)
        {
            _tagStore = tagStore;
            _opcUAPairConfiguration = new OpcUAPairConfiguration();
            IsGlassLicenced = isGlassLicenced;
            IsSDSLicensed = isSDSLicensed;
            _opcUANodeManager = new OpcUANodeManager(_opcUAPairConfiguration);
            _opcUASettings = settings.OpcUASettings;
            _settings = settings;
            Start();
        }

        public bool IsRunning { get; private set; }

        public List<OpcUAClientInformation> ListOpcUAClientInformation
        {
            get { return GetOpcUAClientInformation(); }
        }

        public bool IsGlassLicenced { get; }
        public bool IsSDSLicensed { get; }

        /// <summary>
        /// Reports 0 while no server exists, for example before the task has created it or after
        /// Stop.
        /// </summary>
        public int ActivePort => _opcServer?.Address?.Port ?? 0;

        /// <summary>
        /// Hooks ROI changes before adding nodes, then adds the device node and one ROI node per
        /// ROI. ToList makes a separate list, so the loop works on a fixed set of ROIs.
        /// </summary>
        private void RegisterDevice(DeviceConfiguration deviceConfiguration)
        {
            deviceConfiguration.RoiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
            _opcUANodeManager.AddDeviceNode(deviceConfiguration.DeviceName);
            var deviceRoiSnapshot = deviceConfiguration.RoiConfiguration.Rois.ToList();

            foreach (var roi in deviceRoiSnapshot)
            {
                _opcUANodeManager.AddRoiNode(roi);
            }
        }
        private void LoadUserDataTags()
        {
            var userDataConfig = _settings.UserDataConfiguration;
            // The handler is attached before the snapshot is taken, so later additions and
            // removals keep the nodes in step.
            userDataConfig.UserDataConfigurationChanged += UserDataConfig_UserDataConfigurationChanged;
            var userDataItemsSnapshot = userDataConfig.UserDataItems.ToList();
            foreach (var userDataItem in userDataItemsSnapshot)
            {
                _opcUANodeManager.AddUserDataTagsNode(userDataItem);
            }
        }

        /// <summary>
        /// Change types other than Add and Remove are ignored. Errors are logged and not rethrown
        /// into the settings event.
        /// </summary>
        private void UserDataConfig_UserDataConfigurationChanged(object? sender, UserDataConfigurationChangedEventArgs e)
        {
            try
            {
                if (e.UserDataChangeType == UserDataChangeType.Add)
                {
                    _opcUANodeManager.AddUserDataTagsNode(e.UserDataItem);
                }
                else if (e.UserDataChangeType == UserDataChangeType.Remove)
                {
                    _opcUANodeManager.RemoveUserDataTagsNode(e.UserDataItem);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in RoiConfigurationChangedEvent Handler", ex);
            }
        }

        /// <summary>
        /// Does nothing without the glass license or when no GlassFurnaceSettings instance is
        /// resolved. Otherwise the batch node is sized from the furnace's row and column counts.
        /// </summary>
        private void LoadGlassBatchTags()
        {
            if (IsGlassLicenced)
            {
                _furnaceSettings = ServiceLocator.Current.GetInstance<GlassFurnaceSettings>();
                if (_furnaceSettings != null)
                {
                    _opcUANodeManager.AddGlassBatchNode(_furnaceSettings.RowCount, _furnaceSettings.ColCount);
                }
            }
        }

        private void LoadSDSProcessorTags(string deviceName)
        {
            if (IsSDSLicensed)
            {
                _opcUANodeManager.AddSDSProcessNode(deviceName);
            }
        }

        private void DeRegisterDevice(DeviceConfiguration deviceConfiguration)
        {
            deviceConfiguration.RoiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
            _opcUANodeManager.RemoveDeviceNode(deviceConfiguration.DeviceName);
        }

        /// <summary>
        /// Disposes any earlier token source before replacing it. Passing the token to StartNew
        /// means the task does not start if cancellation comes first.
        /// </summary>
        private void Start()
        {
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;
            Task.Factory.StartNew(() => RunSynchronisation(cancellationToken), cancellationToken);
        }

        private void RunSynchronisation(CancellationToken cancellationToken)
        {
            try
            {
                var publishingUrl = $"opc.tcp://{_opcUASettings.IPAddress}:{_opcUASettings.PortNumber}/LandOpcUAServer";

                _opcServer = new OpcServer(publishingUrl, _opcUANodeManager);
                _opcServer.StateChanged += OpcServer_StateChanged;
                // The server starts before LoadOpcUANodes runs. The TagStore subscription comes
                // last, so no tag update is handled before the initial nodes are requested.
                _opcServer.Start();

                LoadOpcUANodes();

                _subscription = _tagStore.Subscribe(this);

                do
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // Each pass publishes only nodes whose value changed since their last
                    // ApplyChanges, using the server's system context.
                    var context = _opcServer.SystemContext;
                    foreach (var opcUAPair in _opcUAPairConfiguration.OpcUAPairsList)
                    {
                        var node = opcUAPair.IOpcNode as OpcDataVariableNode;
                        if (node.HasPendingChanges)
                        {
                            node.ApplyChanges(context);
                        }
                    }
                    // Waits up to 500 ms between passes. The wait returns early on cancellation,
                    // so Stop ends the loop without a full delay.
                    cancellationToken.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(500));
                }
                while (!cancellationToken.IsCancellationRequested);

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in RunSynchronisation", ex);
            }
            // Runs after a normal exit or after any exception in the loop, so the server is
            // stopped whenever the task ends; errors during shutdown are swallowed.
            try
            {
                IsRunning = false;
                var opcServer = Interlocked.Exchange(ref _opcServer, null);
                opcServer?.Stop();
                opcServer?.Dispose();
            }
            catch { }
        }

        private void LoadOpcUANodes()
        {
            var deviceSettings = _settings.DeviceSettings;
            // Subscribed before the devices are enumerated, so devices added later are registered
            // too.
            deviceSettings.DeviceConfigurationChanged += DeviceSettings_DeviceConfigurationChanged;
            foreach (var deviceConfiguration in deviceSettings.Devices)
            {
                RegisterDevice(deviceConfiguration);
            }
            //This is a workaround for 2.1.0.12724 release because of Resource ID change and Glass settings license changed in OPCUA.UASettings
            _settings.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;

            LoadUserDataTags();
            LoadGlassBatchTags();
            // SDS nodes are built only for the first configured device, and only if at least one
            // device exists.
            if (deviceSettings.Devices != null && deviceSettings.Devices.Count() > 0)
            {
                var firstDeviceConfig = deviceSettings.Devices?.First();
                LoadSDSProcessorTags(firstDeviceConfig.DeviceName);
            }
        }

        private List<OpcUAClientInformation> GetOpcUAClientInformation()
        {
            List<OpcUAClientInformation> clientInformations = new List<OpcUAClientInformation>();
            // The local copy guards against Stop clearing the field while sessions are read. With
            // no server, an empty list is returned.
            var opcServer = _opcServer;
            if (opcServer != null)
            {
                var sessions = opcServer.GetSessions().ToList();
                foreach (var session in sessions)
                {
                    OpcUAClientInformation clientInformation = new OpcUAClientInformation();
                    clientInformation.IsActive = session.IsActive;
                    clientInformation.Name = session.Name;
                    clientInformations.Add(clientInformation);
                }
            }
            return clientInformations;
        }

        //This is a workaround for 2.1.0.12724 release because of Resource ID change and Glass settings license changed in OPCUA.UASettings
        private void ApplicationSettings_SettingChanged(object? sender, SettingChangedEventArgs e)
        {
            // Only a GlassFurnaceSettings change reloads the glass batch nodes; other setting
            // names are ignored.
            if (e.SettingName == nameof(GlassFurnaceSettings))
            {
                LoadGlassBatchTags();
            }
        }

        private void DeviceSettings_DeviceConfigurationChanged(object? sender, DeviceConfigurationChangedEventArgs e)
        {
            // Changes to an existing device need no node changes, so only Add and Remove are acted
            // on.
            if (e.DeviceChangeType == DeviceChangeType.Change)
                return;
            try
            {
                if (e.DeviceChangeType == DeviceChangeType.Add)
                {
                    RegisterDevice(e.DeviceConfiguration);
                }
                else if (e.DeviceChangeType == DeviceChangeType.Remove)
                {
                    DeRegisterDevice(e.DeviceConfiguration);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in DeviceConfigurationChanged Handler", ex);
            }
        }

        private void RoiConfiguration_RoiConfigurationChanged(object? sender, RoiConfigurationChangedEventArgs e)
        {
            // Follows the same pattern as device changes: ROI edits are ignored, and each Add or
            // Remove adds or removes one ROI node.
            if (e.RoiChangeType == RoiChangeType.Change)
            {
                return;
            }

            try
            {
                if (e.RoiChangeType == RoiChangeType.Add)
                {
                    _opcUANodeManager.AddRoiNode(e.Roi);
                }
                else if (e.RoiChangeType == RoiChangeType.Remove)
                {
                    _opcUANodeManager.RemoveRoiNode(e.Roi);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in RoiConfigurationChangedEvent Handler", ex);
            }
        }


        private void OpcServer_StateChanged(object? sender, OpcServerStateChangedEventArgs e)
        {
            try
            {
                // States other than Running and Failed leave IsRunning unchanged, but the event is
                // still raised with the current value.
                if (e.NewState == OpcServerState.Running)
                {
                    IsRunning = true;
                }
                else if (e.NewState == OpcServerState.Failed)
                {
                    IsRunning = false;
                }
                OnOpcUAStatusChanged(IsRunning);
            }

            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in OpcServerStateChanged Handler", ex);
            }
        }

        private void OnOpcUAStatusChanged(bool isOpcStatus)
        {
            OpcUAStatusChanged?.Invoke(isOpcStatus);
        }
        /// <summary>
        /// Can run alongside the background task's own cleanup, and Interlocked.Exchange ensures
        /// the server is stopped and disposed once. The handler is removed first so that stopping
        /// does not report status through OpcServer_StateChanged.
        /// </summary>
        public void Stop()
        {
            _cancellationTokenSource?.Cancel();
            IsRunning = false;
            var opcServer = Interlocked.Exchange(ref _opcServer, null);
            if (opcServer != null)
            {
                opcServer.StateChanged -= OpcServer_StateChanged;
                opcServer.Stop();
                opcServer.Dispose();
            }
        }

        public void OnNext(Tag value)
        {
            try
            {
                // Compares each node's Tag, cast to TagId, with the incoming tag's Id. One tag can
                // feed several nodes, and each match is written in turn.
                var filteredPairs = _opcUAPairConfiguration.OpcUAPairsList?.Where(p => p != null && (p.IOpcNode.Tag as TagId) == value.Id);
                if (filteredPairs != null)
                {
                    foreach (var opcPair in filteredPairs)
                    {
                        SetNodeValue(value, opcPair);
                    }
                }
            }

            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in updating the OPC nodes in OnNext", ex);
            }
        }

        private void SetNodeValue(Tag tag, OpcUAPair opcPair)
        {
            lock (_syncObj)
            {
                // The value type follows the node's DataType: for example, the SDS TapNumber node
                // is Int32, so it receives GetValue<int>(). Nodes of any other data type are left
                // unchanged. The new value is published by the RunSynchronisation loop.
                var node = opcPair.IOpcNode as OpcDataVariableNode;

                if (node.DataType == OpcDataType.Double)
                    node.Value = tag.GetValue<double>();

                else if (node.DataType == OpcDataType.Int32)
                    node.Value = tag.GetValue<int>();

                else if (node.DataType == OpcDataType.Boolean)
                    node.Value = tag.GetValue<bool>();

                else if (node.DataType == OpcDataType.String)
                    node.Value = tag.GetValue<string>();
            }
        }

        /// <summary>
        /// Completion and errors from the tag store are ignored; the subscription lasts until
        /// Dispose.
        /// </summary>
        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _isDisposed makes repeated calls do nothing. Managed cleanup first unsubscribes from the
        /// TagStore so no more updates arrive. It then detaches the settings handlers and removes
        /// each device's node and ROI handler.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            if (isDisposing)
            {
                _subscription?.Dispose();
                _subscription = null;

                var deviceSettings = _settings.DeviceSettings;
                _settings.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;
                deviceSettings.DeviceConfigurationChanged -= DeviceSettings_DeviceConfigurationChanged;
                foreach (var deviceConfiguration in deviceSettings.Devices)
                {
                    DeRegisterDevice(deviceConfiguration);
                }
            }
        }
    }
}
