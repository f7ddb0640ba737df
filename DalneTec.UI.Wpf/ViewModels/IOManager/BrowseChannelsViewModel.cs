/*
 * Builds a tree for choosing an I/O channel, with one branch of hardware module channels and one
 * branch of Modbus registers. OnLoaded first loads the module list, then sets a default filter.
 * Each filter change or UpdateChannelTreeEvent rebuilds the tree from that list, the current Pairs
 * and the filter. AssignPairs then links each hardware channel node to the pair bound to it. It
 * runs again whenever the Pairs collection changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Devices.Api.IO;
using DalneTec.Devices.IOModules;
using DalneTec.Devices.IOModules.Beckhoff;
using DalneTec.Devices.IOModules.Moxa;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Resources;
using Math = System.Math;
using CommonServiceLocator;
using DalneTec.UI.Wpf.HelperClasses;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
	public class BrowseChannelsViewModel : BindableBase
	{
		private readonly IEventAggregator _eventAggregator;
		private DelegateCommand _loadedCommand;
		/// <summary>
		/// Snapshot of the module manager's modules, refilled by BuildModules; AddCategory reads
		/// only this list, so it must be filled before the tree is built.
		/// </summary>
		private readonly List<IIOModule> _modules = new List<IIOModule>();
		private ObservableCollection<PairViewModel> _pairs;
		private ChannelSelectionFilter _filter;
		private const string ImagePlayer_Name = "Image Player";

		public ObservableCollection<BaseNode> Nodes { get; } = new ObservableCollection<BaseNode>();

		public ChannelSelectionFilter Filter
		{
			get => _filter;
			set
			{
				// When no filter is set, the null-conditional yields null and ?? gives true, so
				// the first value is always applied; after that, a rebuild runs only if the new
				// filter differs by Equals.
				if (!_filter?.Equals(value) ?? true)
				{
					_filter = value;
					OnFilterChanged(_filter);
				}
			}
		}

		public ObservableCollection<PairViewModel> Pairs
		{
			get { return _pairs; }
			// The handler moves from the old collection to the new one, so only the current
			// collection triggers AssignPairs.
			set
			{
				if (_pairs != null)
				{
					_pairs.CollectionChanged -= OnPairsChanged;
				}
				_pairs = value;
				if (_pairs != null)
				{
					_pairs.CollectionChanged += OnPairsChanged;
				}
			}
		}

		public ICommand LoadedCommand => _loadedCommand ?? (_loadedCommand = new DelegateCommand(OnLoaded));

		public BrowseChannelsViewModel()
		{
			if (!ServiceLocator.IsLocationProviderSet)
			{
				return;
			}

			_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
		}

		private async void OnLoaded()
		{
			// Modules must be loaded before the filter below triggers AddCategory, or the Modules
			// branch would come out empty.
			await BuildModules();

			Filter = new ChannelSelectionFilter(DataType.Digital, TagAccess.ReadWrite);

			// The Contains check stops a repeated Loaded event from adding a second subscription,
			// which would rebuild the tree twice per event.
			if (!_eventAggregator.GetEvent<UpdateChannelTreeEvent>().Contains(OnFilterChanged))
			{
				_eventAggregator?.GetEvent<UpdateChannelTreeEvent>().Subscribe(OnFilterChanged);
			}
		}

		/// <summary>
		/// Target of UpdateChannelTreeEvent: rebuilds with the filter already in place.
		/// </summary>
		private void OnFilterChanged()
		{
			OnFilterChanged(_filter);
		}

		private async void OnFilterChanged(ChannelSelectionFilter filter)
		{
			try
			{
				// The tree is emptied at once and refilled only after the background build ends,
				// so the view shows nothing in between.
				Nodes.Clear();

				var modulesRoot = new RootNode(StringResources.Modules);
				var modbusRoot = new RootNode(StringResources.Modbus);
				// The proposed new register is one above the highest Modbus channel id; e.g.
				// registers 1, 2 and 5 in use give 6.
				var max = 0;
				foreach (var pair in _pairs.Where((p) => p.InterfaceId == IOPair.ModbusId))
				{
					max = Math.Max(max, pair.ChannelId);
				}
				var newRegister = max + 1;
				// Past 65535 the lowest free register from 1 is used instead; e.g. with 65535 and
				// 1 to 3 taken it picks 4. If every register is taken, 65536 is kept.
				if (newRegister > 65535)
				{
					PairViewModel[] modbusPairs = _pairs.Where((p) => p.InterfaceId == IOPair.ModbusId).ToArray();
					for ( int i = 1; i <= 65535; i++ )
					{
						if (modbusPairs.All((p) => p.ChannelId != i))
						{
							newRegister = i;
							break;
						}
					}
				}

				// The roots are filled off the UI thread and only added to Nodes afterwards.
				await Task.Factory.StartNew(async () =>
				{
					if (filter != null)
					{
						switch (filter.DataType)
						{
							case DataType.Digital:
								// Read or ReadWrite access offers output channels: module outputs
								// plus each existing Modbus digital output pair, then a
								// new-register entry.
								if (filter.Access == TagAccess.Read || filter.Access == TagAccess.ReadWrite)
								{
									AddCategory(modulesRoot, DataType.Digital, Direction.Output, (m) => m.DOCount);
									var digitalOutputs = new CategoryNode(StringResources.Outputs);
									foreach (var pair in _pairs.Where((p) => p.IsModbus && p.DataType == DataType.Digital && p.Direction == Direction.Output))
									{
										digitalOutputs.Nodes.Add(new RegisterNode(pair.ChannelId, pair.DataType, pair.Direction) { Pair = pair });
									}
									// The same newRegister value is offered in every Modbus
									// category.
									digitalOutputs.Nodes.Add(new RegisterNode(newRegister, DataType.Digital, Direction.Output, StringResources.Use_new_register));
									modbusRoot.Nodes.Add(digitalOutputs);
								}
								// Input channels are offered for Write or ReadWrite access, except
								// for the Image Player device or an expression tag.
								if (filter.DeviceName != ImagePlayer_Name && !filter.ExpressionTag && (filter.Access == TagAccess.Write || filter.Access == TagAccess.ReadWrite))
								{
									AddCategory(modulesRoot, DataType.Digital, Direction.Input, (m) => m.DICount);
									var digitalInputs = new CategoryNode(StringResources.Inputs);
									foreach (var pair in _pairs.Where((p) => p.IsModbus && p.DataType == DataType.Digital && p.Direction == Direction.Input))
									{
										digitalInputs.Nodes.Add(new RegisterNode(pair.ChannelId, pair.DataType, pair.Direction) { Pair = pair });
									}
									digitalInputs.Nodes.Add(new RegisterNode(newRegister, DataType.Digital, Direction.Input, StringResources.Use_new_register));
									modbusRoot.Nodes.Add(digitalInputs);
								}
								break;

							case DataType.Analogue:
								if (filter.Access == TagAccess.Read || filter.Access == TagAccess.ReadWrite)
								{
									AddCategory(modulesRoot, DataType.Analogue, Direction.Output, (m) => m.AOCount);
									var analogueOutputs = new CategoryNode(StringResources.Outputs);
									foreach (var pair in _pairs.Where((p) => p.IsModbus && p.DataType == DataType.Analogue && p.Direction == Direction.Output))
									{
										analogueOutputs.Nodes.Add(new RegisterNode(pair.ChannelId, pair.DataType, pair.Direction) { Pair = pair });
									}
									analogueOutputs.Nodes.Add(new RegisterNode(newRegister, DataType.Analogue, Direction.Output, StringResources.Use_new_register));
									modbusRoot.Nodes.Add(analogueOutputs);
								}
								if (filter.DeviceName != ImagePlayer_Name && !filter.ExpressionTag && (filter.Access == TagAccess.Write || filter.Access == TagAccess.ReadWrite))
								{
									AddCategory(modulesRoot, DataType.Analogue, Direction.Input, (m) => m.AICount);
									var analogueInputs = new CategoryNode(StringResources.Inputs);
									foreach (var pair in _pairs.Where((p) => p.IsModbus && p.DataType == DataType.Analogue && p.Direction == Direction.Input))
									{
										analogueInputs.Nodes.Add(new RegisterNode(pair.ChannelId, pair.DataType, pair.Direction) { Pair = pair });
									}
									analogueInputs.Nodes.Add(new RegisterNode(newRegister, DataType.Analogue, Direction.Input, StringResources.Use_new_register));
									modbusRoot.Nodes.Add(analogueInputs);
								}
								break;
						}
					}

					// Only the Modules root is passed, because only it holds ChannelNode leaves;
					// Modbus leaves already carry their pair.
					await AssignPairs(modulesRoot);
				});

				Nodes.Add(modulesRoot);
				Nodes.Add(modbusRoot);
				// Nodes is also reported as changed as a whole, after both roots are in place.
				RaisePropertyChanged(nameof(Nodes));
			}
			catch (Exception ex)
			{
				ErrorLogService.Error(GetType(), "Error applying channel selection filter", ex, nameof(OnFilterChanged));
			}
		}

		private async void OnPairsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			await AssignPairs();
		}

		private async Task AssignPairs(BaseNode root = null)
		{
			// With no root given, the first node is used, which OnFilterChanged always makes the
			// Modules root.
			root = root ?? Nodes.FirstOrDefault();
			if (root == null)
			{
				return;
			}

			try
			{
				// The pairs are copied so the background loop reads a fixed list, even if the
				// collection changes while it runs.
				var pairs = new List<PairViewModel>(_pairs);
				await Task.Factory.StartNew(() =>
				{

					// The levels are category nodes, then ModuleNodes, then ChannelNodes; each
					// leaf is cast to ChannelNode.
					foreach (var deviceNode in root.Nodes)
					{
						foreach (var category in deviceNode.Nodes)
						{
							foreach (ChannelNode channel in category.Nodes.ConvertAll((n) => (ChannelNode)n))
							{
								// A channel matches a pair with the same module UniqueId, data
								// type, direction and channel index; with no match, Pair is set to
								// null, which clears an old link.
								channel.Pair = pairs.FirstOrDefault((p) => p.InterfaceId == channel.Module.UniqueId && p.DataType == channel.DataType && p.Direction == channel.Direction && p.ChannelId == channel.Index);
							}
						}
					}
				});
			}
			catch (Exception ex)
			{
				ErrorLogService.Error(GetType(), "Error assigning pairs", ex, nameof(AssignPairs));
				// The exception is logged and then passed on to the caller.
				throw;
			}
		}

		private async Task BuildModules()
		{
			if (!ServiceLocator.IsLocationProviderSet)
			{
				return;
			}

			try
			{
				await Task.Factory.StartNew(() =>
				{
					// If there is no I/O server or module manager, the current module list is left
					// as it is.
					var moduleManager = ServiceLocator.Current.GetInstance<IOServer>()?.ModuleManager;
					if (moduleManager == null)
					{
						return;
					}
					_modules.Clear();
					_modules.AddRange(moduleManager.AllModules);
				});
			}
			catch (Exception ex)
			{
				ErrorLogService.Error(GetType(), "Error building modules", ex, nameof(BuildModules));
			}
		}

		/// <summary>
		/// Adds one category, such as digital inputs, under parentNode, holding every module that
		/// has channels of that kind, each with its channel leaves; count gives a module's channel
		/// count for that kind.
		/// </summary>
		private void AddCategory(BaseNode parentNode, DataType dataType, Direction direction, Func<IIOModule, int> count)
		{
			try
			{
				var withChannels = _modules.Where((m) => count(m) > 0).ToList();
				if (!withChannels.Any())
				{
					// With no module having such channels, no category node is added at all.
					return;
				}
				// All modules are grouped, not just those with channels, so the numbering below
				// counts every module sharing a group key.
				var devices = _modules.GroupBy(Helper.GroupKey).ToList();

				var label = (dataType == DataType.Digital ? StringResources.Digital : StringResources.Analogue) + " " + (direction == Direction.Input ? StringResources.In : StringResources.Out);
				var root = new CategoryNode(label);
				foreach (var m in withChannels)
				{
					var similarModules = devices.FirstOrDefault((d) => d.Key == Helper.GroupKey(m));
					if (similarModules is null)
					{
						continue;
					}
					// Modules that share a group key are numbered from 1 by their place in the
					// group; a module alone in its group gets 0, which ModuleNode shows without a
					// number.
					var index = similarModules.Count() > 1 ? similarModules.IndexOf(m) + 1 : 0;

					if (count(m) <= 0)
					{
						continue;
					}

					var used = new bool[count(m)];
					if (m is BeckhoffModuleBase beckhoff)
					{
						// For Beckhoff modules, the first count entries of IsPinAvailable decide
						// which channels are listed; other modules list every channel.
						Array.Copy(beckhoff.IsPinAvailable, used, used.Length);
					}
					else
					{
						for (var i = 0; i < used.Length; ++i)
						{
							used[i] = true;
						}
					}

					// A module with no available channel is left out of the category.
					if (!used.Any((b) => b))
					{
						continue;
					}

					var module = new ModuleNode(m, index);

					if (m is BeckhoffModuleBase bk)
					{
						for (var i = 0; i < count(m); ++i)
						{
							if (used[i])
							{
								// Beckhoff leaves take their index from PinIndices, so it can
								// differ from the loop position i.
								module.Nodes.Add(new ChannelNode(m, index, dataType, direction, bk.PinIndices[i]));
							}
						}
					}
					else
					{
						for (var i = 0; i < count(m); ++i)
						{
							module.Nodes.Add(new ChannelNode(m, index, dataType, direction, i));
						}
					}

					root.Nodes.Add(module);
				}
				parentNode.Nodes.Add(root);
			}
			catch (Exception ex)
			{
				ErrorLogService.Error(GetType(), "Error building channel tree", ex, nameof(AddCategory));
			}
		}
	}

	/// <summary>
	/// Base of every tree node; children are held in a plain list, so adding children raises no
	/// change notice.
	/// </summary>
	public class BaseNode : BindableBase
	{
		public List<BaseNode> Nodes { get; } = new List<BaseNode>();

		private bool _isVisible = false;
		private bool _isExpanded = false;

		public virtual bool IsVisible
		{
			get { return _isVisible; }
			set { _isVisible = value; RaisePropertyChanged(nameof(IsVisible)); }
		}

		public virtual bool IsExpanded
		{
			get { return _isExpanded; }
			set { _isExpanded = value; RaisePropertyChanged(nameof(IsExpanded)); }
		}

		public virtual string Caption { get; } = string.Empty;

		public override string ToString()
		{
			// For example, a node captioned "Outputs" with three children shows as "Outputs (3)".
			return $"{Caption} ({Nodes.Count})";
		}
	}

	public class RootNode : BaseNode
	{
		public RootNode(string caption)
		{
			Caption = caption;
		}

		/// <summary>
		/// Root nodes start expanded.
		/// </summary>
		public override bool IsExpanded { get; set; } = true;

		public override string Caption { get; }
	}

	public class CategoryNode : BaseNode
	{
		public CategoryNode(string category)
		{
			Caption = category;
		}
		public override bool IsExpanded { get; set; } = true;

		public override string Caption { get; }
	}

	public class ModuleNode : BaseNode
	{
		public ModuleNode(IIOModule module, int moduleNumber)
		{
			Module = module;
			ModuleNumber = moduleNumber;
		}

		public override bool IsExpanded { get; set; } = true;

		public IIOModule Module { get; }

		public int ModuleNumber { get; }

		public override string Caption
		{
			get
			{
				// The number suffix appears only for modules numbered above 0, that is, modules
				// that share their group key.
				var modNum = ModuleNumber > 0 ? $"({ModuleNumber})" : "";
				return $"{Module.Address} - {Module.Name} {modNum}";
			}
		}
	}

	public class ChannelNode : BaseNode
	{
		private PairViewModel _pair;

		public ChannelNode(IIOModule module, int moduleNumber, DataType dataType, Direction direction, int index)
		{
			Module = module;
			ModuleNumber = moduleNumber;
			DataType = dataType;
			Direction = direction;
			Index = index;
		}

		public IIOModule Module { get; }

		public int ModuleNumber { get; }

		public DataType DataType { get; }

		public Direction Direction { get; }

		public int Index { get; }

		/// <summary>
		/// The caption joins the resource strings for data type and direction with the channel
		/// index, plus the bound tag id when paired.
		/// </summary>
		public override string Caption => (DataType == DataType.Digital ? StringResources.String509 : StringResources.String510) +
												  (Direction == Direction.Input ? StringResources.String507 : StringResources.String508) + Index.ToString() + 
												  (IsPaired ? " - " + Pair.TagId : string.Empty);

		public override bool IsExpanded => true;

		public PairViewModel Pair
		{
			get { return _pair; }
			set
			{
				// Caption and IsPaired are derived from the pair, so they are raised as changed as
				// well.
				_pair = value;
				RaisePropertyChanged(nameof(Pair));
				RaisePropertyChanged(nameof(Caption));
				RaisePropertyChanged(nameof(IsPaired));
			}
		}

		public bool IsPaired => _pair != null;
	}

	public class ChannelSelectionFilter
	{
		public ChannelSelectionFilter(DataType dataType, TagAccess access, string deviceName = "", bool expressionTag = false)
		{
			DeviceName = deviceName;
			DataType = dataType;
			Access = access;
			ExpressionTag = expressionTag;
		}

		public DataType DataType { get; }
		public TagAccess Access { get; }
		public string DeviceName { get; }
		public bool ExpressionTag { get; }

		public override bool Equals(object o)
		{
			var other = o as ChannelSelectionFilter;
			if (other == null)
			{
				return false;
			}

			// All four fields must match; DeviceName is compared with its own Equals.
			return DataType.Equals(other.DataType) && Access.Equals(other.Access) && ExpressionTag.Equals(other.ExpressionTag) && DeviceName.Equals(other.DeviceName);
		}

		public override int GetHashCode()
		{
			// The hash packs DataType above Access and leaves out DeviceName and ExpressionTag, so
			// equal filters still get equal hashes.
			return (((int)DataType) << 8 | ((int)Access)).GetHashCode();
		}

		public override string ToString()
		{
			return $"{DataType}, {Access}";
		}
	}

	public class RegisterNode : BaseNode
	{
		public RegisterNode(int register, DataType dataType, Direction direction, string caption = null)
		{
			Register = register;
			DataType = dataType;
			Direction = direction;
			_caption = caption;
		}

		public int Register { get; }

		public DataType DataType { get; }

		public Direction Direction { get; }

		/// <summary>
		/// An explicit caption, as given for the new-register entry, takes precedence; otherwise
		/// the register number is shown, plus the bound tag id when paired.
		/// </summary>
		public override string Caption => _caption ?? $"{Register}{(IsPaired ? " - " + Pair.TagId : "")}";

		public override bool IsExpanded => true;

		public PairViewModel Pair
		{
			get { return _pair; }
			set
			{
				_pair = value;
				RaisePropertyChanged(nameof(Pair));
				RaisePropertyChanged(nameof(Caption));
				RaisePropertyChanged(nameof(IsPaired));
			}
		}

		public bool IsPaired => _pair != null;

		private PairViewModel _pair = null;
		private string _caption = null;
	}
}
