/*
 * Runs a background loop that moves values between tags in the TagStore and the channels of I/O
 * modules and a Modbus interface, with IOPair objects as the shared buffer between the two sides.
 * Each cycle copies output tag values into pairs, pushes them to modules grouped by the underscore
 * count of their interface id or to Modbus, reads inputs back into the pairs, and then writes
 * input pair values into their tags. SetModbus and SetPairs must be called while the loop is
 * stopped, and SetPairs must run after the module manager lists its modules, because the output
 * buffers and error flags are built from that list. A separate watchdog timer toggles watchdog
 * pairs, so pair fields are written under a shared lock. Start launches the loop, Stop cancels it,
 * and the loop tears down the Modbus interface when it exits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Devices.IOModules;
using DalneTec.Devices.IOModules.Beckhoff;
using DalneTec.Modbus;
using DalneTec.Tags;

namespace DalneTec.Devices.Api.IO
{
    public class IOServer : IDisposable
    {
        /// <summary>
        /// Only stores the collaborators and creates empty buffers; no module is contacted and no
        /// pair exists until SetPairs is called.
        /// </summary>
        public IOServer(TagStore tagStore, ModuleManager moduleManager)
        {
            _tagStore = tagStore;
            _moduleManager = moduleManager;
            _pairs = new List<IOPair>();
            _syncObj = new object();

            _digitalOutputMap = new Dictionary<string, bool[]>();
            _analogueOutputMap = new Dictionary<string, double[]>();
            _moduleErrorMap = new Dictionary<string, bool?>();

            // Start reads this once when it creates the timer, so a later change applies only from
            // the next Start.
            WatchdogInterval = TimeSpan.FromSeconds(5);
        }

        private readonly TagStore _tagStore;
        private readonly ModuleManager _moduleManager;
        /// <summary>
        /// Null until SetModbus is called; UpdateModbus skips Modbus work while it is null, and the
        /// loop's cleanup tears down whatever interface is set here when it exits.
        /// </summary>
        private IModbusSynchronisation _modbus;

        /// <summary>
        /// Shared by the loop task and the watchdog timer callback; the list is replaced only
        /// through SetPairs while the loop is stopped, and pair fields are written under _syncObj.
        /// </summary>
        private readonly List<IOPair> _pairs;

        /// <summary>
        /// Guards writes to pair values, which both the loop task and the timer thread make.
        /// </summary>
        private readonly object _syncObj;
        /// <summary>
        /// Per module id, the full array of digital output states sent in one call, with one slot
        /// per DO channel; only modules that have digital output pairs get an entry, and channels
        /// with no pair stay false.
        /// </summary>
        private readonly Dictionary<string, bool[]> _digitalOutputMap;
        /// <summary>
        /// Per module id, one slot per AO channel; a slot left at 0 is replaced by the module's AO
        /// range minimum when the array is sent.
        /// </summary>
        private readonly Dictionary<string, double[]> _analogueOutputMap;
        /// <summary>
        /// Per interface id: null means not yet known, true means the last module call failed or
        /// warned, false means it succeeded. CheckConnections reconnects ids whose value is null or
        /// true and then resets every entry to null.
        /// </summary>
        private readonly Dictionary<string, bool?> _moduleErrorMap;

        /// <summary>
        /// Created only by Start, and only when a watchdog pair exists.
        /// </summary>
        private Timer _watchdogTimer;
        private CancellationTokenSource _cancellationSource;
        /// <summary>
        /// Kept so a later Start can wait for the previous loop to finish.
        /// </summary>
        private Task _synchronisationTask;

        /// <summary>
        /// Raised at the end of each cycle on a separate pool task, so handlers don't hold up the
        /// loop and may overlap with the next cycle.
        /// </summary>
        public event EventHandler SynchronisationComplete;

        public event Action ModuleManagerChanged;

        public ModuleManager ModuleManager => _moduleManager;

        public IModbusSynchronisation Modbus => _modbus;

        /// <summary>
        /// Set true by the loop task when it begins and false during its cleanup, not by Start or
        /// Stop directly; right after Start returns it may still be false.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Read separately before each hardware stage; when true, the Moxa and Beckhoff stages only
        /// move values within the pairs and contact no module. Modbus is exchanged in both modes.
        /// </summary>
        public bool IsTestMode { get; set; }

        /// <summary>
        /// Wraps the live list, so the wrapper shows later SetPairs changes, and callers can still
        /// change the values held by the pairs.
        /// </summary>
        public ReadOnlyCollection<IOPair> Pairs => new ReadOnlyCollection<IOPair>(_pairs);

        /// <summary>
        /// Raised on the loop thread after each Modbus pass that completes without an exception.
        /// </summary>
        public event Action ModbusStatusChanged;

        public TimeSpan WatchdogInterval { get; set; }


        /// <summary>
        /// Looks only at input pairs, so a tag bound only to an output pair returns false; the
        /// comparison uses TagId's == operator.
        /// </summary>
        public bool CheckIfTagIsBindedToIOPair(TagId tagId)
        {
            var updateIoPairs = _pairs.Where(p => p.Direction == Direction.Input).ToArray();
            foreach(var ioPair in updateIoPairs)
            {
                if(tagId==ioPair.TagId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns nothing; it only raises ModuleManagerChanged, and subscribers get the manager
        /// from the ModuleManager property.
        /// </summary>
        public void GetModuleManager()
        {
            OnModuleManagerChanged();
        }

        /// <summary>
        /// Starts the loop on a new task with a new cancellation token, plus a watchdog timer when
        /// the current pairs include a watchdog pair, so SetPairs must come first.
        /// </summary>
        public void Start()
        {
            // Lets a stopped server be started again with a fresh token, once the previous loop
            // has finished.
            if (_synchronisationTask != null && _cancellationSource != null && _cancellationSource.IsCancellationRequested)
            {
                // Blocks until the old loop has run its cleanup, which can include a Modbus server
                // teardown of about five seconds, before its token source is disposed below.
                Task.WaitAny(_synchronisationTask);
            }
            _cancellationSource?.Dispose();
            _cancellationSource = new CancellationTokenSource();
            var cancellationToken = _cancellationSource.Token;

            // The first tick comes after one WatchdogInterval and then one every interval; with
            // the default of 5 s, watchdog pairs toggle at 5 s, 10 s, 15 s and so on.
            if (GetWatchdogTimerPairs().Any())
            {
                _watchdogTimer = new Timer(OnWatchdogTimer, null, WatchdogInterval, WatchdogInterval);
            }

            // The token is passed to StartNew as well, so if Stop runs before the task is
            // scheduled the task never runs and IsRunning stays false.
            _synchronisationTask = Task.Factory.StartNew(()=>RunSynchronisation(cancellationToken), cancellationToken);
        }  

        /// <summary>
        /// Disposes the watchdog first so no more toggles happen, then requests cancellation; the
        /// loop exits at its next cancellation check or as soon as its 100 ms wait is signalled.
        /// Stop returns without waiting, so IsRunning can stay true for a moment.
        /// </summary>
        public void Stop()
        {
            _watchdogTimer?.Dispose();
            _watchdogTimer = null;
            _cancellationSource.Cancel();
        }

        public void SetModbus(IModbusSynchronisation modbus)
        {
            // Rejected while running because the loop reads _modbus on every cycle and tears it
            // down on exit.
            if (IsRunning)
            {
                throw new InvalidOperationException("The Modbus interface cannot be set while the server is running.");
            }

            _modbus = modbus;
        }

        /// <summary>
        /// Replaces all pairs, then rebuilds the output buffers and the error map from the module
        /// manager's current modules.
        /// </summary>
        public void SetPairs(IEnumerable<IOPair> pairs)
        {
            if (IsRunning)
            {
                throw new InvalidOperationException("Pairs cannot be set while the server is running.");
            }

            // Any exception is logged and not rethrown, so callers are not told of a failure.
            try
            {
                _pairs.Clear();
                _pairs.AddRange(pairs);

                _digitalOutputMap.Clear();
                _analogueOutputMap.Clear();
                foreach (var module in _moduleManager.Modules)
                {
                    // A buffer is created only for a module with DO channels and at least one
                    // digital output pair on it; e.g. a module with 8 DOs and one output pair on
                    // channel 3 gets bool[8], of which only slot 3 is driven.
                    if (module.DOCount > 0 && _pairs.Any(p => p.Direction == Direction.Output && p.DataType == DataType.Digital && p.InterfaceId == module.UniqueId))
                    {
                        _digitalOutputMap.Add(module.UniqueId, new bool[module.DOCount]);
                    }

                    // Same rule for analogue outputs, sized by AOCount.
                    if (module.AOCount > 0 && _pairs.Any(p => p.Direction == Direction.Output && p.DataType == DataType.Analogue && p.InterfaceId == module.UniqueId))
                    {
                        _analogueOutputMap.Add(module.UniqueId, new double[module.AOCount]);
                    }
                }

                ResetErrorMap();
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Unable to set input/output pairs", e, "SetPairs");
            }
        }

        /// <summary>
        /// Gives every interface id used by a pair the unknown (null) state, which CheckConnections
        /// treats as needing a connection check; an id used by several pairs appears once.
        /// </summary>
        private void ResetErrorMap()
        {
            _moduleErrorMap.Clear();

            foreach (var id in _pairs.Select(p => p.InterfaceId).Distinct())
            {
                _moduleErrorMap.Add(id, null);
            }
        }

        private void OnModuleManagerChanged()
        {
            ModuleManagerChanged?.Invoke();
        }

        private void OnModbusStatusChanged()
        {
            ModbusStatusChanged?.Invoke();
        }

        /// <summary>
        /// Runs on a timer pool thread, concurrently with the loop. While the module manager is
        /// initialised and every module is connected, each watchdog pair flips on every tick;
        /// otherwise each one is held false.
        /// </summary>
        private void OnWatchdogTimer(object state)
        {
            foreach (var pair in GetWatchdogTimerPairs())
            {
                lock (_syncObj)
                {
                    if (IsInputOutputOk())
                    {
                        pair.DigitalTagValue = !pair.DigitalTagValue;
                    }
                    else
                    {
                        pair.DigitalTagValue = false;
                    }
                }
            }
        }

        /// <summary>
        /// True only when the manager is initialised and every module reports connected, including
        /// modules with no pairs; with no modules it is true once initialised.
        /// </summary>
        private bool IsInputOutputOk()
        {
            if (!_moduleManager.IsInitialised)
            {
                return false;
            }

            foreach (var module in _moduleManager.Modules)
            {
                if (!module.IsConnected)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Loop run on the task from Start. Each pass updates uptime, copies output tags into
        /// pairs, checks connections every 10 s, runs the Moxa, Beckhoff and Modbus stages, copies
        /// input pairs into tags and then waits 100 ms. Cancellation is checked between stages, so
        /// Stop can end a cycle between two hardware stages, before inputs reach tags.
        /// </summary>
        private void RunSynchronisation(CancellationToken cancellationToken)
        {
            IsRunning = true;

            // MinValue makes the first pass check connections straight away.
            var lastConnectionCheckTime = DateTime.MinValue;
            var connectionCheckInterval = TimeSpan.FromSeconds(10);

            // The uptime tag is added to the store on every run of the loop.
            var id = TagId.TagIdFromString("Application", "UptimeIOSrvc");
            var uptimeTag = new Tag(id, "IO Service System Uptime", typeof(int), 0, 0, 100, TagState.Good, TagAccess.Read, TagUserLevel.Admin, TagStatus.StatusTag, false, false);
            _tagStore.AddTag(uptimeTag);
            // Uptime counts whole seconds since this loop began, so a restart resets it; e.g.
            // 65,400 ms elapsed gives 65.
            var sw = Stopwatch.StartNew();


            while (true)
            {
                // update uptime tag
                _tagStore.UpdateTag(id, (int)(sw.ElapsedMilliseconds / 1000));

                // update the outputs from the tags
                foreach (var outputPair in _pairs.Where(p=>p.Direction==Direction.Output))
                {
                    // Output pairs whose tag isn't in the store keep their previous value.
                    var tag = _tagStore.GetTag(outputPair.TagId);
                    if (tag != null)
                    {
                        SetPairValue(tag,outputPair);
                    }
                }

                // The check runs on the first pass that starts more than 10 s after the previous
                // check ended, using local clock time.
                if (DateTime.Now > lastConnectionCheckTime + connectionCheckInterval)
                {
                    CheckConnections();
                    lastConnectionCheckTime = DateTime.Now;
                }

                // Tested after the connection check and after each stage, because each of them can
                // block on module or network I/O.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // IsTestMode is read separately for each stage, so a change mid-cycle can send one
                // stage to the hardware and the next one to test mode.
                if (!IsTestMode)
                {
                    UpdateMoxaModules();
                }
                else
                {
                    UpdateMoxaModulesTest();
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                if (!IsTestMode)
                {
                    UpdateBeckhoffModules();
                }
                else
                {
                    UpdateBeckhoffModulesTest();
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Runs in both normal and test mode.
                UpdateModbus();

                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // update the tags from the input channels
                try
                {
                    // Every digital input tag is set and notified on each cycle, whether or not
                    // its value changed.
                    foreach (var inputPair in _pairs.Where(p => p.Direction == Direction.Input && p.DataType == DataType.Digital))
                    {
                        var tag = _tagStore.GetTag(inputPair.TagId);
                        if (tag != null)
                        {
                            tag.SetValue(inputPair.DigitalTagValue);
                            _tagStore.NotifyTagChanged(tag);
                        }
                    }

                    foreach (var inputPair in _pairs.Where(p => p.Direction == Direction.Input && p.DataType == DataType.Analogue))
                    {
                        var tag = _tagStore.GetTag(inputPair.TagId);
                        if (tag != null)
                        {
                            // Numeric tags get the plain double; TimedDouble tags get it wrapped
                            // with the current time and the tag's DataContext. Tags of any other
                            // type keep their value but are still notified.
                            if (tag.DataType.IsNumeric())
                            {
                                tag.SetValue(inputPair.AnalogueTagValue);
                            }
                            else if (tag.DataType == typeof(TimedDouble))
                            {
                                tag.SetValue(new TimedDouble(inputPair.AnalogueTagValue, DateTime.Now, true, tag.DataContext));
                            }
                            _tagStore.NotifyTagChanged(tag);
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorLogService.Error(GetType(), "Unable to update the input pairs", e, "RunSynchronisation");
                }

                // Handlers run on a pool task so they don't delay this loop; a slow handler may
                // still be running when the next cycle raises the event again.
                if (SynchronisationComplete != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        SynchronisationComplete(this, System.EventArgs.Empty);
                    });
                }

                // Waits 100 ms but returns at once when the token is cancelled, so Stop takes
                // effect without waiting out the delay.
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(100));
            }

            // cleanup
            try
            {
                // Cleared before the Modbus teardown, so SetModbus and SetPairs are accepted again
                // from this point; the teardown keeps to the interface this loop used.
                var modbus = _modbus;
                IsRunning = false;
                if (modbus != null)
                {
                    switch (modbus.ModbusType)
                    {
                        case ModbusType.Client:
                            var client = modbus as ModbusClient;
                            client?.Disconnect();
                            client?.Dispose();
                            break;
                        case ModbusType.Server:
                            var server = modbus as ModbusServer;
                            if (server != null)
                            {
                                // After ShutDown this loop keeps polling for five seconds from
                                // this point, sleeping 100 ms per pass whenever the state is not
                                // Connected, and then the server is disposed.
                                server.ShutDown();
                                var time = DateTime.Now;
                                while (DateTime.Now < time + TimeSpan.FromSeconds(5))
                                {
                                    if (server.State != ServerState.Connected)
                                    {
                                        Thread.Sleep(100);
                                    }
                                }
                                server.Dispose();
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Teardown errors are only logged; IsRunning has already been cleared by then.
                ErrorLogService.Error(GetType(), "Unable to update modbus server", e, "RunSynchronisation");
            }
        }

        /// <summary>
        /// Runs on the loop thread about every 10 s. It takes modules whose error flag is unknown
        /// or set, plus every module with no pair, reconnects those that fail their health check or
        /// aren't connected, and resets the error map to unknown; modules that pass a stage before
        /// the next check are marked false and skipped then.
        /// </summary>
        private void CheckConnections()
        {
            var moduleIdsToConnect = new List<string>();
            moduleIdsToConnect.AddRange(_moduleErrorMap.Where(p => p.Value == null || p.Value.Value).Select(p => p.Key));
            moduleIdsToConnect.AddRange(_moduleManager.Modules.Where(m => _pairs.All(p => p.InterfaceId != m.UniqueId)).Select(m => m.UniqueId)); //Always try to connect the module even if there are no pairs for the module

            foreach (var id in moduleIdsToConnect)
            {
                // Ids in the error map with no matching module are skipped.
                var module = _moduleManager.Modules.FirstOrDefault(m => m.UniqueId == id);
                if (module != null)
                {
                    // Among Beckhoff modules only the CX9001 is checked and connected; all
                    // two-underscore pairs are exchanged through it in UpdateBeckhoffModules.
                    if (module is BeckhoffModuleBase && !(module is CX9001))
                    {
                        continue;
                    }

                    // Retreive the connection status from existing connection
                    if (module.IsConnected)
                    {
                        // The read and write status flags are copied from the check whether or not
                        // it passes.
                        var connectionStatus = module.CheckConnection();
                        module.IsReadStatus = connectionStatus.IsReadStatus;
                        module.IsWriteStatus = connectionStatus.IsWriteStatus;

                        if (connectionStatus.Failed || !connectionStatus.Value)
                        {
                            // A failed check drops the connection, so the block below reconnects
                            // in the same call after a 250 ms pause.
                            module.Disconnect();
                            Thread.Sleep(250);
                        }
                    }

                    if (!module.IsConnected)
                    {
                        var error = module.Connect();
                        if (error.Failed)
                        {
                            // Connection errors go through the throttled LogError, so a module
                            // that stays offline logs at most once per three minutes.
                            LogError(error.FullDescription);
                        }
                        else if (module.CanSetAORange && module.AOCount > 0)
                        {
                            // The AO range comes from application settings matched on IP address
                            // against module.Address; a module without settings keeps its current
                            // range. This runs only right after a successful connect.
                            var settings = ServiceLocator.Current.GetInstance<SettingsBase>().IOManagerSettings.Modules.FirstOrDefault(p => p.IPAddress == module.Address);
                            if (settings != null)
                            {
                                module.SetAnalogueOutputRange(IORunner.CreateRange(settings.AnalogueIoRange));
                            }
                        }
                    }
                }
            }

            ResetErrorMap();
            // Raised on every check, so subscribers see fresh connection states about every 10 s.
            OnModuleManagerChanged();
        }

        /// <summary>
        /// Throttled through static fields shared by all IOServer instances: at most one message
        /// every three minutes, and messages in between are dropped, not queued.
        /// </summary>
        private void LogError(string message)
        {
            if (DateTime.UtcNow - _lastLogTime > _logInterval)
            {
                _lastLogTime = DateTime.UtcNow;
                ErrorLogService.Error(GetType(), message, "LogError");
            }
        }

        /// <summary>
        /// Handles pairs whose interface id contains exactly one underscore, in the order digital
        /// outputs, analogue outputs, digital inputs, analogue inputs. Each module call sets that
        /// module's error flag true on failure or warning and false on success, and logs only when
        /// the module was connected before the call, so an offline module doesn't log every cycle.
        /// </summary>
        private void UpdateMoxaModules()
        {
            try
            {
                var ioPairs = _pairs.Where(p => p.InterfaceId.Count(c => c == '_') == 1).ToArray();
                if (ioPairs.Length == 0)
                {
                    return;
                }

                // update the outputs
                var outputs = ioPairs.Where(p => p.Direction == Direction.Output && p.DataType == DataType.Digital).ToArray();
                foreach (var ioPair in outputs)
                {
                    var value = ioPair.DigitalInvert ? !ioPair.DigitalTagValue : ioPair.DigitalTagValue;
                    // Slots keep their values between cycles, so the array sent holds the latest
                    // value of every paired channel on the module. If the module got no buffer
                    // when SetPairs ran, this lookup throws and the catch below ends the stage for
                    // this cycle.
                    _digitalOutputMap[ioPair.InterfaceId][ioPair.ChannelId] = value;
                    lock (_syncObj)
                    {
                        ioPair.DigitalExternalValue = value;
                    }
                }

                // One SetDigitalOutputs call per module, sending its full buffer.
                foreach (var id in outputs.Select(p => p.InterfaceId).Distinct())
                {
                    var module = _moduleManager.GetModule(id);
                    if (module == null)
                    {
                        ErrorLogService.Error(GetType(), "Unable to find module with id '" + id + "'", "UpdateMoxaModules");
                        continue;
                    }

                    var connected = module.IsConnected;
                    var error = module.SetDigitalOutputs(_digitalOutputMap[id], true);
                    if (error.Failed || error.Warning)
                    {
                        _moduleErrorMap[id] = true;
                        if (connected)
                        {
                            if (error.Failed)
                            {
                                ErrorLogService.Error(GetType(), error.FullDescription, "UpdateMoxaModules");
                            }
                            else
                            {
                                ErrorLogService.Warn(GetType(), error.FullDescription, "UpdateMoxaModules");
                            }
                        }
                    }
                    else
                    {
                        _moduleErrorMap[id] = false;
                    }
                }


                outputs = ioPairs.Where(p => p.Direction == Direction.Output && p.DataType == DataType.Analogue).ToArray();
                foreach (var ioPair in outputs)
                {
                    var module = _moduleManager.GetModule(ioPair.InterfaceId);
                    if (module == null)
                    {
                        ErrorLogService.Error(GetType(), "Unable to find module with id '" + ioPair.InterfaceId + "'", "UpdateMoxaModules");
                        continue;
                    }

                    lock (_syncObj)
                    {
                        // The value stored in the buffer is the pair's AnalogueExternalValue after
                        // UpdateExternalValue has run with the module's AO range.
                        ioPair.UpdateExternalValue(module.AORange);

                        _analogueOutputMap[ioPair.InterfaceId][ioPair.ChannelId] = ioPair.AnalogueExternalValue;
                    }
                }

                foreach (var id in outputs.Select(p => p.InterfaceId).Distinct())
                {
                    var module = _moduleManager.GetModule(id);
                    if (module == null)
                    {
                        ErrorLogService.Error(GetType(), "Unable to find module with id '" + id + "'", "UpdateMoxaModules");
                        continue;
                    }

                    // Builds a fresh array sized by AOCount and replaces each 0 with the range
                    // minimum; e.g. with AOCount 4, a minimum of 4 and buffer {0, 12, 0, 20}, the
                    // module receives {4, 12, 4, 20}. Channels without a pair hold 0 and so get
                    // the minimum too.
                    var value = new double[module.AOCount];
                    for (var i = 0; i < module.AOCount; i++)
                    {
                        var v = _analogueOutputMap[id][i];
                        if (v == 0)
                        {
                            v = module.AORange.Minimum;
                        }

                        value[i] = v;
                    }

                    var connected = module.IsConnected;
                    var error = module.SetAnalogueOutputs(value);
                    if (error.Failed || error.Warning)
                    {
                        _moduleErrorMap[id] = true;
                        if (connected)
                        {
                            if (error.Failed)
                            {
                                ErrorLogService.Error(GetType(), error.FullDescription, "UpdateMoxaModules");
                            }
                            else
                            {
                                ErrorLogService.Warn(GetType(), error.FullDescription, "UpdateMoxaModules");
                            }
                        }
                    }
                    else
                    {
                        _moduleErrorMap[id] = false;
                    }
                }

                // update the inputs
                var inputs = ioPairs.Where(p => p.Direction == Direction.Input && p.DataType == DataType.Digital).ToArray();
                foreach (var id in inputs.Select(p => p.InterfaceId).Distinct().ToArray())
                {
                    var module = _moduleManager.GetModule(id);
                    if (module == null)
                    {
                        ErrorLogService.Error(GetType(), "Unable to find module with id '" + id + "'", "UpdateMoxaModules");
                        continue;
                    }

                    var connected = module.IsConnected;
                    // Reads all digital inputs in one call, and d.Value is indexed by each pair's
                    // ChannelId; on failure or warning the pairs keep their last values.
                    var d = module.GetDigitalInputs();
                    if (d.Failed || d.Warning)
                    {
                        _moduleErrorMap[id] = true;
                        if (connected)
                        {
                            if (d.Failed)
                            {
                                ErrorLogService.Error(GetType(), d.FullDescription, "UpdateMoxaModules");
                            }
                            else
                            {
                                ErrorLogService.Warn(GetType(), d.FullDescription, "UpdateMoxaModules");
                            }
                        }
                    }
                    else
                    {
                        _moduleErrorMap[id] = false;

                        foreach (var inputPair in inputs.Where(p => p.InterfaceId == id))
                        {
                            lock (_syncObj)
                            {
                                var value = d.Value[inputPair.ChannelId];
                                inputPair.DigitalExternalValue = value;
                                // DigitalExternalValue keeps the raw state, while DigitalTagValue
                                // applies DigitalInvert and is what the loop later writes to the
                                // tag.
                                inputPair.DigitalTagValue = inputPair.DigitalInvert ? !value : value;

                            }
                        }
                    }
                }

                inputs = ioPairs.Where(p => p.Direction == Direction.Input && p.DataType == DataType.Analogue).ToArray();
                foreach (var id in inputs.Select(p => p.InterfaceId).Distinct().ToArray())
                {
                    var module = _moduleManager.GetModule(id);
                    if (module == null)
                    {
                        ErrorLogService.Error(GetType(), "Unable to find module with id '" + id + "'", "UpdateMoxaModules");
                        continue;
                    }

                    var connected = module.IsConnected;
                    var d = module.GetAnalogueInputs();
                    if (d.Failed || d.Warning)
                    {
                        _moduleErrorMap[id] = true;
                        if (connected)
                        {
                            if (d.Failed)
                            {
                                ErrorLogService.Error(GetType(), d.FullDescription, "UpdateMoxaModules");
                            }
                            else
                            {
                                ErrorLogService.Warn(GetType(), d.FullDescription, "UpdateMoxaModules");
                            }
                        }
                    }
                    else
                    {
                        _moduleErrorMap[id] = false;
                        foreach (var inputPair in inputs.Where(p => p.InterfaceId == id))
                        {
                            // The raw reading is stored first, then UpdateTagValue is given the
                            // module's AI range to derive the tag value.
                            inputPair.AnalogueExternalValue = d.Value[inputPair.ChannelId];
                            lock (_syncObj)
                            {
                                inputPair.UpdateTagValue(module.AIRange);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Unable to synchronise MOXA modules", e, "UpdateMoxaModules");
            }
        }

        /// <summary>
        /// Test-mode counterpart for the same pairs, with no module read or written. Outputs copy
        /// tag values into external values, and inputs derive tag values from whatever external
        /// values the pairs already hold; modules are looked up only for their ranges, and error
        /// flags are left alone.
        /// </summary>
        private void UpdateMoxaModulesTest()
        {
            try
            {
                var ioPairs = _pairs.Where(p => p.InterfaceId.Count(c => c == '_') == 1).ToArray();
                if (ioPairs.Length == 0)
                {
                    return;
                }

                // update the outputs
                var outputs = ioPairs.Where(p => p.Direction == Direction.Output && p.DataType == DataType.Digital).ToArray();
                foreach (var ioPair in outputs)
                {
                    lock(_syncObj)
                    {
                        ioPair.DigitalExternalValue = ioPair.DigitalInvert ? !ioPair.DigitalTagValue : ioPair.DigitalTagValue;
                    }
                }

                outputs = ioPairs.Where(p => p.Direction == Direction.Output && p.DataType == DataType.Analogue).ToArray();
                foreach (var ioPair in outputs)
                {
                    var module = _moduleManager.GetModule(ioPair.InterfaceId);
                    if (module == null)
                    {
                        ErrorLogService.Error(GetType(), "Unable to find module with id '" + ioPair.InterfaceId + "'", "UpdateMoxaModulesTest");
                        continue;
                    }

                    lock (_syncObj)
                    {
                        ioPair.UpdateExternalValue(module.AORange);
                    }
                }

                // update the inputs
                var inputs = ioPairs.Where(p => p.Direction == Direction.Input && p.DataType == DataType.Digital).ToArray();
                foreach (var ioPair in inputs)
                {
                    lock (_syncObj)
                    {
                        ioPair.DigitalTagValue = ioPair.DigitalInvert ? !ioPair.DigitalExternalValue : ioPair.DigitalExternalValue;
                    }
                }

                inputs = ioPairs.Where(p => p.Direction == Direction.Input && p.DataType == DataType.Analogue).ToArray();
                foreach (var ioPair in inputs)
                {
                    var module = _moduleManager.GetModule(ioPair.InterfaceId);
                    if (module == null)
                    {
                        ErrorLogService.Error(GetType(), "Unable to find module with id '" + ioPair.InterfaceId + "'", "UpdateMoxaModulesTest");
                        continue;
                    }

                    lock (_syncObj)
                    {
                        ioPair.UpdateTagValue(module.AIRange);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Unable to synchronise MOXA modules in test mode", e, "UpdateMoxaModulesTest");
            }
        }

        /// <summary>
        /// Handles pairs whose interface id contains exactly two underscores. All of them go
        /// through one InputOutput exchange on the first CX9001 in the module manager, using fixed
        /// 16-slot arrays indexed by channel id, whichever module a pair names.
        /// </summary>
        private void UpdateBeckhoffModules()
        {
            try
            {
                var ioPairs = _pairs.Where(p => p.InterfaceId.Count(c => c == '_') == 2).ToArray();
                if (ioPairs.Length == 0)
                {
                    return;
                }

                // Slots without a pair are sent as 0.
                var digitalOutputs = new short[16];
                var outputs = ioPairs.Where(p => p.Direction == Direction.Output && p.DataType == DataType.Digital).ToArray();
                foreach (var ioPair in outputs)
                {
                    var value = ioPair.DigitalInvert ? !ioPair.DigitalTagValue : ioPair.DigitalTagValue;
                    digitalOutputs[ioPair.ChannelId] = (short)(value ? 1 : 0);
                    lock (_syncObj)
                    {
                        ioPair.DigitalExternalValue = value;
                    }
                }

                var analogueOutputs = new short[16];
                outputs = ioPairs.Where(p => p.Direction == Direction.Output && p.DataType == DataType.Analogue).ToArray();
                foreach (var ioPair in outputs)
                {
                    var module = _moduleManager.GetModule(ioPair.InterfaceId);
                    if (module == null)
                    {
                        ErrorLogService.Error(GetType(), "Unable to find module with id '" + ioPair.InterfaceId + "'", "UpdateBeckhoffModules");
                        continue;
                    }

                    lock (_syncObj)
                    {
                        ioPair.UpdateExternalValue(module.AORange);
                    }

                    // Scales the external value from a 0 to 20 span onto the short range and
                    // clamps it; e.g. 10.0 gives 32767 × 10 / 20 = 16383.5, which Math.Round
                    // rounds to even, giving 16384, while −1 clamps to 0 and 25 clamps to 32767.
                    var v = (int)Math.Round((((double)short.MaxValue) * ioPair.AnalogueExternalValue / 20.0));
                    v = Math.Max(v, 0);
                    v = Math.Min(v, short.MaxValue);

                    analogueOutputs[ioPair.ChannelId] = (short)v;
                }

                // Without a CX9001 the outputs are computed and external values updated, but
                // nothing is exchanged and inputs keep their last values.
                var cx9001 = _moduleManager.Modules.FirstOrDefault(m => m is CX9001) as CX9001;
                if (cx9001 == null)
                {
                    return;
                }

                // A failed exchange is logged on every cycle without throttling, and inputs are
                // not updated.
                if (!cx9001.Communications.InputOutput(analogueOutputs, digitalOutputs, out var analogueInputs, out var digitalInputs))
                {
                    _moduleErrorMap[cx9001.UniqueId] = true;
                    ErrorLogService.Error(GetType(), cx9001.Communications.LastError, "UpdateBeckhoffModules");
                    return;
                }
                _moduleErrorMap[cx9001.UniqueId] = false;

                // update the inputs
                var inputs = ioPairs.Where(p => p.Direction == Direction.Input && p.DataType == DataType.Digital).ToArray();
                foreach (var id in inputs.Select(p => p.InterfaceId).Distinct().ToArray())
                {
                    foreach (var inputPair in inputs.Where(p => p.InterfaceId == id))
                    {
                        lock (_syncObj)
                        {
                            // Any nonzero word reads as on.
                            var value = digitalInputs[inputPair.ChannelId] != 0;
                            inputPair.DigitalExternalValue = value;
                            inputPair.DigitalTagValue = inputPair.DigitalInvert ? !value : value;
                        }
                    }
                }

                inputs = ioPairs.Where(p => p.Direction == Direction.Input && p.DataType == DataType.Analogue).ToArray();
                foreach (var id in inputs.Select(p => p.InterfaceId).Distinct().ToArray())
                {
                    // Only the module's AI range is used; the readings come from the shared
                    // exchange.
                    var module = _moduleManager.GetModule(id) as BeckhoffModuleBase;
                    if (module == null)
                    {
                        ErrorLogService.Error(GetType(), "Unable to find module with id '" + id + "'", "UpdateBeckhoffModules");
                        continue;
                    }

                    foreach (var inputPair in inputs.Where(p => p.InterfaceId == id))
                    {
                        var iValue = analogueInputs[inputPair.ChannelId];
                        // Inverse of the output scaling; e.g. 16384 gives 20 × 16384 / 32767 ≈
                        // 10.0006, and a negative word gives a negative value because no clamp is
                        // applied here.
                        var doubleValue = (20.0 * iValue) / ((double)short.MaxValue);
                        inputPair.AnalogueExternalValue = doubleValue;
                        lock (_syncObj)
                        {
                            inputPair.UpdateTagValue(module.AIRange);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Unable to synchronise Beckhoff modules", e, "UpdateBeckhoffModules");
            }
        }

        /// <summary>
        /// Same as the Moxa test path, but for two-underscore ids; the CX9001 is not contacted.
        /// </summary>
        private void UpdateBeckhoffModulesTest()
        {
            try
            {
                var ioPairs = _pairs.Where(p => p.InterfaceId.Count(c => c == '_') == 2).ToArray();
                if (ioPairs.Length == 0)
                {
                    return;
                }

                // update the outputs
                var outputs = ioPairs.Where(p => p.Direction == Direction.Output && p.DataType == DataType.Digital).ToArray();
                foreach (var ioPair in outputs)
                {
                    lock (_syncObj)
                    {
                        ioPair.DigitalExternalValue = ioPair.DigitalInvert ? !ioPair.DigitalTagValue : ioPair.DigitalTagValue;
                    }
                }

                outputs = ioPairs.Where(p => p.Direction == Direction.Output && p.DataType == DataType.Analogue).ToArray();
                foreach (var ioPair in outputs)
                {
                    var module = _moduleManager.GetModule(ioPair.InterfaceId);
                    if (module == null)
                    {
                        ErrorLogService.Error(GetType(), "Unable to find module with id '" + ioPair.InterfaceId + "'", "UpdateBeckhoffModulesTest");
                        continue;
                    }

                    lock (_syncObj)
                    {
                        ioPair.UpdateExternalValue(module.AORange);
                    }
                }

                // update the inputs
                var inputs = ioPairs.Where(p => p.Direction == Direction.Input && p.DataType == DataType.Digital).ToArray();
                foreach (var ioPair in inputs)
                {
                    lock (_syncObj)
                    {
                        ioPair.DigitalTagValue = ioPair.DigitalInvert ? !ioPair.DigitalExternalValue : ioPair.DigitalExternalValue;
                    }
                }

                inputs = ioPairs.Where(p => p.Direction == Direction.Input && p.DataType == DataType.Analogue).ToArray();
                foreach (var ioPair in inputs)
                {
                    var module = _moduleManager.GetModule(ioPair.InterfaceId);
                    if (module == null)
                    {
                        ErrorLogService.Error(GetType(), "Unable to find module with id '" + ioPair.InterfaceId + "'", "UpdateBeckhoffModulesTest");
                        continue;
                    }

                    lock (_syncObj)
                    {
                        ioPair.UpdateTagValue(module.AIRange);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Unable to synchronise Beckhoff modules", e, "UpdateBeckhoffModulesTest");
            }
        }

        /// <summary>
        /// Exchanges pairs whose interface id equals IOPair.ModbusId, with each pair's channel id
        /// as the register address; all writes come before all reads in a cycle.
        /// </summary>
        private void UpdateModbus()
        {
            if (_modbus == null)
            {
                return;
            }

            try
            {
                var ioPairs = _pairs.Where(p => p.InterfaceId == IOPair.ModbusId).ToArray();
                if (ioPairs.Length == 0)
                {
                    return;
                }

                foreach (var ioPair in ioPairs.Where(p => p.DataType == DataType.Digital && p.Direction == Direction.Output))
                {
                    var value = ioPair.DigitalInvert ? !ioPair.DigitalTagValue : ioPair.DigitalTagValue;
                    lock (_syncObj)
                    {
                        ioPair.DigitalExternalValue = value;
                    }
                    // Digital outputs go out as 1 or 0; the external value is recorded before the
                    // write, so it shows the intended state even when the write fails.
                    _modbus.WriteRegister((ushort)ioPair.ChannelId, (short)(value ? 1 : 0));
                }

                foreach (var ioPair in ioPairs.Where(p => p.DataType == DataType.Analogue && p.Direction == Direction.Output))
                {
                    // GetAsModbusOutput supplies the register value, which is stored as the
                    // external value and written unchanged.
                    var v = ioPair.GetAsModbusOutput();
                    lock (_syncObj)
                    {
                        ioPair.AnalogueExternalValue = v;
                    }
                    _modbus.WriteRegister((ushort)ioPair.ChannelId, v);
                }

                foreach (var ioPair in ioPairs.Where(p => p.DataType == DataType.Digital && p.Direction == Direction.Input))
                {
                    // A pair is updated only when ReadRegister returns true and otherwise keeps
                    // its previous values; any nonzero register counts as on.
                    if (_modbus.ReadRegister((ushort)ioPair.ChannelId, out var v))
                    {
                        lock (_syncObj)
                        {
                            var value = v != 0;
                            ioPair.DigitalExternalValue = value;
                            ioPair.DigitalTagValue = ioPair.DigitalInvert ? !value : value;
                        }
                    }

                }

                foreach (var ioPair in ioPairs.Where(p => p.DataType == DataType.Analogue && p.Direction == Direction.Input))
                {
                    if (_modbus.ReadRegister((ushort)ioPair.ChannelId, out var v))
                    {
                        lock (_syncObj)
                        {
                            // Conversion of the register into pair values is left to
                            // SetFromModbusInput.
                            ioPair.SetFromModbusInput(v);
                        }
                    }
                }

                // Raised after every pass that gets this far, even if no read succeeded.
                OnModbusStatusChanged();
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Unable to synchronise Modbus", e, "UpdateModbus");
            }
        }

        /// <summary>
        /// Called on the loop thread for each output pair that has a tag. Analogue values are
        /// copied every cycle, while a digital value is written only when it differs, so unchanged
        /// cycles take no lock.
        /// </summary>
        private void SetPairValue(Tag tag, IOPair pair)
        {
            switch (pair.DataType)
            {
                case DataType.Analogue:
                    lock (_syncObj)
                    {
                        pair.AnalogueTagValue = tag.GetValue<double>();
                    }
                    break;
                case DataType.Digital:
                    var value = tag.GetValue<bool>();

                    if (value != pair.DigitalTagValue)
                    {
                        lock (_syncObj)
                        {
                            pair.DigitalTagValue = value;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the tag that watchdog pairs must be bound to; GetWatchdogTimerPairs matches pairs
        /// by this same fixed id.
        /// </summary>
        public static Tag CreateWatchdogTimerTag()
        {
            return new Tag(_watchdogTagId, "Watchdog Timer", typeof(bool), false, false, true, TagState.Good, TagAccess.Read, TagUserLevel.Admin, TagStatus.StatusTag, false, false, true);
        }

        /// <summary>
        /// Deferred query, evaluated against the current pairs each time it is enumerated.
        /// </summary>
        private IEnumerable<IOPair> GetWatchdogTimerPairs()
        {
            return _pairs.Where(p => p.TagId == _watchdogTagId);
        }

        /// <summary>
        /// Static, so the three-minute throttle in LogError is shared by all IOServer instances.
        /// </summary>
        private static DateTime _lastLogTime = DateTime.MinValue;
        private static readonly TimeSpan _logInterval = TimeSpan.FromMinutes(3);

        private static readonly TagId _watchdogTagId = new TagId("IO Manager", "Watchdog Timer");

        #region IDisposable
        /// <summary>
        /// Call Stop before Dispose to end the loop; Dispose releases the timer and token source
        /// without signalling cancellation.
        /// </summary>
        public void Dispose()
        {
            Dispose(isDisposing: true);
            GC.SuppressFinalize(this);
        }

        private bool _alreadyDisposed = false;
        /// <summary>
        /// Managed resources are released only when isDisposing is true, and the flag makes repeat
        /// calls do nothing.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (_alreadyDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                _watchdogTimer?.Dispose();
                _watchdogTimer = null;

                _cancellationSource?.Dispose();
                _cancellationSource = null;
            }

            _alreadyDisposed = true;
        }
        #endregion
    }
}
