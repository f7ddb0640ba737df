/*
 * Keeps the live view controls of the WPF display in step with the configured view list, and tells
 * a layout manager through events which panes to add, remove, show or refresh. Each
 * ViewConfiguration is mapped to a control built by a switch on its view type. UpdateViews
 * compares a new configuration list with that map, creates and registers new controls, disposes
 * dropped ones, clears their stored settings and writes the list back to settings. The map is
 * locked on itself and also answers lookups by view id, device name or type. The class also runs
 * license, calibration and disk-space alert services, assigns numbered playback device names to
 * player views, and gates feature views on the license and on basic mode.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.Licensing;
using Telerik.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.Views;
using Enumerations = DalneTec.Common.Enumerations;
using DalneTec.UI.Wpf.Constant;
using DalneTec.UI.Wpf.Views.Glass;
using DalneTec.UI.Wpf.Views.IOManager;
using DalneTec.UI.Wpf.Views.SlagDetection;
using DalneTec.UI.Wpf.Views.WCA;
using DalneTec.UI.Wpf.VideoDisplay;
using VideoDisplayControl = DalneTec.UI.Wpf.VideoDisplay.VideoDisplayControl;
using DalneTec.UI.Wpf.Views.SpotPlus;
using DalneTec.UI.Wpf.Services;
using DalneTec.Devices.Api;
using DalneTec.Processors.Recording;
using System;

namespace DalneTec.UI.Wpf
{
	public class ViewService : IDisposable, IViewService
	{
		private readonly SettingsBase _settings;
		private readonly DeviceService _deviceService;
		private readonly RadDesktopAlertManager _alertManager;
		private readonly LicenseAlertService _licenseAlertService;
		private readonly CalibrationReminderService _calibrationReminderService;
		private readonly DiskSpaceAlertService _diskSpaceAlertService;
		/// <summary>
		/// Set at the very start of Dispose, so a second call returns before unsubscribing or
		/// disposing anything twice.
		/// </summary>
		private bool _disposed;
		/// <summary>
		/// The factory is resolved from the service locator only when the license alert service
		/// first reads Value, not during construction.
		/// </summary>
		private readonly Lazy<INoLicenseWindowFactory> _noLicenseWindowFactory;
		/// <summary>
		/// Static, so player-number assignment runs one call at a time across every ViewService
		/// instance in the process, not just within one.
		/// </summary>
		private static readonly object _playerCounterLock = new object();

		// Views permitted when IsBasicMode is true in non-licensed mode
		private static readonly HashSet<Enumerations.DisplayView> _basicModeAllowedViews = new HashSet<Enumerations.DisplayView>
		{
			Enumerations.DisplayView.ImagerLive,
			Enumerations.DisplayView.ROIAnalysisView,
			Enumerations.DisplayView.SpotPlusImageView,
			Enumerations.DisplayView.SpotOverview
		};

		// Notify layout manager
		public event Action<ContentControl, ViewConfiguration> AddViewsToPane;
		public event Action<ViewConfiguration> RemoveViewFromPane;
		public event Action<ViewConfiguration> ShowViewPane;
		/// <summary>
		/// Raised during UpdateViews for custom views that were already active and are still
		/// configured, so their panes can refresh.
		/// </summary>
		public event Action<ViewConfiguration> ChangedViewPane;

		/// <summary>
		/// Hands out the dictionary the service itself mutates, not a snapshot.
		/// </summary>
		public Dictionary<ViewConfiguration, IConfigurableView> ActiveViews => _activeViews;

		/// <summary>
		/// Also serves as the lock object for every access in this class; Monitor locks are
		/// reentrant, so nested locking on the same thread, as in device removal, does not block.
		/// </summary>
		private readonly Dictionary<ViewConfiguration, IConfigurableView> _activeViews = new Dictionary<ViewConfiguration, IConfigurableView>();
		/// <summary>
		/// Alert services are created before views are registered. Views already in settings are
		/// built through RegisterViewControl, which raises no AddViewsToPane event, so they are
		/// reachable only through ActiveViews and the lookup methods. The device-removal
		/// subscription is made last, after the initial registration.
		/// </summary>
		public ViewService(SettingsBase settings)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));

			_alertManager = new RadDesktopAlertManager(AlertScreenPosition.BottomRight);

			// Resolve services from service locator
			var recordingService = ServiceLocator.Current.GetInstance<VideoRecordingService>();
			_deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
			_noLicenseWindowFactory = new Lazy<INoLicenseWindowFactory>(() => ServiceLocator.Current.GetInstance<INoLicenseWindowFactory>());

			// Initialize alert services
			_licenseAlertService = new LicenseAlertService(_alertManager, _settings, () => _noLicenseWindowFactory.Value);
			_calibrationReminderService = new CalibrationReminderService(_alertManager, _deviceService);
			_diskSpaceAlertService = new DiskSpaceAlertService(_alertManager, recordingService);

			// Subscribe to settings changes
			_settings.DisplaySettings.CalibrationReminderNotificationChanged += DisplaySettings_CalibrationReminderNotificationChanged;

			// Initialize alert services
			_licenseAlertService.Initialize();
			_diskSpaceAlertService.Initialize();

			// Register and Initialize calibration reminder service
			if (_settings.DisplaySettings.IsCalibrationReminderEnabled)
			{
				// The reminder starts only if it is enabled at construction; later toggles arrive
				// through the CalibrationReminderNotificationChanged handler.
				_calibrationReminderService.Initialize(_settings.DisplaySettings.CalibrationReminderPeriod);
			}


			// Views and their user controls management
			foreach (var viewInfo in _settings.ViewSettings.Views.ToList())
				RegisterViewControl(viewInfo);

			_settings.DeviceSettings.DeviceConfigurationChanged += DeviceSettings_DeviceConfigurationChanged;
		}

		/// <summary>
		/// Starts the reminder with the new period when enabled, or stops it when disabled,
		/// mirroring the startup check in the constructor.
		/// </summary>
		private void DisplaySettings_CalibrationReminderNotificationChanged(bool isCalibrationReminderEnabled, int calibrationReminderPeriod)
		{
			if (isCalibrationReminderEnabled)
			{
				_calibrationReminderService.Initialize(calibrationReminderPeriod);
			}
			else
			{
				_calibrationReminderService.Uninitialize();
			}
		}

		/// <summary>
		/// Only Remove changes are handled; adding or editing a device leaves the views untouched.
		/// </summary>
		private void DeviceSettings_DeviceConfigurationChanged(object sender, DeviceConfigurationChangedEventArgs e)
		{
			if (e.DeviceChangeType == DeviceChangeType.Remove)
			{
				lock (_activeViews)
				{
					// The ids are copied to a list first because RemovePane ends in
					// DeregisterView, which removes entries from _activeViews and cannot do so
					// while this query is still enumerating it.
					var viewIds = _activeViews.Values.Where(v => v.ViewConfiguration.DeviceName == e.DeviceConfiguration.DeviceName)
						.Select(v => v.ViewConfiguration.ViewId).ToList();
					foreach (var viewId in viewIds)
					{
						RemovePane(viewId);
					}
				}
			}
		}

		public void CloseAllAlerts()
		{
			_licenseAlertService?.CloseTrialModeAlerts();
			_calibrationReminderService?.CloseReminderAlerts();
			_diskSpaceAlertService?.CloseReminderAlerts();
		}

		public void CloseTrialModeAlerts()
		{
			_licenseAlertService?.CloseTrialModeAlerts();
		}

		/// <summary>
		/// TryAdd leaves an existing entry in place, so registering an equal configuration twice
		/// keeps the first control.
		/// </summary>
		private void RegisterView(ViewConfiguration viewConfig, IConfigurableView view)
		{
			lock (_activeViews)
			{
				_activeViews.TryAdd(viewConfig, view);
			}
		}

		/// <summary>
		/// The view is told it closed and is disposed before its entry is removed; a configuration
		/// that is not registered is ignored.
		/// </summary>
		private void DeregisterView(ViewConfiguration viewConfig)
		{
			lock (_activeViews)
			{
				if (_activeViews.TryGetValue(viewConfig, out var view))
				{
					view.OnClosed();
					view.Dispose();
					_activeViews.Remove(viewConfig);
				}
			}
		}

		[SuppressMessage("Usage", "LI003:Do not use Service Locator", Justification = "Lookup and get active view")]
		public IConfigurableView ResolveView(string viewId)
		{
			lock (_activeViews)
			{
				// Returns the control for the first key with a matching ViewId, or null when none
				// matches.
				var viewConfig = _activeViews.Keys.FirstOrDefault(x => x.ViewId == viewId);
				return viewConfig != null ? _activeViews[viewConfig] : null;
			}
		}

		[SuppressMessage("Usage", "LI003:Do not use Service Locator", Justification = "Lookup and get active view")]
		public IConfigurableView GetImagerLiveView(string deviceName)
		{
			lock (_activeViews)
			{
				// Only system views count here, so a custom ImagerLive view on the same device is
				// never returned.
				var viewConfig = _activeViews.Keys.FirstOrDefault(x => x.DeviceName == deviceName && x.IsSystemView && x.ViewType == Enumerations.DisplayView.ImagerLive);
				return viewConfig != null ? _activeViews[viewConfig] : null;
			}
		}

		[SuppressMessage("Usage", "LI003:Do not use Service Locator", Justification = "Lookup and get active view")]
		public IConfigurableView GetSpotPlusImageView(string deviceName)
		{
			lock (_activeViews)
			{
				var viewConfig = _activeViews.Keys.FirstOrDefault(
					x => x.DeviceName == deviceName && x.IsSystemView && x.ViewType == Enumerations.DisplayView.SpotPlusImageView);
				return viewConfig != null ? _activeViews[viewConfig] : null;
			}
		}

		[SuppressMessage("Usage", "LI003:Do not use Service Locator", Justification = "Lookup and get active view")]
		public bool ShowPane(string viewId)
		{
			// Handlers of ShowViewPane run while the lock on _activeViews is held. Returns false
			// when no active view has that id.
			lock (_activeViews)
			{
				var viewConfig = _activeViews.Keys.FirstOrDefault(x => x.ViewId == viewId);
				if (viewConfig != null)
				{
					ShowViewPane?.Invoke(viewConfig);
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Views are disposed here without OnClosed, unlike in DeregisterView.
		/// </summary>
		public void Dispose()
		{
			if (_disposed)
			{
				return;
			}

			_disposed = true;

			// Unsubscribe from events
			_settings.DisplaySettings.CalibrationReminderNotificationChanged -= DisplaySettings_CalibrationReminderNotificationChanged;
			_settings.DeviceSettings.DeviceConfigurationChanged -= DeviceSettings_DeviceConfigurationChanged;

			// Dispose alert services
			_licenseAlertService?.Dispose();
			_calibrationReminderService?.Dispose();
			_diskSpaceAlertService?.Dispose();

			// Dispose active views
			lock (_activeViews)
			{
				foreach (var view in _activeViews.Values)
				{
					view.Dispose();
				}

				_activeViews.Clear();
			}
		}

		/// <summary>
		/// Update viewControls settings
		/// </summary>
		public void UpdateViewSettings()
		{
			// Each view is updated in its own try block, so one failing view is logged and the
			// remaining views are still updated.
			lock (_activeViews)
			{
				foreach (var view in _activeViews.Values)
				{
					try
					{
						view.UpdateControlSetting();
					}
					catch (Exception ex)
					{
						ErrorLogService.Error(this.GetType(), "Error while updating controlSettings", ex);
					}
				}
			}
		}
		
		/// <summary> Get all active views by type </summary>
		public IEnumerable<IConfigurableView> GetActiveViewsByType(Enumerations.DisplayView displayView)
		{
			lock (_activeViews)
			{
				// ToList runs inside the lock, so callers get a snapshot they can enumerate after
				// the lock is released.
				return _activeViews.Values.Where(item => item.ViewConfiguration.ViewType == displayView).ToList();
			}
		}

		/// <summary>
		/// Return all custom view
		/// </summary>
		/// <returns></returns>
		public IEnumerable<ViewConfiguration> GetCustomViews()
		{
			lock (_activeViews)
			{
				return _activeViews.Keys.Where(item => !item.IsSystemView).ToList();
			}
		}

		/// <summary>
		/// Builds the full desired list from the current keys plus the new one and lets UpdateViews
		/// create it. That also rewrites the stored view list from the active keys.
		/// </summary>
		public void AddView(ViewConfiguration newView)
		{
			lock (_activeViews)
			{
				if (_activeViews.ContainsKey(newView))
				{
					return;
				}

				var views = _activeViews.Keys.ToList();
				views.Add(newView);

				UpdateViews(views);
			}
		}

		/// <summary>
		/// Keeps every active system view and replaces only the custom ones with the given list.
		/// </summary>
		public void UpdateCustomViews(List<ViewConfiguration> customViews)
		{
			var updatedViews = customViews.Concat(_activeViews.Keys.Where(x => x.IsSystemView)).ToList();
			UpdateViews(updatedViews);
		}

		/// <summary>
		/// Example: active {A, B, S} with S a system view, configured {A, C, S}. C is created and
		/// announced, B is deregistered and its settings cleared, and A alone raises
		/// ChangedViewPane because S is a system view.
		/// </summary>
		public void UpdateViews(List<ViewConfiguration> configuredViews)
		{
			var configuredSet = new HashSet<ViewConfiguration>(configuredViews);
			var addViewControls = configuredViews.Where(x => !_activeViews.ContainsKey(x)).ToList();
			var removedViewControls = _activeViews.Keys.Where(x => !configuredSet.Contains(x)).ToList();
			// Configured views that were neither added nor removed, limited to custom views.
			var notUpdatedViewControls = configuredViews.Except(addViewControls).Except(removedViewControls).Where(x => !x.IsSystemView).ToList();

			foreach (var viewControl in addViewControls)
			{
				var control = CreateViewControl(viewControl);

				if (control != null)
				{
					RegisterView(viewControl, control);
					// Handlers get the control cast to ContentControl; the view is registered
					// before the event fires, so lookups inside a handler already find it.
					OnAddViewPane(control as ContentControl, viewControl);
				}
			}

			foreach (var viewControl in removedViewControls)
			{
				DeregisterView(viewControl);
				// The view's stored control setting is removed under its ViewId, so a later view
				// with the same id starts without it.
				_settings.DisplaySettings.RemoveControlSetting(viewControl.ViewId);
				OnRemoveViewFromPane(viewControl);

				// Cleanup nested view settings
				if (viewControl.ViewType == Enumerations.DisplayView.SlagOverView)
					RemoveSDSControlSetting(viewControl.ViewId);
			}

			foreach (var viewControl in notUpdatedViewControls)
			{
				OnChangedViewPane(viewControl);
			}

			// The whole list is stored as given, including entries whose control could not be
			// created and so have no active view.
			_settings.ViewSettings.Views = configuredViews;
		}

		/// <summary>
		/// Searches the stored settings list rather than the active views; an id absent from
		/// settings does nothing.
		/// </summary>
		public void RemovePane(string viewId)
		{
			var viewInformation = _settings.ViewSettings.Views.ToList();

			var selectedView = viewInformation.FirstOrDefault(x => x.ViewId == viewId);

			if (selectedView != null)
			{
				// Remove view settings
				viewInformation.Remove(selectedView);
				UpdateViews(viewInformation);
			}
		}

		public bool IsSlagOverViewExist()
		{
			// Substring match on ViewId, so any id containing that text counts, not only ids equal
			// to it.
			return _settings.ViewSettings.Views.Any(item => item.ViewId.Contains("SlagOverView"));
		}

		/// <summary>
		/// Lazy sequence, so the license is checked each time it is enumerated. Example: ImagePro_2
		/// licensed for Glass but not SDS gives 8 base, 4 Glass and 6 common views. SpotPro_1 never
		/// gets the Glass or SDS views because IsLicensed returns false for any product other than
		/// ImagePro_2.
		/// </summary>
		internal IEnumerable<Enumerations.DisplayView> GetAvailableViews()
		{
			if (_settings.ProductCode == ProductCode.ImagePro_1) // Image System Series
			{
				yield return Enumerations.DisplayView.SpotOverview;
				yield return Enumerations.DisplayView.ScanGraph;
			}
			else if (_settings.ProductCode == ProductCode.SpotPro_1 || _settings.ProductCode == ProductCode.ImagePro_2)
			{
				yield return Enumerations.DisplayView.ImagerLive;
				yield return Enumerations.DisplayView.CalculatedImage;
				yield return Enumerations.DisplayView.ROIAnalysisView;
				yield return Enumerations.DisplayView.ImagerPlayer;
				yield return Enumerations.DisplayView.SpotPlusImageView;
				yield return Enumerations.DisplayView.Histogram;
				yield return Enumerations.DisplayView.ProfileLine;
				yield return Enumerations.DisplayView.Gauge;

				if (IsLicensed(ImageProFeatures.Glass))
				{
					yield return Enumerations.DisplayView.Glass;
					yield return Enumerations.DisplayView.GlassHistoryView;
					yield return Enumerations.DisplayView.WallTemperatureGraph;
					yield return Enumerations.DisplayView.BatchTableControl;
				}

				if (IsLicensed(ImageProFeatures.SDS))
				{
					yield return Enumerations.DisplayView.SlagOverView;
				}
			}
			else if (_settings.ProductCode == ProductCode.WCA_5) // WCA Series
			{
				yield return Enumerations.DisplayView.MapDisplay;
			}

			yield return Enumerations.DisplayView.TrendGraph;
			yield return Enumerations.DisplayView.LiveGrid;
			yield return Enumerations.DisplayView.SimpleValue;
			yield return Enumerations.DisplayView.SimpleValueInput;
			yield return Enumerations.DisplayView.IOModules;
			yield return Enumerations.DisplayView.HistoricalTrendGraph;
		}

		/// <summary>
		/// Remove SDS control settings and nested views
		/// </summary>
		/// <param name="name"></param>
		private void RemoveSDSControlSetting(string name)
		{
			// Removes every control setting whose name contains any SDS pattern; the name argument
			// is used only for the nested-view step.
			foreach (var control in _settings.DisplaySettings.ControlSettings.ToList())
			{
				if (Constants.SdsViewNamePatterns.Any(control.Name.Contains))
				{
					_settings.DisplaySettings.RemoveControlSetting(control.Name);
				}
			}

			foreach (var view in _settings.NestedViewSettings.Views.ToList())
			{
				// Only nested views whose parent is the removed slag overview are dropped.
				if (view.ParentViewId == name)
				{
					_settings.NestedViewSettings.RemoveView(view);
				}
			}

			// Each property is assigned to itself so its setter runs again after the in-place
			// removals above.
			_settings.NestedViewSettings = _settings.NestedViewSettings;
			_settings.DisplaySettings = _settings.DisplaySettings;
		}

		/// <summary>
		/// Used only at construction; a null control (unlicensed, unknown type or no player slot)
		/// is returned unregistered.
		/// </summary>
		private IConfigurableView RegisterViewControl(ViewConfiguration viewConfiguration)
		{
			// Create view control
			var viewControl = CreateViewControl(viewConfiguration);

			if (viewControl != null)
			{
				RegisterView(viewConfiguration, viewControl);
			}

			return viewControl;
		}

		/// <summary>
		/// A view with no device name gets the next free PlayerN name, written into the
		/// configuration itself. The device is then registered only if the device service does not
		/// already know it. False on either failure makes CreateViewControl return null.
		/// </summary>
		private bool EnsurePlaybackDeviceRegistered(ViewConfiguration viewInfo)
		{
			if (string.IsNullOrEmpty(viewInfo.DeviceName))
			{
				lock (_playerCounterLock)
				{
					if (!TryAssignAvailablePlaybackDeviceName(viewInfo))
					{
						ErrorLogService.Error(GetType(), $"EnsurePlaybackDeviceRegistered: No available playback device slot in range 1..{5}");
						return false;
					}
				}
			}

			var deviceType = "PlaybackDevice";
			if (_deviceService.GetDevice(viewInfo.DeviceName) == null)
			{
				if (!_deviceService.RegisterDevice(viewInfo.DeviceName, deviceType))
				{
					ErrorLogService.Error(GetType(), $"EnsurePlaybackDeviceRegistered: Failed to register playback device '{viewInfo.DeviceName}' as type '{deviceType}'");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Example: "Player3" and "player03" give 3, and "Player-1" gives -1. "Player", "PlayerX"
		/// and names without the prefix give null.
		/// </summary>
		private static int? TryGetPlayerNumber(string deviceName)
		{
			if (string.IsNullOrWhiteSpace(deviceName))
				return null;

			var prefix = "Player";
			if (!deviceName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				return null;

			var suffix = deviceName.Substring(prefix.Length);
			if (int.TryParse(suffix, out var n))
				return n;

			return null;
		}

		/// <summary>
		/// Example: configured players Player1 and Player4 plus an active Player2 leave 3 as the
		/// lowest free slot, so the view becomes Player3. With all five taken it returns false and
		/// leaves DeviceName unchanged.
		/// </summary>
		private bool TryAssignAvailablePlaybackDeviceName(ViewConfiguration viewInfo)
		{
			// Used player numbers from configured playback views (supports gaps 1,5 etc.).
			var usedNumbers = new HashSet<int>(
				_settings.ViewSettings.Views
					.Where(v => v.ViewType == Enumerations.DisplayView.ImagerPlayer)
					.Select(v => TryGetPlayerNumber(v.DeviceName))
					.Where(n => n.HasValue && n.Value >= 1 && n.Value <= 5)
					.Select(n => n.Value));

			// Already-created runtime playback views may not be in configured view settings yet.
			lock (_activeViews)
			{
				// Active player views are checked as well, since a playback view created at
				// runtime may not yet be in the stored settings.
				foreach (var active in _activeViews.Keys.Where(v => v.ViewType == Enumerations.DisplayView.ImagerPlayer))
				{
					var n = TryGetPlayerNumber(active.DeviceName);
					if (n.HasValue && n.Value >= 1 && n.Value <= 5)
						usedNumbers.Add(n.Value);
				}
			}

			// Assign the first truly available number in range 1..max.
			for (var candidate = 1; candidate <= 5; candidate++)
			{
				if (usedNumbers.Contains(candidate))
					continue;

				viewInfo.DeviceName = $"{"Player"}{candidate}";
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns null for unknown view types, for Glass-family and slag views without their
		/// license, and for player views that got no playback device. Every caller skips null
		/// results.
		/// </summary>
		private IConfigurableView CreateViewControl(ViewConfiguration viewInfo)
		{
			switch (viewInfo.ViewType)
			{
				case Enumerations.DisplayView.SpotOverview:
					return new System5OverviewControl(viewInfo);
				case Enumerations.DisplayView.ScanGraph:
					return new ActuatorControl(viewInfo);
				case Enumerations.DisplayView.ImagerLive:
					return new VideoDisplayControl(viewInfo);
				case Enumerations.DisplayView.Histogram:
					return new HistogramControl(viewInfo);
				case Enumerations.DisplayView.ProfileLine:
					return new ProfileLineControl(viewInfo);
				case Enumerations.DisplayView.TrendGraph:
					return new TrendControl(new DataDisplayManager(true), viewInfo);
				case Enumerations.DisplayView.HistoricalTrendGraph:
					return new HistoricalTrendControl(new DataDisplayManager(true), viewInfo);
				case Enumerations.DisplayView.Gauge:
					return new GaugeControl(viewInfo);
				case Enumerations.DisplayView.SimpleValue:
					return new SimpleValueControl(viewInfo);
				case Enumerations.DisplayView.ImagerPlayer:
					{
						// Device assignment and registration happen before the control is built,
						// so the control is constructed with a DeviceName already filled in.
						if (!EnsurePlaybackDeviceRegistered(viewInfo))
						{
							return null;
						}

						return new VideoDisplayControl(viewInfo);
					}
				case Enumerations.DisplayView.LiveGrid:
					return new LiveGridViewControl(viewInfo);
				case Enumerations.DisplayView.IOModules:
					return new ModulesViewControl(viewInfo);
				case Enumerations.DisplayView.SimpleValueInput:
					return new SimpleValueInputControl(viewInfo);
				case Enumerations.DisplayView.SpotPlusImageView:
					return new SpotPlusImageControl(viewInfo);
				case Enumerations.DisplayView.Glass:
					{
						if (!IsLicensed(ImageProFeatures.Glass))
							return null;
						return new GlassTileControl(viewInfo);
					}
				case Enumerations.DisplayView.WallTemperatureGraph:
					{
						if (!IsLicensed(ImageProFeatures.Glass))
							return null;
						return new WallMeasurementChartControl(viewInfo);
					}
				case Enumerations.DisplayView.BatchTableControl:
					{
						if (!IsLicensed(ImageProFeatures.Glass))
							return null;
						return new BatchTableControl(viewInfo);
					}
				case Enumerations.DisplayView.MapDisplay:
					return new MapDisplayControl(viewInfo);
				case Enumerations.DisplayView.SlagOverView:
					{
						if (!IsLicensed(ImageProFeatures.SDS))
							return null;
						// The second argument is true only when the device is named exactly
						// "SDSPlayer".
						return new SlagOverviewControl(viewInfo, viewInfo.DeviceName == "SDSPlayer");
					}
				case Enumerations.DisplayView.CalculatedImage:
					return new CalculatedImageDisplayControl(viewInfo);
				case Enumerations.DisplayView.ROIAnalysisView:
					return new AnalysisGridControlView(viewInfo);
				case Enumerations.DisplayView.GlassHistoryView:
					{
						if (!IsLicensed(ImageProFeatures.Glass))
							return null;
						return new GlassHistoryViewer(viewInfo);
					}
				default:
					return null;
			}
		}

		private void OnAddViewPane(ContentControl control, ViewConfiguration viewConfiguration)
		{
			AddViewsToPane?.Invoke(control, viewConfiguration);
		}

		private void OnRemoveViewFromPane(ViewConfiguration viewName)
		{
			RemoveViewFromPane?.Invoke(viewName);
		}

		private void OnChangedViewPane(ViewConfiguration viewName)
		{
			ChangedViewPane?.Invoke(viewName);
		}

		/// <summary>
		/// Basic mode denies every feature. Otherwise only ImagePro_2 decodes the license, and any
		/// exception while unpacking counts as unlicensed.
		/// </summary>
		internal bool IsLicensed(ImageProFeatures feature)
		{
			if (_settings.ApplicationSettings.IsBasicMode)
				return false;

			if (_settings.ProductCode == ProductCode.ImagePro_2)
			{
				try
				{
					var unpacker = new Unpacker(_settings.ProductCode);
					var licenseData = unpacker.Unpack(_settings.MachineSettings.MachineKey, _settings.LicenseSettings.LicenseKey);
					// The license features are converted through int to ImageProFeatures and
					// tested with HasFlag, so a multi-bit feature passes only if all its bits are
					// set.
					var features = (ImageProFeatures)(int)licenseData.Features;
					if (features.HasFlag(feature))
						return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true if the given view is allowed to be launched when IsBasicMode is true.
		/// Only the live feed, analysis grid, spot image and overview views are permitted.
		/// </summary>
		[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Kept for non-basic mode permissions")]
		internal bool IsViewEnabledInBasicMode(Enumerations.DisplayView view)
		{
			// Outside basic mode every view is allowed. In basic mode only the four views in
			// _basicModeAllowedViews pass.
			if (!_settings.ApplicationSettings.IsBasicMode)
				return true;
			return _basicModeAllowedViews.Contains(view);
		}
	}
}
