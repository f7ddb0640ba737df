/*
 * Lists the Moxa and Beckhoff I/O modules found on every network adapter known to the I/O server's
 * module manager. A background refresh starts on construction. OnRefresh repeats it, and
 * IsRefreshing keeps a second refresh from starting while one runs. The adapter list is read
 * first; modules are then queried one adapter at a time, with duplicates by UniqueId dropped. The
 * result is copied into Modules on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DalneTec.Devices.Api.IO;
using DalneTec.Devices.IOModules;
using DalneTec.Devices.IOModules.Beckhoff;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Devices.IOModules.Moxa;
using DalneTec.Common;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
	public class BrowseModulesViewModel : BindableBase
	{
		private readonly ModuleManager _moduleManager;
		private DelegateCommand _refreshCommand;

		private IModuleDetails _selectedModule;
		private bool _isRefreshing;
		private List<NetworkAdaptorDetails> _networkAdaptors = new List<NetworkAdaptorDetails>();

		public ObservableCollection<IModuleDetails> Modules { get; } = new ObservableCollection<IModuleDetails>();

		public BrowseModulesViewModel()
		{
			_refreshCommand = new DelegateCommand(OnRefresh, CanRefresh);
			// A service locator must be set before construction, since the I/O server is resolved
			// here without a check.
			_moduleManager = ServiceLocator.Current.GetInstance<IOServer>().ModuleManager;
			Initialise();
		}

		public DelegateCommand RefreshCommand => _refreshCommand;

		public IModuleDetails SelectedModule
		{
			get { return _selectedModule; }
			set
			{
				_selectedModule = value; RaisePropertyChanged(nameof(SelectedModule));
			}
		}

		public bool IsRefreshing
		{
			get => _isRefreshing;
			set
			{
				_isRefreshing = value;
				RaisePropertyChanged(nameof(IsRefreshing));
				RefreshCommand.RaiseCanExecuteChanged();
			}
		}

		private void Initialise()
		{
			IsRefreshing = true;
			// The refresh command is disabled first; module listing runs in finally, so
			// IsRefreshing is reset even if the adapter query throws.
			Task.Run( () =>
			{
				Thread.Sleep(1000);
				try
				{
					BuildListOfNetworkAdapters();
				}
				finally
				{
					BuildListOfModules();
				}
			});
		}

		private void BuildListOfNetworkAdapters()
		{
			if (!_moduleManager.IsInitialised)
			{
				// If the manager is not initialised, the previous adapter list is kept.
				return;
			}
			_networkAdaptors = _moduleManager.GetNetworkAdaptors().Value;
		}

		private void BuildListOfModules()
		{
			var adaptorIndex = -1;
			try
			{
				var modules = new List<IModuleDetails>();

				if (_networkAdaptors == null)
				{
					return;
				}

				for (adaptorIndex = 0; adaptorIndex < _networkAdaptors.Count; adaptorIndex++)
				{
					// Selecting an adapter changes the manager's state, so each query below
					// searches only that adapter.
					_moduleManager.SetNetworkAdaptor(adaptorIndex);

					var response = _moduleManager.GetMoxaModules();
					if (response.ErrorCode == ModuleError.Error.NoError)
					{
						foreach (var module in response.Value)
						{	
							// A module already found on an earlier adapter or by the Moxa query
							// keeps its first entry.
							var info = modules.FirstOrDefault((m) => m.UniqueId == module.UniqueId);
							if (info == null)
							{
								modules.Add(module);
							}
						}
					}

					var beckhoffResponse = _moduleManager.GetBeckhoffModules();
					if (beckhoffResponse.ErrorCode == ModuleError.Error.NoError)
					{
						foreach (var module in beckhoffResponse.Value)
						{
							var info = modules.FirstOrDefault((m) => m.UniqueId == module.UniqueId);
							if (info == null)
							{
								modules.Add(module);
							}
						}
					}
				}

				// Modules is bound to the UI, so it is replaced on the dispatcher thread.
				Application.Current.Dispatcher.Invoke(() =>
				{
					Modules.Clear();
					Modules.AddRange(modules);
				});
			}
			catch (Exception ex)
			{
				ErrorLogService.Error(GetType(), $"Error building list of modules (adaptor index {adaptorIndex})", ex, nameof(BuildListOfModules));
			}
			finally
			{
				// Runs on the early return too, which re-enables the refresh command.
				IsRefreshing = false;
			}
		}

		public void OnRefresh()
		{
			if (_isRefreshing)
			{
				return;
			}
			// Adapters are read on the calling thread, while modules are listed in the background.
			BuildListOfNetworkAdapters();
			IsRefreshing = true;
			Task.Run(BuildListOfModules);
		}

		public bool CanRefresh()
		{
			return !_isRefreshing;
		}
	}
}
