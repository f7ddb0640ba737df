/*
 * Lets the user pair tags with I/O module channels or Modbus registers, keep that list, and push
 * it to the I/O server. Picking a tag and a channel fills the draft NewPair, and CanAdd checks the
 * draft against the pairs already in Pairs. Add, edit, remove and reordering change only Pairs. On
 * load, Pairs is rebuilt from the stored IOManagerSettings and the modules of the IOServer's
 * module manager. On save, Pairs is written back to those settings, then a background task stops
 * the server, hands it the pairs and a Modbus link, and starts it again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using DalneTec.Tags;
using Prism.Commands;
using Prism.Events;
using DalneTec.Devices.Api.IO;
using DalneTec.Modbus;
using DalneTec.UI.Wpf.HelperClasses;
using DalneTec.UI.Wpf.Resources;
using DalneTec.Devices;
using DalneTec.UI.Wpf.Views.IOManager;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Devices.IOModules;
using DalneTec.Devices.IOModules.Beckhoff;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class ConfigurePairsViewModel : MessageViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly TagStore _tagStore;

        private TagViewModel _selectedTag;
        private BaseNode _selectedChannel;
        private ChannelSelectionFilter _channelFilter;

        private DelegateCommand _loadedCommand;
        private DelegateCommand _closedCommand;

        private DelegateCommand _addCommand;
        private DelegateCommand _editCommand;
        private DelegateCommand _removeCommand;
        private DelegateCommand _moveUpCommand;
        private DelegateCommand _moveDownCommand;

        private DelegateCommand _saveCommand;
        private DelegateCommand _cancelCommand;

        private PairViewModel _selectedPair;

        /// <summary>
        /// Reason the last CanAdd call refused the draft pair. Every CanAdd call resets it, and the
        /// view reads it through IsAddError and CantAddBecause.
        /// </summary>
        private string _cantAddBecause;

        /// <summary>
        /// Tags that can be paired without being in the tag store. CanAdd and UpdateServer look
        /// here only when the store lookup returns null.
        /// </summary>
        private readonly List<Tag> _otherTags = new List<Tag>()
        {
            IOServer.CreateWatchdogTimerTag()
        };

        /// <summary>
        /// Draft pair filled by the tag and channel selections. OnAdd appends a new PairViewModel
        /// built from it, and CanAdd validates it.
        /// </summary>
        public PairViewModel NewPair { get; } = new PairViewModel();
        public ObservableCollection<PairViewModel> Pairs { get; } = new ObservableCollection<PairViewModel>();

        public IDialogService EditPairWindowDialog { get; } = new DialogService<EditPairWindow>();

        /// <summary>
        /// With no service locator provider set, the constructor returns early and both _tagStore
        /// and _eventAggregator stay null.
        /// </summary>
        public ConfigurePairsViewModel()
        {
            if (!CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
            {
                return;
            }
            _tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();
            _eventAggregator = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>();
        }

        /// <summary>
        /// The setter raises its notification first and then passes the tag to OnTagChanged, which
        /// updates NewPair and ChannelFilter.
        /// </summary>
        public TagViewModel SelectedTag {
            get => _selectedTag;
            set
            {
                _selectedTag = value;
                RaisePropertyChanged(nameof(SelectedTag));
                OnTagChanged(_selectedTag);
            }
        }

        /// <summary>
        /// Each assignment, null included, goes on to NewPair through OnChannelChanged.
        /// </summary>
        public BaseNode SelectedChannel
        {
            get => _selectedChannel;
            set
            {
                _selectedChannel = value;
                RaisePropertyChanged(nameof(SelectedChannel));
                OnChannelChanged(_selectedChannel);
            }
        }

        public ChannelSelectionFilter ChannelFilter
        {
            get => _channelFilter;
            set
            {
                _channelFilter = value;
                RaisePropertyChanged(nameof(ChannelFilter));
            }
        }

        /// <summary>
        /// Edit, remove and both move commands depend on the selected pair, so all toolbar commands
        /// are re-queried on every change.
        /// </summary>
        public PairViewModel SelectedPair
        {
            get => _selectedPair;
            set
            {
                _selectedPair = value;
                RaisePropertyChanged(nameof(SelectedPair));
                RefreshToolbar();
            }
        }

        public bool IsAddError => !string.IsNullOrEmpty(_cantAddBecause);
        public string CantAddBecause => _cantAddBecause;

        #region Command Redirects
        /// <summary>
        /// Commands are created the first time their property is read. Until then the ?. calls in
        /// RefreshToolbar and OnRegisterChanged do nothing.
        /// </summary>
        public ICommand LoadedCommand => _loadedCommand ?? (_loadedCommand = new DelegateCommand(OnLoaded));
        public ICommand ClosedCommand => _closedCommand ?? (_closedCommand = new DelegateCommand(OnClosed));
        public ICommand AddCommand => _addCommand ?? (_addCommand = new DelegateCommand(OnAdd, CanAdd));
        public ICommand EditCommand => _editCommand ?? (_editCommand = new DelegateCommand(OnEdit, CanEdit));
        public ICommand RemoveCommand => _removeCommand ?? (_removeCommand = new DelegateCommand(OnRemove, CanRemove));
        public ICommand MoveUpCommand => _moveUpCommand ?? (_moveUpCommand = new DelegateCommand(OnMoveUp, CanMoveUp));
        public ICommand MoveDownCommand => _moveDownCommand ?? (_moveDownCommand = new DelegateCommand(OnMoveDown, CanMoveDown));
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(OnSave));
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(OnCancel));
        #endregion

        public IDialogService ExceptionWindowDialog { get;  set; }

        /// <summary>
        /// A null tag, such as a cleared selection, leaves NewPair and ChannelFilter as they were.
        /// </summary>
        private void OnTagChanged(TagViewModel tag)
        {
            if (tag == null)
            {
                return;
            }
            NewPair.Update(tag);
            var channelType = TagToModuleDataType(tag.DataType);
            // The filter exists only for tags that map to a module data type. For example, a
            // string tag gives a null channel type, so ChannelFilter becomes null.
            ChannelFilter = channelType != null ? new ChannelSelectionFilter(channelType.Value, tag.Access, tag.DeviceName, tag.ExpressionTag) : null;
            RefreshToolbar();
        }

        private void OnChannelChanged(BaseNode node)
        {
            NewPair.Update(node);
            RefreshToolbar();
        }

        /// <summary>
        /// Pairs is reloaded from settings each time the view loads. The Contains check stops a
        /// reload from subscribing OnRegisterChanged a second time.
        /// </summary>
        private void OnLoaded()
        {
            LoadPairSettings();
            if (!_eventAggregator.GetEvent<RegisterChangedEvent>().Contains(OnRegisterChanged))
            {
                _eventAggregator?.GetEvent<RegisterChangedEvent>().Subscribe(OnRegisterChanged);
            }
            
        }

        /// <summary>
        /// A register change can make the draft valid or invalid. Only Add depends on it, so only
        /// Add is re-queried, which reruns CanAdd and its error text.
        /// </summary>
        private void OnRegisterChanged()
        {
            _addCommand?.RaiseCanExecuteChanged();
        }

        private void OnClosed()
        {

        }

        private void OnAdd()
        {
            // The Modbus check below reads NewPair after the pair is added. UpdateChannelTreeEvent
            // is published only for Modbus pairs.
            Pairs.Add(new PairViewModel(NewPair));
            RefreshToolbar();
            if (NewPair.InterfaceId == IOPair.ModbusId)
            {
                _eventAggregator?.GetEvent<UpdateChannelTreeEvent>().Publish();
                
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure stores its message and returns
        /// false. The finally block raises IsAddError and CantAddBecause on every return path, so
        /// on success the reset reason also reaches the view.
        /// </summary>
        private bool CanAdd()
        {
            try
            {
                _cantAddBecause = "";
                
                if (NewPair.TagId == null)
                {
                    _cantAddBecause = StringResources.No_data_source_selected;
                    return false;
                }
                if (string.IsNullOrEmpty(NewPair.InterfaceId))
                {
                    _cantAddBecause = StringResources.No_IO_connection_selected;
                    return false;
                }
                // The tag store is searched first. The watchdog tag in _otherTags is used only
                // when the store has no tag with that id.
                var tag = _tagStore.GetTag(NewPair.TagId) ?? _otherTags.FirstOrDefault(t => t.Id == NewPair.TagId);
                // Only bool, numeric types and TimedDouble pass CheckValidDataTypeForBinding.
                if (!CheckValidDataTypeForBinding(tag))
                {
                    _cantAddBecause = $"{tag.DataType} is not supported";
                    return false;
                }

                // This check refuses an exact duplicate: same tag, interface, channel and
                // direction.
                if (Pairs.Any(p => p.TagId == NewPair.TagId && p.InterfaceId == NewPair.InterfaceId && p.ChannelId == NewPair.ChannelId && p.Direction == NewPair.Direction))
                {
                    _cantAddBecause = StringResources.Pair_already_exists;
                    return false;
                }

                // A channel in one direction carries at most one tag. Example: if tag A is an
                // input on channel 3 of module M, pairing tag B as an input on M channel 3 is
                // refused and names A. Pairing B as an output on M channel 3 passes this check.
                var existingChannelPair = Pairs.FirstOrDefault(p => p.InterfaceId == NewPair.InterfaceId && p.ChannelId == NewPair.ChannelId && p.Direction == NewPair.Direction);
                if (existingChannelPair != null)
                {
                    _cantAddBecause = string.Format(StringResources.is_already_paired_with, NewPair.InterfaceAndChannelString, existingChannelPair.TagId);
                    return false;
                }

                // Only input pairs limit the tag side. A tag may be in at most one input pair,
                // while its output pairs are not limited here.
                if (NewPair.Direction == Direction.Input)
                {
                    var existingTagPair = Pairs.FirstOrDefault(p => p.TagId == NewPair.TagId && p.Direction == Direction.Input);
                    if (existingTagPair != null)
                    {
                        _cantAddBecause = string.Format(StringResources.is_already_bound_to_input_connection, NewPair.TagId, existingTagPair.InterfaceAndChannelString);
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                RaisePropertyChanged(nameof(IsAddError));
                RaisePropertyChanged(nameof(CantAddBecause));
            }
        }


        private bool CheckValidDataTypeForBinding(Tag tag)
        {
            return tag.DataType == typeof(bool) || tag.DataType.IsNumeric() || tag.DataType == typeof(TimedDouble);
        }

        private void OnEdit()
        {
            // EditPairViewModel receives SelectedPair itself. The interface is checked after
            // ShowNewDialog returns, so an interface set in the dialog decides whether the channel
            // tree event is published.
            var viewModel = new EditPairViewModel(SelectedPair);
            EditPairWindowDialog.ShowNewDialog(viewModel);
            RefreshToolbar();
            if (SelectedPair.InterfaceId == IOPair.ModbusId)
            {
                _eventAggregator?.GetEvent<UpdateChannelTreeEvent>().Publish();
            }
        }

        private bool CanEdit()
        {
            return _selectedPair != null;
        }

        private void OnRemove()
        {
            // Whether the pair is Modbus is read before Remove, and that value decides afterwards
            // whether UpdateChannelTreeEvent is published.
            bool isModbus = _selectedPair.InterfaceId == IOPair.ModbusId;
            Pairs.Remove(_selectedPair); 
            if (isModbus)
            {
                _eventAggregator?.GetEvent<UpdateChannelTreeEvent>().Publish();
            }
            RefreshToolbar();
        }

        private bool CanRemove()
        {
            return _selectedPair != null;
        }

        /// <summary>
        /// The selection is saved first and assigned again after the swap, because replacing items
        /// in a bound collection can drop the list's selection. Assigning it again also goes
        /// through the SelectedPair setter, so the move commands are re-queried for the new index.
        /// </summary>
        private void OnMoveUp()
        {
            var selectedPair = _selectedPair;
            var index = Pairs.IndexOf(_selectedPair);
            SwapPairs(index, index - 1);
            SelectedPair = selectedPair;
            RefreshToolbar();
        }

        private bool CanMoveUp()
        {
            // Example: the pair at index 0 cannot move up, and a pair at index 1 can.
            return _selectedPair != null && Pairs.IndexOf(_selectedPair) > 0;
        }

        private void OnMoveDown()
        {
            var selectedPair = _selectedPair;
            var index = Pairs.IndexOf(_selectedPair);
            SwapPairs(index, index + 1);
            SelectedPair = selectedPair;
            RefreshToolbar();
        }

        private bool CanMoveDown()
        {
            // Example: with three pairs, the one at index 2 equals Count - 1, so MoveDown is
            // disabled.
            return _selectedPair != null && Pairs.IndexOf(_selectedPair) < Pairs.Count - 1;
        }

        /// <summary>
        /// Settings are saved on the calling thread. The server update then runs on a thread-pool
        /// task, and the dialog closes at once with a true result without waiting for it. The catch
        /// here gets only exceptions from saving, starting the task or closing.
        /// </summary>
        private void OnSave()
        {
            try
            {
                SavePairSettings();
                Task.Run(() =>
                {
                    UpdateServer();
                });
                OnCloseRequest(true);
                
            }
            catch (Exception ex)
            {
                ErrorLogService.Fatal(GetType(), "Error saving module configuration", ex);
                ExceptionWindowDialog?.ShowDialog(new ExceptionWindowViewModel(ex));
            }
        }

        /// <summary>
        /// Closing with false leaves the stored settings as they were. The RegisterChangedEvent
        /// handler is removed after the close request.
        /// </summary>
        private void OnCancel()
        {
            try
            {
                OnCloseRequest(false);
                _eventAggregator?.GetEvent<RegisterChangedEvent>().Unsubscribe(OnRegisterChanged);
            }
            catch (Exception ex)
            {


                ErrorLogService.Fatal(GetType(), "Error closing module configuration window", ex);
                ExceptionWindowDialog?.ShowDialog(new ExceptionWindowViewModel(ex));
            }
        }

        /// <summary>
        /// Each call makes bound controls re-query CanExecute. For Add this reruns CanAdd, so the
        /// add error text follows the current state.
        /// </summary>
        private void RefreshToolbar()
        {
            _addCommand?.RaiseCanExecuteChanged();
            _editCommand?.RaiseCanExecuteChanged();
            _removeCommand?.RaiseCanExecuteChanged();
            _moveUpCommand?.RaiseCanExecuteChanged();
            _moveDownCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// An equal or out-of-range index makes the swap do nothing. The two indexer assignments
        /// each raise a Replace notification on Pairs, not a Move.
        /// </summary>
        private void SwapPairs(int index1, int index2)
        {
            if (index1 == index2)
            {
                return;
            }
            if (index1 < 0 || index1 >= Pairs.Count)
            {
                return;
            }
            if (index2 < 0 || index2 >= Pairs.Count)
            {
                return;
            }
            var pair1 = Pairs[index1];
            var pair2 = Pairs[index2];
            Pairs[index1] = pair2;
            Pairs[index2] = pair1;
        }

        /// <summary>
        /// Pairs whose tag cannot be resolved are skipped. The final InterfaceId check also skips
        /// any pair whose channel node left it empty.
        /// </summary>
        private void LoadPairSettings()
        {
            if (!CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
            {
                return;
            }
            var moduleManger = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOServer>()?.ModuleManager;
            if (moduleManger == null)
            {
                return;
            }
            var modules = moduleManger.AllModules;
            // Modules are grouped by name so that modules sharing a name can be told apart by a
            // position index.
            var groups = modules
                .GroupBy(m => m.Name)
                .ToList();

            // Stored pairs whose tag id string matches this watchdog tag's id use it instead of
            // the tag store result.
            var watchDogTimerTag = IOServer.CreateWatchdogTimerTag();
            var tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();

            var ioManagerSettings = ru.IOManagerSettings;
            Pairs.Clear();
            foreach (var pair in ioManagerSettings.Pairs)
            {
                var pairViewModel = new PairViewModel();

                var tag = tagStore.GetTag(TagId.TagIdFromString(pair.TagId));
                if (pair.TagId == watchDogTimerTag.Id.ToString())
                    tag = watchDogTimerTag;
                if (tag != null)
                {
                    var tagViewModel = new TagViewModel(tag);
                    pairViewModel.Update(tagViewModel);

                    // Modbus pairs get a RegisterNode built from the stored channel id, data type
                    // and direction. Other pairs need their module to still be in AllModules.
                    if (pair.InterfaceId == IOPair.ModbusId)
                    {
                        var newNode = new RegisterNode(pair.ChannelId, (DataType)pair.DataType, (Direction)pair.Direction, null);
                        pairViewModel.Update(newNode);
                    }
                    else
                    {
                        var module = modules.FirstOrDefault(m => m.UniqueId == pair.InterfaceId);
                        if (module != null)
                        {
                            if (module is BeckhoffModuleBase bkModule)
                            {
                                var pin = bkModule.StartPin;
                            }

                            var group = groups.FirstOrDefault(m => m.Key == module?.Name);
                            // Example: with two modules named X, the second gets index 2, which is
                            // IndexOf 1 plus 1. A module whose name no other module shares gets 0.
                            var index = group != null && group.Count() > 1 ? group.ToList().IndexOf(module) + 1 : 0;
                            var newNode = new ChannelNode(module, index, (DataType)pair.DataType, (Direction)pair.Direction, pair.ChannelId);
                            pairViewModel.Update(newNode);
                        }
                    }
                    // Enum fields are stored as ints and cast back here. SavePairSettings writes
                    // them with the matching int casts.
                    pairViewModel.UnitType = (UnitType)pair.UnitType;
                    pairViewModel.Units = pair.Units;
                    pairViewModel.ScalingMinimum = pair.ScalingMinimum;
                    pairViewModel.ScalingMaximum = pair.ScalingMaximum;
                    pairViewModel.DigitalInvert = pair.DigitalInvert;
                    pairViewModel.SelectedValueScale = pair.ValueScale;
                    if (!string.IsNullOrEmpty(pairViewModel.InterfaceId))
                        Pairs.Add(pairViewModel);

                }
            }
        }

        /// <summary>
        /// Replaces the stored pair list with the current Pairs in their on-screen order, skips
        /// pairs without a TagId, and assigns the settings object back.
        /// </summary>
        private void SavePairSettings()
        {
            var ioManagerSettings = ru.IOManagerSettings;

            ioManagerSettings.Pairs.Clear();
            foreach (var pair in Pairs)
            {
                if (pair.TagId != null)
                {
                    ioManagerSettings.Pairs.Add(new IOManagerPairSettings()
                    {
                        TagId = pair.TagId.ToString(),
                        InterfaceId = pair.InterfaceId,
                        ChannelId = pair.ChannelId,
                        DataType = (int)pair.DataType,
                        Direction = (int)pair.Direction,
                        ScalingMinimum = pair.ScalingMinimum,
                        ScalingMaximum = pair.ScalingMaximum,
                        UnitType = (int)pair.UnitType,
                        Units = pair.Units,
                        DigitalInvert = pair.DigitalInvert,
                        ValueScale = pair.SelectedValueScale
                    });
                }
            }

            ru.IOManagerSettings = ioManagerSettings;
        }

        /// <summary>
        /// Types for which IsFloat or IsInteger holds map to Analogue. If neither holds, bool maps
        /// to Digital, and any other type, such as string, gives null.
        /// </summary>
        public DataType? TagToModuleDataType(Type tagDataType)
        {
            if (tagDataType.IsFloat() || tagDataType.IsInteger())
                return DataType.Analogue;
            if (tagDataType == typeof(bool))
                return DataType.Digital;
            return null;
        }

        /// <summary>
        /// Runs on a thread-pool thread started by OnSave. It stops the server and polls IsRunning
        /// every 100 ms until the server has stopped. It then builds IOPair objects from Pairs,
        /// passes them to the server, sets up Modbus from the stored ModbusType and calls Start. An
        /// exception in that sequence is logged and handled by Helper.RestartWithoutModbus.
        /// </summary>
        private void UpdateServer()
        {
            var server = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOServer>();
            if (server == null)
            {
                return;
            }

            var moduleManger = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOServer>()?.ModuleManager;
            if (moduleManger == null)
            {
                return;
            }
            var modules = moduleManger.AllModules;
            try
            {
                server.Stop();
                while (server.IsRunning)
                {
                    System.Threading.Thread.Sleep(100);
                }
                var items = new List<IOPair>();
                foreach (var pair in Pairs)
                {



                    // Uses the same lookup order as CanAdd: tag store first, then the watchdog
                    // tag. A pair whose tag is not found is left out of the server's list.
                    var tag = _tagStore.GetTag(pair.TagId)
                        ?? _otherTags.FirstOrDefault(t => t.Id == pair.TagId);

                    if (tag != null)
                    {
                        // A non-Modbus pair is skipped only when its module exists and is
                        // disabled. If no module has that id, the null-conditional comparison is
                        // false and the pair is still sent.
                        if (!pair.IsModbus)
                        {
                            var isEnabledModule = modules.FirstOrDefault(m => m.UniqueId == pair.InterfaceId);
                            if (isEnabledModule?.IsEnabled == false)
                            {
                                continue;
                            }
                        }

                        // A failure while building one pair is logged, and only that pair is
                        // dropped, so the others still reach the server.
                        try
                        {
                            var item = CreateIOPair(pair, tag);
                            // A boolean pair whose DataType is not yet Digital is corrected, and
                            // the settings are rewritten so the stored value matches.
                            if (pair.TypeIsBoolean && pair.DataType != DataType.Digital)
                            {
                                pair.DataType = DataType.Digital;
                                SavePairSettings();
                            } 

                            items.Add(item);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogService.Error(GetType(), "Error adding IOPair", ex);
                        }
                    }
                }

                server.SetPairs(items);
                // Subscribers get PairConfigurationEvent after the server has the new pair list.
                _eventAggregator?.GetEvent<PairConfigurationEvent>()?.Publish();
                IModbusSynchronisation modbus = null;
                var modbusSettings = ru.IOManagerSettings.Modbus;
                // ModbusType is stored as an int, hence the casts in the case labels. Client
                // connects to the stored server address, and IPAddress.Parse throws on a malformed
                // address, which falls to the outer catch. Server builds a register map from the
                // server's Modbus pairs. Any other value leaves modbus null, and SetModbus
                // receives that null.
                switch (modbusSettings.ModbusType)
                {
                    case (int)ModbusType.Client:
                        var modbusClient = new ModbusClient();
                        modbusClient.Connect(IPAddress.Parse(modbusSettings.ServerAddress), 1500);
                        modbus = modbusClient;
                        break;
                    case (int)ModbusType.Server:
                        var config = new Dictionary<ushort, RegisterEntry>();
                        // Each Modbus pair maps its channel id to one register, keyed by that id
                        // cast to ushort; two pairs on the same register make Add throw, which
                        // is logged, and the server is restarted without a Modbus link.
                        foreach (var modbusPair in server.Pairs.Where(p => p.InterfaceId == IOPair.ModbusId))
                        {
                            config.Add((ushort)modbusPair.ChannelId, new RegisterEntry((ushort)modbusPair.ChannelId, 0, modbusPair.TagId.ToString()));
                        }
                        modbus = new ModbusServer(config);
                        break;
                }
                server.SetModbus(modbus);

                
                server.Start();
                while (server.IsRunning)
                {
                    System.Threading.Thread.Sleep(100);
                }

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error updating io server", ex);
                Helper.RestartWithoutModbus(server, GetType());
            }
        }

        /// <summary>
        /// Picks the IOPair constructor by the pair's type. Boolean pairs carry the value scale and
        /// invert flag, numeric pairs carry the scaling range, unit type, units and value scale,
        /// and any other pair carries only the value scale. Boolean is checked first, so a pair for
        /// which both flags hold is built as boolean.
        /// </summary>
        private static IOPair CreateIOPair(PairViewModel pair, Tag tag)
        {
            if (pair.TypeIsBoolean)
            {
                return new IOPair(tag, pair.InterfaceId, pair.ChannelId, pair.Direction, pair.SelectedValueScale, pair.DigitalInvert);
            }

            if (pair.TypeIsNumeric)
            {
                return new IOPair(tag, pair.InterfaceId, pair.ChannelId, pair.Direction, pair.ScalingMinimum, pair.ScalingMaximum, pair.UnitType, pair.Units, pair.SelectedValueScale);
            }

            return new IOPair(tag, pair.InterfaceId, pair.ChannelId, pair.Direction, pair.SelectedValueScale);
        }

    }
}
