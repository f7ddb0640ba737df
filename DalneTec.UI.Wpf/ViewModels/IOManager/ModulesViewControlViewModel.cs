/*
 * Builds the module list shown in the I/O manager from the I/O server's modules and keeps it in
 * step with the server. Top-level modules go into Modules, while _allModules also holds every
 * sub-module so that pairing, simulation and refresh reach them all. Existing pairs are attached
 * to matching channels, and the module and pair configuration events trigger a rebuild or a
 * re-pairing. After each server synchronisation, channel values are refreshed on the UI thread,
 * with inputs pushed instead when input simulation is on.
 */
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.IO;
using DalneTec.Devices.IOModules;
using DalneTec.UI.Wpf.HelperClasses;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using Helper = DalneTec.UI.Wpf.ViewModels.IOManager.Helper;
using DalneTec.Common;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class ModulesViewControlViewModel : MessageViewModel
    {
        #region -- Private Fields --
        private readonly IEventAggregator _eventAggregator;
        private readonly IOServer _ioServer;

        private bool _simulateInputs;

        /// <summary>
        /// Top-level modules only: Moxa modules and Beckhoff hosts with their sub-modules nested.
        /// </summary>
        private List<ModuleViewModel> _modules = new List<ModuleViewModel>();
        /// <summary>
        /// Flat list of every module view model, sub-modules included; pairing, simulation and
        /// refresh walk this list.
        /// </summary>
        private List<ModuleViewModel> _allModules = new List<ModuleViewModel>();
        #endregion

        #region -- Construction --
        public ModulesViewControlViewModel()
        {
            // Without a service locator the constructor stops here, leaving the server and
            // aggregator null and subscribing to nothing.
            if (!ServiceLocator.IsLocationProviderSet)
            {
                return;
            }

            _ioServer = ServiceLocator.Current.GetInstance<IOServer>();

            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            _eventAggregator?.GetEvent<ModuleConfigurationEvent>()?.Subscribe(OnModulesConfigured);
            _eventAggregator?.GetEvent<PairConfigurationEvent>()?.Subscribe(OnPairsConfigured);

            Initialise();
        }
        #endregion

        #region -- Public Properties --
        public bool SimulateInputs
        {
            get
            {
                return _simulateInputs;
            }
            set
            {
                _simulateInputs = value;
                // The server's test mode and each module's flag follow this value before the
                // change is raised.
                SetInputSimulation(value);
                RaisePropertyChanged("SimulateInputs");
            }
        }

        public List<ModuleViewModel> Modules
        {
            get
            {
                return _modules;
            }
            set
            {
                _modules = value;
                RaisePropertyChanged("Modules");
                RaisePropertyChanged("HasModules");
            }
        }

        /// <summary>
        /// False when the list is null or empty.
        /// </summary>
        public bool HasModules => _modules?.Count > 0;

        #endregion

        #region -- Public Methods --
        public override void Dispose()
        {
            if (_ioServer != null)
            {
                // Detaches the handler attached in Initialise so the server no longer refers to
                // this view model.
                _ioServer.SynchronisationComplete -= OnIOServerSynchronisation;
            }
            base.Dispose();
        }
        #endregion

        #region - Private Methods --
        private void Initialise()
        {
            BuildModules();
            // Pairs are matched against _allModules, so modules must be built first.
            AllocatePairs();

            // This handler is attached once in Initialise and detached in Dispose.
            _ioServer.SynchronisationComplete += OnIOServerSynchronisation;
        }

        private void OnModulesConfigured()
        {
            BuildModules();
            // Rebuilt view models start without the simulation flag, so the current setting is
            // applied to each one again.
            _allModules.ForEach(m => m.SimulateInputs = _simulateInputs);
            AllocatePairs();
        }

        private void OnPairsConfigured()
        {
            // Old links are cleared first so that channels whose pair was removed do not keep it.
            ClearPairs();
            AllocatePairs();
        }

        private void BuildModules()
        {
            if (_ioServer == null)
            {
                return;
            }

            ModuleManager manager = _ioServer.ModuleManager;
            // Grouping every module, sub-modules included, by GroupKey lets same-named modules be
            // numbered within their group.
            List<IGrouping<string, IIOModule>> grouped = manager.AllModules.GroupBy(Helper.GroupKey).ToList();
            List<ModuleViewModel> modules = new List<ModuleViewModel>();
            List<ModuleViewModel> allModules = new List<ModuleViewModel>();

            foreach (IIOModule module in manager.AllModules.Where(m => !Helper.IsSubModule(m)))
            {
                IGrouping<string, IIOModule> matching = grouped.FirstOrDefault(m => m.Key == Helper.GroupKey(module));
                if (matching == null)
                {
                    continue;
                }

                // Numbers a module by its position in its group when the group has more than one
                // member: two modules named A get 1 and 2, while a lone module gets 0.
                int typePosition = matching.Count() > 1 ? matching.IndexOf(module) + 1 : 0;
                if (!Helper.HasSubModules(module))
                {
                    MoxaModuleViewModel mvm = new MoxaModuleViewModel(module) { TypePosition = typePosition };
                    modules.Add(mvm);
                    allModules.Add(mvm);
                }
                else
                {
                    BeckhoffModuleViewModel mvm = new BeckhoffModuleViewModel(module) { TypePosition = typePosition };
                    // A host's sub-modules are those that share its Address; they go into
                    // _allModules and the host's SubModules list but not into Modules.
                    foreach (IIOModule subModule in manager.AllModules.Where(sm => Helper.IsSubModule(sm) && sm.Address == module.Address))
                    {
                        IGrouping<string, IIOModule> subMatching = grouped.FirstOrDefault(m => m.Key == Helper.GroupKey(subModule));
                        if (subMatching == null)
                        {
                            continue;
                        }

                        int subTypePosition = subMatching.Count() > 1 ? subMatching.IndexOf(subModule) + 1 : 0;
                        ModuleViewModel svm = new ModuleViewModel(subModule) { TypePosition = subTypePosition };
                        mvm.SubModules.Add(svm);
                        allModules.Add(svm);
                    }
                    modules.Add(mvm);
                    allModules.Add(mvm);
                }
            }

            // Position counts only top-level modules, starting from 0 in the order they were
            // added.
            int modulePosition = 0;
            foreach (ModuleViewModel module in modules)
            {
                module.Position = modulePosition++;
            }

            // Setting Modules through the property raises both Modules and HasModules.
            Modules = modules;
            _allModules = allModules;
        }

        private void ClearPairs()
        {
            foreach (ModuleViewModel module in _allModules)
            {
                module.DigitalInputChannels.ForEach(c => c.Pair = null);
                module.DigitalOutputChannels.ForEach(c => c.Pair = null);
                module.AnalogueInputChannels.ForEach(c => c.Pair = null);
                module.AnalogueOutputChannels.ForEach(c => c.Pair = null);
            }
        }

        private void AllocatePairs()
        {
            if (_ioServer == null)
            {
                return;
            }

            // Match up existing pairs to modules.
            foreach (IOPair pair in _ioServer.Pairs)
            {
                // A pair is matched to a module by InterfaceId, then to a channel of that module
                // by data type, direction and ActualIndex across all four channel lists; a pair
                // with no match is skipped.
                ModuleViewModel module = _allModules.FirstOrDefault(m => m.UniqueId == pair.InterfaceId);
                ChannelViewModel channel = module?.DigitalInputChannels.Union(module.DigitalOutputChannels).Union(module.AnalogueInputChannels).Union(module.AnalogueOutputChannels).FirstOrDefault(c => c.Type == pair.DataType && c.Direction == pair.Direction && c.ActualIndex == pair.ChannelId);
                if (channel != null)
                {
                    channel.Pair = pair;
                }
            }
        }

        private void OnIOServerSynchronisation(object sender, EventArgs e)
        {
            // Invoke runs the refresh on the UI thread and holds the raising thread until it
            // finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach (ModuleViewModel module in _allModules)
                    {
                        // With simulation on, input channels call Update; otherwise they call
                        // Refresh, the same as outputs.
                        if (SimulateInputs)
                        {
                            module.DigitalInputChannels.ForEach(c => c.Update());
                            module.AnalogueInputChannels.ForEach(c => c.Update());
                        }
                        else
                        {
                            module.DigitalInputChannels.ForEach(c => c.Refresh());
                            module.AnalogueInputChannels.ForEach(c => c.Refresh());
                        }
                        module.DigitalOutputChannels.ForEach(c => c.Refresh());
                        module.AnalogueOutputChannels.ForEach(c => c.Refresh());
                        module.Refresh();
                    }
                }
                catch (Exception exception)
                {
                    // Errors are logged and not rethrown, so the next synchronisation still runs.
                    ErrorLogService.Error(typeof(IORunner), $"IO server synchronisation error", exception);
                }
            });
        }

        private void SetInputSimulation(bool simulateInputs)
        {
            _ioServer.IsTestMode = simulateInputs;
            // Sub-modules are in _allModules, so they receive the flag too.
            _allModules.ForEach(m => m.SimulateInputs = simulateInputs);
        }
        #endregion
    }
}
