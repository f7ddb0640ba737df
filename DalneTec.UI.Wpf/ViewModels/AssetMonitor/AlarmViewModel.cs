/*
 * Presents one asset-monitor alarm as an entry in the live alarm list. It turns the alarm's type,
 * level and activation state into localized text and a status brush. Double-clicking an entry
 * publishes the alarm's camera name through the Prism event aggregator as an
 * OverviewCameraSelectedEvent. Refresh re-raises only ActiveText and Color, the two properties
 * that follow activation and acknowledgement, so the caller should invoke it after the wrapped
 * alarm's state changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using CommonServiceLocator;

using Prism.Commands;
using Prism.Events;
using static DalneTec.UI.Wpf.ViewModels.AssetMonitor.Events;
using Prism.Mvvm;

using DalneTec.Database.AssetMonitor.Model;
using DalneTec.Processors.Applications.AssetMonitor.Alarms;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
	[SuppressMessage("Decl", "CA1001:Types that own disposable fields should be disposable", Justification = "<Pending>")]
	public class AlarmViewModel : BindableBase
	{
		private readonly AssetMonitorAlarm _alarm;
		/// <summary>
		/// Stays null when no service locator provider is set at construction.
		/// </summary>
		private readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// Created on the first read of AlarmDoubleClickCommand and reused on every later read.
		/// </summary>
		private DelegateCommand _alarmDoubleClickCommand;

		public AlarmViewModel(AssetMonitorAlarm alarm)
		{
			_alarm = alarm;

			// In case the bindings are delayed in the viewmodel, be sure not to throw an exception
			// for missing ServiceLocator in case we're closing down the program.
			if (ServiceLocator.IsLocationProviderSet)
			{
				_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
			}
		}


		public string FullName => _alarm.Name;

		public string CameraText => _alarm.RoiIndex < 0 ? _alarm.CameraName : string.Format("{0} (ROI{1})", _alarm.CameraName, _alarm.RoiIndex + 1);

		public string Description
		{
			get
			{
				switch (_alarm.TemperatureType)
				{
					case AlarmTemperatureTypeId.None:
						return StringResources.AssetMonitor_AlarmTypeNone;

					case AlarmTemperatureTypeId.Ambient:
						return StringResources.AssetMonitor_AlarmTypeAmbient;

					case AlarmTemperatureTypeId.Minimum:
						return StringResources.AssetMonitor_AlarmTypeMin;

					case AlarmTemperatureTypeId.Mean:
						return StringResources.AssetMonitor_AlarmTypeMean;

					case AlarmTemperatureTypeId.Maximum:
						return StringResources.AssetMonitor_AlarmTypeMax;

					case AlarmTemperatureTypeId.RateOfChange:
						return StringResources.AssetMonitor_AlarmTypeRoc;

					case AlarmTemperatureTypeId.SystemErrorState:
						return StringResources.AssetMonitor_AlarmTypeSystemError;

					case AlarmTemperatureTypeId.SystemWarning:
						return StringResources.AssetMonitor_AlarmTypeSystemWarning;

					case AlarmTemperatureTypeId.NumberOfCamerasAlarm:
						return StringResources.AssetMonitor_AlarmTypeCameraCount;

					case AlarmTemperatureTypeId.GroupErrorState:
						return StringResources.AssetMonitor_AlarmTypeGroupError;

					case AlarmTemperatureTypeId.GroupWarning:
						return StringResources.AssetMonitor_AlarmTypeGroupWarning;
				}

				// Any temperature type not matched above yields an empty description.
				return string.Empty;
			}
		}

		public string Level
		{
			get
			{
				// Level text is shown only for temperature types that carry a threshold level; an
				// unmatched level also falls through to an empty string.
				if (HasLevel)
				{
					switch (_alarm.Level)
					{
						case AlarmLevelId.LowAlarm:
							return StringResources.AssetMonitor_AlarmConfigLowAlarmTitle;

						case AlarmLevelId.LowWarning:
							return StringResources.AssetMonitor_AlarmConfigLowWarnTitle;

						case AlarmLevelId.HighWarning:
							return StringResources.AssetMonitor_AlarmConfigHighWarnTitle;

						case AlarmLevelId.HighAlarm:
							return StringResources.AssetMonitor_AlarmConfigHighAlarmTitle;
					}
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Depends on the enum's underlying order: every temperature type whose value is below
		/// SystemErrorState counts as having a level, so reordering or inserting enum members
		/// changes this result.
		/// </summary>
		public bool HasLevel => _alarm.TemperatureType < AlarmTemperatureTypeId.SystemErrorState;

		public string ActiveText
		{
			get
			{
				if (_alarm.Active)
				{
					return string.Format(Resources.StringResources.AssetMonitor_AlarmActive, _alarm.TimeActivated.ToString("G"));
				}

				// A deactivation on the same calendar day as the activation shows only its time
				// ("T"), e.g. active from 10:00 and cleared at 14:30 the same day, the end is
				// given as 14:30 without repeating the date; across days the full "G" form is
				// used.
				if (_alarm.TimeActivated.Date == _alarm.TimeDeactivated.Date)
				{
					return string.Format(Resources.StringResources.AssetMonitor_AlarmActiveTo, _alarm.TimeActivated.ToString("G"), _alarm.TimeDeactivated.ToString("T"));
				}

				return string.Format(Resources.StringResources.AssetMonitor_AlarmActiveTo, _alarm.TimeActivated.ToString("G"), _alarm.TimeDeactivated.ToString("G"));
			}
		}

		public System.Windows.Media.Brush Color
		{
			get
			{
				// Active and unacknowledged gives OrangeRed, active and acknowledged gives
				// DarkOrange; an inactive alarm is DarkGreen whether or not it was acknowledged. A
				// new brush is created on every get.
				if (_alarm.Active)
				{
					return !_alarm.Acknowledged
						? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.OrangeRed)
						: new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkOrange);
				}

				return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkGreen);
			}
		}

		public DateTime TimeActivated => _alarm.TimeActivated;

		public ICommand AlarmDoubleClickCommand
		{
			get { return _alarmDoubleClickCommand ?? (_alarmDoubleClickCommand = new DelegateCommand(OnAlarmDoubleClick)); }
		}


		/// <summary>
		/// Call after the wrapped alarm's Active, Acknowledged or deactivation time changes; the
		/// other properties are not re-raised.
		/// </summary>
		public void Refresh()
		{
			RaisePropertyChanged(nameof(ActiveText));
			RaisePropertyChanged(nameof(Color));
		}

		private void OnAlarmDoubleClick()
		{
			// The camera name is the event payload, so receivers select by name rather than by
			// alarm or ROI.
			_eventAggregator.GetEvent<OverviewCameraSelectedEvent>().Publish(_alarm.CameraName);
		}
	}
}
