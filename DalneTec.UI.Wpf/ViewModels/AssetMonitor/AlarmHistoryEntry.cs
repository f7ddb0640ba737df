/*
 * Adapts one stored asset-monitor alarm into read-only display strings for an alarm history row.
 * Every property reads the wrapped alarm on each get, so nothing is cached. Refresh re-raises
 * change notifications for the four properties that track activation and acknowledgement state, so
 * a bound view picks up later changes to that alarm once Refresh is called.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Prism.Mvvm;

using DalneTec.Database.AssetMonitor.Model;
using DalneTec.Processors.Applications.AssetMonitor.Alarms;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
	[SuppressMessage("Decl", "CA1001:Types that own disposable fields should be disposable", Justification = "<Pending>")]
	public class AlarmHistoryEntry : BindableBase
	{
		/// <summary>
		/// Read on every property get; the view sees changes to this alarm only after Refresh
		/// raises the matching notifications.
		/// </summary>
		private readonly AssetMonitorAlarm _alarm;

		public AlarmHistoryEntry(AssetMonitorAlarm alarm)
		{
			_alarm = alarm;
		}


		public string FullName => _alarm.Name;

		/// <summary>
		/// A negative RoiIndex means the alarm belongs to the whole camera, so only the camera name
		/// is shown; otherwise the zero-based index is shown one-based, e.g. RoiIndex 0 on camera
		/// "Cam1" gives "Cam1 (ROI1)".
		/// </summary>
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

				// Any temperature type not matched above is shown as an empty description.
				return string.Empty;
			}
		}

		public string Active => _alarm.Active ? StringResources.Yes : StringResources.No;

		public string Acknowledged => _alarm.Acknowledged ? StringResources.Yes : StringResources.No;

		public string TimeActivated => _alarm.TimeActivated.ToString("G");

		public DateTime ActivationTime => _alarm.TimeActivated;

		/// <summary>
		/// Stays empty while the alarm is active, because the deactivation time has no meaning
		/// until the alarm ends.
		/// </summary>
		public string TimeDeactivated => !_alarm.Active ? _alarm.TimeDeactivated.ToString("G") : string.Empty;

		/// <summary>
		/// Empty until acknowledged; after that, the acknowledgement time is shown in the current
		/// culture's general date/long time format.
		/// </summary>
		public string TimeAcknowledged => !_alarm.Acknowledged ? string.Empty : _alarm.TimeAcknowledged.ToString("G");

		/// <summary>
		/// Only the state-dependent properties are re-raised; name, camera, description and
		/// activation time are treated as fixed for this alarm.
		/// </summary>
		public void Refresh()
		{
			RaisePropertyChanged(nameof(Active));
			RaisePropertyChanged(nameof(Acknowledged));
			RaisePropertyChanged(nameof(TimeDeactivated));
			RaisePropertyChanged(nameof(TimeAcknowledged));
		}
	}
}
