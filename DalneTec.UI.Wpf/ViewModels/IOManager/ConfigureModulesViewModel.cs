/*
 * Holds the state and commands for a window that edits the list of I/O modules. It loads the
 * stored module settings into ModuleViewModel objects and lets the user add, edit, remove and
 * reorder them through Prism commands. On save it writes the list back to the settings and
 * rebuilds the running IOServer's modules, pairs and Modbus link from it. Top-level modules live
 * in Modules and their sub-modules in each entry's SubModules, and load, save and server update
 * all walk that two-level tree in parent-then-children order. While the window is open, a
 * one-second DispatcherTimer starts a background pass that connects enabled modules and
 * disconnects disabled ones, working on a snapshot of Modules copied under _syncObject. OnLoaded
 * creates that timer, which OnClosed, OnCancel and Dispose stop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommonServiceLocator;
using JetBrains.Annotations;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api.IO;
using DalneTec.Devices.IOModules;
using DalneTec.Devices.IOModules.Beckhoff;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Modbus;
using DalneTec.Tags;
using Prism.Commands;
using Prism.Events;
// ReSharper disable MoreSpecificForeachVariableTypeAvailable

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    /// <summary>
    /// After Dispose the polling pass neither runs nor restarts, because both the tick handler and
    /// the queued restart check _disposed.
    /// </summary>
    public class ConfigureModulesViewModel : MessageViewModel
    {
        /// <summary>
        /// Stays null when no service locator provider is set; it is only used through ?. when
        /// publishing ModuleConfigurationEvent.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// UpdateServer looks up each pair's tag here first, before falling back to _otherTags.
        /// </summary>
        private readonly TagStore _tagStore;
        /// <summary>
        /// Taken by the add and remove paths and by the timer's snapshot copy, so the background
        /// loop never iterates the live collection while those paths change it.
        /// </summary>
        private readonly object _syncObject = new object();
        /// <summary>
        /// Fallback tag source for pairs whose tag the store does not return; it holds just the
        /// watchdog timer tag built by IOServer.
        /// </summary>
        private readonly List<Tag> _otherTags = new List<Tag> { IOServer.CreateWatchdogTimerTag() };
        private IModuleDetails _selectedNetworkModule;
        private ModuleViewModel _selectedModule;
        private DelegateCommand _loadedCommand;
        private DelegateCommand _closedCommand;
        private DelegateCommand _addFromNetworkCommand;
        private DelegateCommand _addCommand;
        private DelegateCommand _editCommand;
        private DelegateCommand _removeCommand;
        private DelegateCommand _moveUpCommand;
        private DelegateCommand _moveDownCommand;
        private DelegateCommand _refreshCommand;
        private DelegateCommand _saveCommand;
        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Created in OnLoaded; null before that and after Dispose.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Set once by Dispose and checked by OnTimer and by the restart queued at the end of each
        /// pass.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Holds top-level modules only, in display order; Position and TypePosition follow this
        /// order through Renumber.
        /// </summary>
        public ObservableCollection<ModuleViewModel> Modules { get; } = new ObservableCollection<ModuleViewModel>();

        /// <summary>
        /// Show "EditModuleWindow"
        /// </summary>
        public IDialogService EditModuleWindowDialog { get; } = new DialogService<Views.IOManager.EditModuleWindow>();

        /// <summary>
        /// "Show ModuleErrorWindow"
        /// </summary>
        [CanBeNull]
        public IDialogService ExceptionWindowDialog { get; set; }

        public ConfigureModulesViewModel()
        {
            // Without a locator provider, both service fields stay null.
            if (!ServiceLocator.IsLocationProviderSet)
                return;
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
        }


        [CanBeNull]
        public IModuleDetails SelectedNetworkModule
        {
            get { return _selectedNetworkModule; }
            // Only the add-from-network command depends on this value, so only its CanExecute is
            // re-queried; the ?. skips this before the command is first requested.
            set
            {
                _selectedNetworkModule = value;
                RaisePropertyChanged(nameof(SelectedNetworkModule));
                _addFromNetworkCommand?.RaiseCanExecuteChanged();
            }
        }

        [CanBeNull]
        public ModuleViewModel SelectedModule
        {
            get { return _selectedModule; }
            // The edit, remove and move commands all depend on the selection, so a change
            // re-queries them through RefreshToolbar.
            set
            {
                _selectedModule = value;
                RaisePropertyChanged(nameof(SelectedModule));
                RefreshToolbar();
            }
        }

        /// <summary>
        /// Each command is created on first access and then reused; until then its backing field is
        /// null, which is why RefreshToolbar uses ?..
        /// </summary>
        public ICommand LoadedCommand => _loadedCommand ?? (_loadedCommand = new DelegateCommand(OnLoaded));
        public ICommand ClosedCommand => _closedCommand ?? (_closedCommand = new DelegateCommand(OnClosed));
        public ICommand AddFromNetworkCommand => _addFromNetworkCommand ?? (_addFromNetworkCommand = new DelegateCommand(OnAddFromNetwork, CanAddFromNetwork));
        public ICommand AddCommand => _addCommand ?? (_addCommand = new DelegateCommand(OnAdd));
        public ICommand EditCommand => _editCommand ?? (_editCommand = new DelegateCommand(OnEdit, CanEdit));
        public ICommand RemoveCommand => _removeCommand ?? (_removeCommand = new DelegateCommand(OnRemove, CanRemove));
        public ICommand MoveUpCommand => _moveUpCommand ?? (_moveUpCommand = new DelegateCommand(OnMoveUp, CanMoveUp));
        public ICommand MoveDownCommand => _moveDownCommand ?? (_moveDownCommand = new DelegateCommand(OnMoveDown, CanMoveDown));
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new DelegateCommand(OnRefresh, CanRefresh));
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(OnSave));
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(OnCancel));


        /// <summary>
        /// Starts timer for module polling when window is loaded.
        /// </summary>
        private void OnLoaded()
        {
            // Settings are loaded before the timer starts, so the first tick already sees the
            // module list.
            LoadModuleSettings();

            // A DispatcherTimer raises Tick on the dispatcher thread, so OnTimer starts on the UI
            // thread and hands the slow work to a task.
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _timer.Tick += OnTimer;
            _timer.Start();
        }


        /// <summary>
        /// Stops timer when window is closed.
        /// </summary>
        private void OnClosed()
        {
            _timer.Stop();
        }


        /// <summary>
        /// Refreshes module status.
        /// </summary>
        /// <param name="sender">Object that sent message (Dispatch Timer).</param>
        /// <param name="e">Event arguments - not used (null).</param>
        private void OnTimer(object sender, EventArgs e)
        {
            // A tick already queued before Dispose can still arrive; this returns without touching
            // the timer.
            if (_disposed)
                return;

            // Stopping here keeps at most one background pass running at a time, because the timer
            // starts again only once the pass has finished.
            _timer?.Stop();
            List<ModuleViewModel> modules;
            lock (_syncObject)
            {
                
                // The copy is made under the lock so that adds and removes do not change the
                // collection while the background loop walks it.
                modules = new List<ModuleViewModel>(Modules);
            }

            // Refresh connections in background
            Task.Run(() =>
            {
                try
                {

                    foreach (ModuleViewModel moduleViewModel in modules)
                    {
                        // Enabled and disconnected leads to Connect; disabled and connected leads
                        // to Disconnect; the other two combinations leave the module as it is.
                        if (moduleViewModel.IsEnabled)
                        {
                            if (!moduleViewModel.IsConnected)
                                moduleViewModel.Connect();
                        }
                        else if (moduleViewModel.IsConnected)
                        {
                            moduleViewModel.Disconnect();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from one module ends the pass for the rest of the list, and the
                    // next tick tries all of them again.
                    ErrorLogService.Error(GetType(), "Error refreshing module status", ex, "OnTimer");
                }
                finally
                {
                    // It is important to reenable the timer from the UI thread
                    Application.Current?.Dispatcher.InvokeAsync(() =>
                    {
                        // Dispose may have run while the pass was in the background, so the timer
                        // restarts only if it still exists and the view model is not disposed.
                        if (!_disposed && _timer != null)
                            _timer.Start();
                    });
                }
            });
        }

        /// <summary>
        /// Adds a network communication module to the list.
        /// </summary>
        private void OnAddFromNetwork()
        {
            // This guards direct calls; the command's CanExecute already blocks a null selection.
            if (SelectedNetworkModule == null)
                return;

            var moduleViewModel = new ModuleViewModel(SelectedNetworkModule);
            // Every current address counts as used, since the new module is not yet in the list.
            var usedAddresses = Modules.Select(x => x.IpAddress).ToList();

            var editModuleViewModel = new EditModuleViewModel(moduleViewModel, usedAddresses);
            var dialogResult = EditModuleWindowDialog.ShowNewDialog(editModuleViewModel);
            // ShowNewDialog returns a nullable bool, so both false and null discard the module.
            if (dialogResult == true)
            {

                lock (_syncObject)
                {
                    Modules.Add(editModuleViewModel.Module);
                    if (editModuleViewModel.Module.HasSubModules)
                    {
                        // The sub-module query runs while the lock is held; on a failed response
                        // no sub-modules are added.
                        var ioServer = ServiceLocator.Current.GetInstance<IOServer>();

                        var response = ioServer.ModuleManager.GetBeckhoffIOModules(editModuleViewModel.Module.IpAddress);

                        if (response.Succeeded)
                        {
                            // Each sub-module created here copies the enabled, emulated, output
                            // state and analogue range values of moduleViewModel.
                            foreach (BeckhoffModuleDetails module in response.Value)
                            {
                                moduleViewModel.SubModules.Add(new ModuleViewModel(module)
                                {
                                    IsEnabled = moduleViewModel.IsEnabled,
                                    IsEmulated = moduleViewModel.IsEmulated,
                                    DigitalOutState = moduleViewModel.DigitalOutState,
                                    AnalogueOutRange = moduleViewModel.AnalogueOutRange
                                });
                            }
                        }
                    }
                }

                // Renumber runs after the lock is released, and only when the dialog was
                // confirmed.
                Renumber();
            }
        }


        /// <summary>
        /// Returns <br/>
        /// - If <see langword="true"/> then <see cref="AddFromNetworkCommand"/> is performed.<br/>
        /// - Otherwise, the <see cref="AddFromNetworkCommand"/> is blocked.
        /// </summary>
        private bool CanAddFromNetwork()
        {
            return SelectedNetworkModule != null;
        }


        /// <summary>
        /// Adds a local module to the list.
        /// </summary>
        private void OnAdd()
        {
            // No module is passed to the dialog, so the module that gets added is read from
            // editModuleViewModel.Module afterwards.
            var usedAddresses = Modules.Select(x => x.IpAddress).ToList();

            var editModuleViewModel = new EditModuleViewModel(null, usedAddresses);
            var dialogResult = EditModuleWindowDialog.ShowNewDialog(editModuleViewModel);
            if (dialogResult == true)
            {
                lock (_syncObject)
                {
                    Modules.Add(editModuleViewModel.Module);
                    if (editModuleViewModel.Module.HasSubModules)
                    {
                        var ioServer = ServiceLocator.Current.GetInstance<IOServer>();

                        // This path also passes the emulated flag chosen in the dialog along with
                        // the address.
                        var response = ioServer.ModuleManager.GetBeckhoffIOModules(editModuleViewModel.Module.IpAddress, editModuleViewModel.IsEmulated);

                        if (response.Succeeded)
                        {
                            foreach (BeckhoffModuleDetails module in response.Value)
                            {
                                // Each sub-module starts with the parent's enabled, emulated,
                                // digital output state and analogue range.
                                editModuleViewModel.Module.SubModules.Add(new ModuleViewModel(module)
                                {
                                    IsEnabled = editModuleViewModel.Module.IsEnabled,
                                    IsEmulated = editModuleViewModel.Module.IsEmulated,
                                    DigitalOutState = editModuleViewModel.Module.DigitalOutState,
                                    AnalogueOutRange = editModuleViewModel.Module.AnalogueOutRange
                                });
                            }
                        }
                    }

                    // Here Renumber runs while the lock is still held.
                    Renumber();
                }
            }
        }


        /// <summary>
        /// Edits the selected module.<br/>
        /// When the edit is confirmed, the enabled, emulated, digital output state and analogue output range
        /// settings of the selected module are copied to its sub-modules.
        /// </summary>
        private void OnEdit()
        {
            // The module being edited is left out so that it may keep its own address.
            var usedAddresses = Modules.Where(x => SelectedModule != x).Select(x => x.IpAddress).ToList();

            var editModuleViewModel = new EditModuleViewModel(SelectedModule, usedAddresses);
            var dialogResult = EditModuleWindowDialog.ShowNewDialog(editModuleViewModel);
            // SelectedModule is read again after the dialog closes, so its sub-modules receive the
            // values it holds at that point.
            if (dialogResult == true && SelectedModule.HasSubModules)
            {
                foreach (ModuleViewModel subModule in SelectedModule.SubModules)
                {
                    subModule.IsEnabled = SelectedModule.IsEnabled;
                    subModule.IsEmulated = SelectedModule.IsEmulated;
                    subModule.DigitalOutState = SelectedModule.DigitalOutState;
                    subModule.AnalogueOutRange = SelectedModule.AnalogueOutRange;
                }
            }
        }


        /// <summary>
        /// Returns <br/>
        /// - If <see langword="true"/> then <see cref="EditCommand"/> is performed.<br/>
        /// - Otherwise, the <see cref="EditCommand"/> is blocked.
        /// </summary>
        private bool CanEdit()
        {
            return _selectedModule != null;
        }


        /// <summary>
        /// Deletes the selected module.
        /// </summary>
        private void OnRemove()
        {
            // When SelectedModule is not in the list, Remove leaves the list unchanged and
            // Renumber still runs.
            lock (_syncObject)
            {
                Modules.Remove(SelectedModule);
                Renumber();
            }
        }


        /// <summary>
        /// Returns <br/>
        /// - If <see langword="true"/> then <see cref="RemoveCommand"/> is performed.<br/>
        /// - Otherwise, the <see cref="RemoveCommand"/> is blocked.
        /// </summary>
        private bool CanRemove()
        {
            return _selectedModule != null;
        }


        /// <summary>
        /// Moves up the selected module in the list.
        /// </summary>
        private void OnMoveUp()
        {
            // At index 0, SwapModules receives -1 and does nothing; the toolbar refresh then
            // re-evaluates both move commands for the new position.
            int index = Modules.IndexOf(SelectedModule);
            SwapModules(index, index - 1);
            RefreshToolbar();
        }


        /// <summary>
        /// Returns <br/>
        /// - If <see langword="true"/> then <see cref="MoveUpCommand"/> is performed.<br/>
        /// - Otherwise, the <see cref="MoveUpCommand"/> is blocked.
        /// </summary>
        private bool CanMoveUp()
        {
            // With three modules and the selection at index 0, IndexOf gives 0 and the command is
            // disabled; at index 1 or 2 it is enabled.
            return _selectedModule != null && Modules.IndexOf(_selectedModule) > 0;
        }


        /// <summary>
        /// Moves down the selected module in the list.
        /// </summary>
        private void OnMoveDown()
        {
            int index = Modules.IndexOf(SelectedModule);
            SwapModules(index, index + 1);
            RefreshToolbar();
        }


        /// <summary>
        /// Returns <br/>
        /// - If <see langword="true"/> then <see cref="MoveDownCommand"/> is performed.<br/>
        /// - Otherwise, the command <see cref="MoveDownCommand"/> is blocked.
        /// </summary>
        private bool CanMoveDown()
        {
            // With three modules, index 2 is not below Count - 1 = 2, so the last module cannot
            // move down.
            return _selectedModule != null && Modules.IndexOf(_selectedModule) < Modules.Count - 1;
        }


        private void OnRefresh()
        {
        }


        private bool CanRefresh()
        {
            // Enabled whenever the list holds at least one module.
            return Modules.Count > 0;
        }


        private void OnSave()
        {
            try
            {
                // Polling stops first so that no background pass connects or disconnects modules
                // while UpdateServer rebuilds the server's module list.
                _timer?.Stop();

                // Settings are written before the server update, so they are already stored even
                // if UpdateServer throws.
                SaveModuleSettings();
                UpdateServer();

                // Closing is requested only after both steps succeed.
                OnCloseRequest(true);
            }
            catch (Exception ex)
            {
                ErrorLogService.Fatal(GetType(), "Error saving module configuration", ex, "OnSave");
                // The window stays open, so the status polling stopped above starts again.
                _timer?.Start();
                var viewModel = new ExceptionWindowViewModel(ex);
                // The dialog appears only when a dialog service has been assigned; otherwise the
                // error is only logged.
                ExceptionWindowDialog?.ShowDialog(viewModel);
            }
        }


        private void OnCancel()
        {
            try
            {
                // Nothing is written here, and the server keeps its current modules and pairs.
                _timer.Stop();

                OnCloseRequest(false);
            }
            catch (Exception ex)
            {
                ErrorLogService.Fatal(GetType(), "Error closing module configuration window", ex, "OnCancel");
                var viewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog?.ShowDialog(viewModel);
            }
        }


        /// <summary>
        /// Refreshes the enabled state of the commands related to the module list on the window.
        /// </summary>
        private void RefreshToolbar()
        {
            // The ?. skips commands the view has not yet requested.
            _addCommand?.RaiseCanExecuteChanged();
            _editCommand?.RaiseCanExecuteChanged();
            _removeCommand?.RaiseCanExecuteChanged();
            _moveUpCommand?.RaiseCanExecuteChanged();
            _moveDownCommand?.RaiseCanExecuteChanged();
            _refreshCommand?.RaiseCanExecuteChanged();
        }


        /// <summary>
        /// Swaps two modules from the list.
        /// </summary>
        private void SwapModules(int index1, int index2)
        {
            // Equal or out-of-range indices return without a change, so callers can pass index ± 1
            // without checking bounds.
            if (index1 == index2)
                return;

            if (index1 < 0 || index1 >= Modules.Count)
                return;

            if (index2 < 0 || index2 >= Modules.Count)
                return;

            var module1 = Modules[index1];
            var module2 = Modules[index2];

            // Assigning through the indexer replaces each item in place, and ObservableCollection
            // raises a Replace change for each slot.
            Modules[index1] = module2;
            Modules[index2] = module1;

            Renumber();
        }


        /// <summary>
        /// Renumbers the modules.
        /// </summary>
        private void Renumber()
        {
            // overall position
            int index = 1;
            // Positions are 1-based and follow the list order.
            foreach (var module in Modules)
            {
                module.Position = index++;
            }

            // type position
            foreach (var group in Modules.GroupBy((m) => m.Type))
            {
                index = 1;
                foreach (var module in group)
                {
                    module.TypePosition = group.Count() > 1 ? index++ : 0;
                }
            }
        }


        /// <summary>
        /// Translates module settings to <see cref="ModuleViewModel"/> object.
        /// </summary>
        private void LoadModuleSettings()
        {
            // Modules is cleared before the manager check, so without an IOServer the window shows
            // an empty list.
            IOManagerSettings settings = ru.IOManagerSettings;

            Modules.Clear();

            var manager = ServiceLocator.Current.GetInstance<IOServer>()?.ModuleManager;
            if (manager == null)
            {
                return;
            }

            foreach (IOManagerModuleSettings moduleSettings in settings.Modules)
            {
                ModuleViewModel moduleViewModel;

                // When the manager already holds a module with the stored id, the view model wraps
                // that instance.
                var module = manager.GetModule(moduleSettings.ModuleID);
                if (module != null)
                {
                    var moduleDetails = ModuleManager.ModuleTypeToDetails((ModuleType)moduleSettings.Type);
                    moduleDetails.CopyFromSettings(moduleSettings);

                    moduleViewModel = new ModuleViewModel(moduleDetails, module)
                    {
                        DigitalOutState = moduleSettings.DigitalOutState,
                        AnalogueOutRange = moduleSettings.AnalogueIoRange,
                        IsEnabled = moduleSettings.IsEnabled,
                    };
                }
                else
                {
                    // When there is no match, a new module is built from the details, and its
                    // UniqueId is written back into the settings entry so that the entry refers to
                    // it.
                    var moduleDetails = ModuleManager.ModuleTypeToDetails((ModuleType)moduleSettings.Type);
                    moduleDetails.CopyFromSettings(moduleSettings);

                    moduleViewModel = new ModuleViewModel(moduleDetails)
                    {
                        DigitalOutState = moduleSettings.DigitalOutState,
                        AnalogueOutRange = moduleSettings.AnalogueIoRange,
                        IsEnabled = moduleSettings.IsEnabled
                    };

                    moduleSettings.ModuleID = moduleViewModel.Module.UniqueId;
                }

                // A sub-module is attached to the first top-level module already in Modules with
                // the same IP address. This depends on the parent coming earlier in the settings,
                // which is the order SaveModuleSettings writes. Without a match the sub-module is
                // dropped.
                if (moduleViewModel.IsSubModule)
                {
                    var parent = Modules.FirstOrDefault((m) => m.IpAddress.Equals(moduleViewModel.IpAddress));

                    parent?.SubModules.Add(moduleViewModel);
                }
                else
                {
                    Modules.Add(moduleViewModel);
                }
            }

            // Numbering is rebuilt once, after the whole list is loaded.
            Renumber();
        }


        /// <summary>
        /// Saves module settings from the <see cref="ModuleViewModel"/> object.
        /// </summary>
        private void SaveModuleSettings()
        {
            IOManagerSettings settings = ru.IOManagerSettings;

            // The stored list is rebuilt from scratch, so entries for modules no longer in Modules
            // disappear.
            settings.Modules.Clear();

            // Parent A with sub-modules A1 and A2, followed by B, is stored as entries A, A1, A2,
            // B.
            foreach (ModuleViewModel module in Modules)
            {
                settings.Modules.Add(ToSettings(module));

                foreach (ModuleViewModel subModule in module.SubModules)
                {
                    settings.Modules.Add(ToSettings(subModule));
                }
            }

            // The changed settings object is assigned back through the property.
            ru.IOManagerSettings = settings;
        }

        /// <summary>
        /// This mirrors the copy made in LoadModuleSettings; ModuleID carries UniqueId so that a
        /// later load can find the same module through GetModule.
        /// </summary>
        public IOManagerModuleSettings ToSettings(ModuleViewModel module)
        {
            return new IOManagerModuleSettings
            {
                Type = (int)module.Type,
                IPAddress = module.IpAddress.ToString(),
                Port = module.Port,
                DigitalOutState = module.DigitalOutState,
                AnalogueIoRange = module.AnalogueOutRange,
                IsEmulated = module.IsEmulated,
                IsEnabled = module.IsEnabled,
                StartPin = module.StartPin,
                IsPinAvailable = module.IsPinAvailable,
                PinIndices = module.PinIndices,
                LoginPassword = module.LoginPassword,
                ModuleID = module.UniqueId
            };
        }

        /// <summary>
        /// Runs the same steps as LoadedCommand: reload the settings, then create and start a new
        /// polling timer.
        /// </summary>
        internal void LoadModuleConfigurations()
        {
            OnLoaded();
        }


        /// <summary>
        /// Updates the existing modules and pairs in the server.
        /// </summary>
        private void UpdateServer()
        {
            var ioServer = ServiceLocator.Current.GetInstance<IOServer>();

            var moduleManager = ioServer?.ModuleManager;
            // Without an IOServer or module manager nothing changes, and OnSave still closes the
            // window.
            if (moduleManager == null)
            {
                return;
            }

            try
            {
                ioServer.Stop();

#pragma warning disable CC0135
                // It is 'mandatory' to wait.
                while (ioServer.IsRunning)
                {
                    // This polls every 100 ms with no limit, blocking the caller until the server
                    // reports it has stopped.
                    Thread.Sleep(100);
                }
#pragma warning restore CC0135

                var modules = moduleManager.AllModules;
                // The loop ends only when the list taken from AllModules is empty, so it depends
                // on RemoveModule taking the module out of that same list. Each module is
                // disconnected after its removal.
                while (modules.Count > 0)
                {
                    var moduleToRemove = modules[0];
                    moduleManager.RemoveModule(moduleToRemove);
                    if (moduleToRemove.IsConnected)
                    {
                        moduleToRemove.Disconnect();
                    }
                }

                // Each parent is followed by its sub-modules, the same order SaveModuleSettings
                // writes.
                var allModules = new List<ModuleViewModel>();
                foreach (ModuleViewModel module in Modules)
                {
                    allModules.Add(module);
                    foreach (ModuleViewModel subModule in module.SubModules)
                    {
                        allModules.Add(subModule);
                    }
                }
                foreach (ModuleViewModel module in allModules)
                {
                    var m = module.Module;
                    // Only enabled modules are connected here; a connected module stays connected
                    // whatever its enabled flag.
                    if (!m.IsConnected)
                    {
                        if (m.IsEnabled)
                        {
                            m.Connect();
                        }
                    }
                    // The range is set only on connected modules that support it and have at least
                    // one analogue output. A failed result is logged as an error and a warning
                    // result as a warning, and neither stops the update.
                    if (m.IsConnected && m.CanSetAORange)
                    {
                        if (module.AOCount > 0)
                        {
                            var error = m.SetAnalogueOutputRange(IORunner.CreateRange(module.AnalogueOutRange));
                            if (error.Failed)
                            {
                                ErrorLogService.Error(typeof(IORunner), error.FullDescription, "UpdateServer");
                            }
                            else if (error.Warning)
                            {
                                ErrorLogService.Warn(typeof(IORunner), error.FullDescription, "UpdateServer");
                            }
                        }

                    }
                    // Every module is added to the manager, connected or not.
                    moduleManager.AddModule(m);
                }
                
                ioServer.GetModuleManager();
                var pairs = new List<IOPair>();
                foreach (var pair in ru.IOManagerSettings.Pairs)
                    {
                        var tagId = TagId.TagIdFromString(pair.TagId);
                        // The pair's tag is looked up in the tag store first, then among
                        // _otherTags; a pair whose tag is found in neither is skipped.
                        var tag = _tagStore.GetTag(tagId) ?? _otherTags.FirstOrDefault((t) => t.Id == tagId);

                        if (tag == null)
                            continue;
                        // A pair whose module is found and disabled is skipped here. A pair whose
                        // module is not found yields null, which is not false, so it passes this
                        // check and is dropped further down.
                        if (!pair.InterfaceId.StartsWith("Modbus"))
                            if (modules.FirstOrDefault((m) => m.UniqueId == pair.InterfaceId)?.IsEnabled == false)
                                continue;

                        try
                        {
                            // DataType 1 adds the digital invert flag and DataType 0 adds scaling,
                            // unit type and units; any other value keeps this basic pair.
                            var ioPair = new IOPair(tag, pair.InterfaceId, pair.ChannelId, (Direction)pair.Direction, pair.ValueScale);
                            if (pair.DataType == 1)
                            {
                                ioPair = new IOPair(tag, pair.InterfaceId, pair.ChannelId, (Direction)pair.Direction, pair.ValueScale, pair.DigitalInvert);
                            }
                            if (pair.DataType == 0)
                            {
                                ioPair = new IOPair(tag, pair.InterfaceId, pair.ChannelId, (Direction)pair.Direction, pair.ScalingMinimum, pair.ScalingMaximum, (UnitType)pair.UnitType, pair.Units, pair.ValueScale);
                            }

                            //Add pair if module exists
                            var correspondingModule = modules.FirstOrDefault((m) => m.UniqueId == pair.InterfaceId);
                            // Modbus pairs need no module; other pairs are kept only when a module
                            // with the matching UniqueId is found.
                            if (pair.InterfaceId.StartsWith("Modbus") || correspondingModule != null)
                            {
                                pairs.Add(ioPair);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A pair whose constructor throws is logged and skipped, and the
                            // remaining pairs are still processed.
                            ErrorLogService.Error(GetType(), "Error adding IOPair", ex, "UpdateServer");
                            continue;
                        }
                    }

                // SetPairs receives the whole filtered list in one call.
                ioServer.SetPairs(pairs);

                // Let the running Evaluators know that they need to rebuild their LinkedPairs.
                _eventAggregator?.GetEvent<ModuleConfigurationEvent>()?.Publish();

                // Modbus pair's ids have no corresponding module to be added to the SetPair method.
                // This is why it is included here.
                
                IModbusSynchronisation modbus = null;
                // ModbusType 1 makes a client that connects to the configured server address; 2
                // builds a server from the server's Modbus pairs.
                var settings = ru.IOManagerSettings.Modbus;
                switch (settings.ModbusType)
                {
                    case 1: // Client
                        var client = new ModbusClient();
                        // IPAddress.Parse throws on a malformed address. The outer catch then logs
                        // it, restarts the server without a Modbus link and rethrows.
                        client.Connect(IPAddress.Parse(settings.ServerAddress), 1500);
                        modbus = client;
                        break;

                    case 2: // Server
                        var registers = new Dictionary<ushort, RegisterEntry>();
                        // Register keys are ChannelId cast to ushort; two Modbus pairs on the same
                        // channel make Dictionary.Add throw, which reaches the outer catch.
                        foreach (var pair in ioServer.Pairs.Where((p) => p.InterfaceId == IOPair.ModbusId))
                        {
                            registers.Add((ushort)pair.ChannelId, new RegisterEntry((ushort)pair.ChannelId, default, $"{pair.TagId}"));
                        }

                        modbus = new ModbusServer(registers);
                        break;
                }

                // Any ModbusType other than 1 or 2 leaves modbus null, so the server receives null
                // here.
                ioServer.SetModbus(modbus);

                // After an exception the server is restarted below without a Modbus link.
                ioServer.Start();
            }
            catch (Exception ex)
            {
                // After logging, the server is restarted without Modbus and the exception
                // rethrown, so OnSave keeps the window open and shows the error.
                ErrorLogService.Error(GetType(), "Error updating module manager", ex, "UpdateServer");
                Helper.RestartWithoutModbus(ioServer, GetType());
                throw;
            }
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // Repeated calls return here, so the timer is stopped and unhooked only once.
            if (_disposed)
                return;
            _disposed = true;

            if (_timer != null)
            {
                _timer.Stop();
                // Unhooking the handler lets a timer reference held elsewhere no longer reach this
                // view model.
                _timer.Tick -= OnTimer;
                _timer = null;
            }
            base.Dispose();
        }
    }
}
