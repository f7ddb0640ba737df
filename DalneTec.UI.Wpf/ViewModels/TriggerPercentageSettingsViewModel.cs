/*
 * Edits a percentage trigger: the user picks a device, one of its ROIs, a percentage, a condition
 * and one or two threshold values. The first constructor starts a new trigger with defaults, and
 * the second loads an existing one and sets IsModified, which skips the name checks and keeps the
 * stored name. Initialize must run before anything else, because choosing a device rebuilds the
 * ROI list and reselects the ROI by the id it saved. The owner calls ValidateSettings, then
 * ReadAsSettings, which writes the edited values into the same TriggerSettings instance it was
 * given.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Resources;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels
{
	public class TriggerPercentageSettingsViewModel : BindableBase
	{
		/// <summary>
		/// Id of the ROI to reselect whenever the ROI list is rebuilt. It is set only from the
		/// trigger in Initialize.
		/// </summary>
		private string _selectedRoiId;

		private TriggerConfiguration _triggerSettings;
		private TriggerSettings _trigger;
		private TemperatureUnits _units;

		private List<DeviceConfiguration> _devices;
		private DeviceConfiguration _selectedDevice;

		private ObservableCollection<RoiSelection> _rois;
		private RoiSelection _selectedRoi;

		private string _name;
		private int _percentage;

		private TriggerCondition _selectedCondition;

		private double _value1;
		private double _value2;

		private TimeSpan _triggerHoldDelay;
		private TimeSpan _triggerWait;

		private string _errorMessage;

		public TriggerPercentageSettingsViewModel(SettingsBase settings)
		{
			Initialize(settings, new TriggerSettings(TriggerType.Percentage));

			// Overrides the percentage that Initialize copied from the fresh TriggerSettings.
			_percentage = 30;

			// Setting the device again through the property rebuilds the ROI list for the first
			// device.
			SelectedDevice = Devices.FirstOrDefault();
			SelectedRoi = Rois.FirstOrDefault();

			Value1 = 500;
			Value2 = 1500;
		}

		public TriggerPercentageSettingsViewModel(TriggerSettings trigger, SettingsBase settings)
		{
			Initialize(settings, trigger);
			IsModified = true;
		}

		public bool IsModified { get; private set; }
		public List<DeviceConfiguration> Devices
		{
			get { return _devices; }
			set
			{
				// An empty device list also clears the ROI choices, since no device can be
				// selected.
				_devices = value;

				// If no devices, clear the roi combobox list
				if (_devices.Count == 0)
					Rois = null;

				RaisePropertyChanged("Devices");
			}
		}

		public DeviceConfiguration SelectedDevice
		{
			get { return _selectedDevice; }
			set
			{
				_selectedDevice = value;
				UpdateROIList();

				RaisePropertyChanged("SelectedDevice");
			}
		}

		public string TemperatureUnitText
		{
			get { return _units.ToString(); }
		}

		public ObservableCollection<RoiSelection> Rois
		{
			get { return _rois; }
			set
			{
				_rois = value;
				RaisePropertyChanged("Rois");
			}
		}

		public RoiSelection SelectedRoi
		{
			get { return _selectedRoi; }
			set
			{
				_selectedRoi = value;
				RaisePropertyChanged("SelectedRoi");
			}
		}

		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				RaisePropertyChanged("Name");
			}
		}

		public int Percentage
		{
			get { return _percentage; }
			set
			{
				_percentage = value;
				RaisePropertyChanged("Percentage");
			}
		}

		public List<Tuple<TriggerCondition, string>> AvailableConditions { get; private set; }

		public TriggerCondition SelectedCondition
		{
			get { return _selectedCondition; }
			set
			{
				_selectedCondition = value;
				RaisePropertyChanged("SelectedCondition");
				// IsValue2Visible is derived from the condition, so it has to be announced here as
				// well.
				RaisePropertyChanged("IsValue2Visible");
			}
		}

		public bool IsValue2Visible
		{
			get { return _selectedCondition == TriggerCondition.InsideRange || _selectedCondition == TriggerCondition.OutsideRange; }
		}

		public double Value1
		{
			get { return _value1; }
			set
			{
				_value1 = value;
				RaisePropertyChanged("Value1");
			}
		}

		public double Value2
		{
			get { return _value2; }
			set
			{
				_value2 = value;
				RaisePropertyChanged("Value2");
			}
		}

		public TimeSpan TriggerHoldDelay
		{
			get { return _triggerHoldDelay; }
			set
			{
				_triggerHoldDelay = value;
				RaisePropertyChanged("TriggerHoldDelay");
			}
		}

		public TimeSpan TriggerWait
		{
			get { return _triggerWait; }
			set
			{
				_triggerWait = value;
				RaisePropertyChanged("TriggerWait");
			}
		}

		public string ErrorMessage
		{
			get { return _errorMessage; }
			set
			{
				_errorMessage  = value;
				RaisePropertyChanged("ErrorMessage");
			}
		}

		/// <summary>
		/// The list is a new collection each time, not an edit of the old one. The saved ROI id is
		/// tried first, then the first ROI, and the result is null when the device has no ROIs.
		/// </summary>
		private void UpdateROIList()
		{
			var list = new ObservableCollection<RoiSelection>();

			if (SelectedDevice != null)
			{
				var roiList = SelectedDevice.RoiConfiguration.Rois.ToList();
				list.AddRange(roiList.Select(x => new RoiSelection(x)));
			}

			Rois = list;

			var selectedId = _selectedRoiId;
			if (!String.IsNullOrWhiteSpace(selectedId))
			{
				SelectedRoi = Rois.FirstOrDefault(x => x.Id == selectedId);
			}
			else
			{
				SelectedRoi = null;
			}

			if (SelectedRoi == null)
			{
				SelectedRoi = Rois.FirstOrDefault();
			}
		}

		/// <summary>
		/// Returns true when a problem was found, and leaves its message in ErrorMessage. The
		/// checks stop at the first failure.
		/// </summary>
		private bool ValidateFields()
		{

			// Name rules apply only to new triggers, because an edited trigger keeps its existing
			// name.
			if (!IsModified)
			{
				if (String.IsNullOrEmpty(Name))
				{
					ErrorMessage = StringResources.EnterTriggerName;
					return true;
				}
					
				// Any underscore anywhere in the name is rejected.
				var regx = new System.Text.RegularExpressions.Regex("_");
				var result = regx.IsMatch(Name);
				if (result)
				{
					ErrorMessage = StringResources.TriggerSettings_NoUnderscore;
					return true;
				}

				// Names are compared with ==, so a name that differs only in letter case passes.
				if (CheckTriggerNameExist())
				{
					ErrorMessage = StringResources.TriggerNamealreadyExist;
					return true;
				}
				
			}

			if (SelectedDevice == null)
			{
				ErrorMessage = StringResources.Trigger_Select_Device;
				return true;
			}

			// An ROI whose Id is empty counts as no selection.
			if (SelectedRoi == null || String.IsNullOrEmpty(SelectedRoi.Id))
			{
				ErrorMessage = StringResources.Trigger_Select_Roi;
				return true;
			}

			return false;
		}

		private bool CheckTriggerNameExist()
		{
			foreach( TriggerSettings triggerSetting in _triggerSettings.Triggers)
			{
				if (triggerSetting.Name == Name)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Turns ValidateFields' "error found" result into "settings are valid".
		/// </summary>
		public bool ValidateSettings()
		{
			if (ValidateFields())
				return false;

			return true;
		}

		/// <summary>
		/// Needs a selected device and ROI, so call it only after ValidateSettings returns true. It
		/// changes and returns the trigger object passed to the constructor rather than a copy.
		/// </summary>
		public TriggerSettings ReadAsSettings()
		{
			if (!IsModified)
				_trigger.Name = this.Name;

			_trigger.SelectedHost = SelectedDevice.DeviceName;
			_trigger.SelectedRoi = SelectedRoi.Id;
			_trigger.Percentage = this.Percentage;
			_trigger.TriggerHoldDelay = TriggerHoldDelay;
			_trigger.TriggerWait = TriggerWait;


			_trigger.Condition = SelectedCondition;

			// Only the thresholds the condition uses are written, and the other threshold keeps
			// its old value.
			switch (this._selectedCondition)
			{
				case TriggerCondition.LowThreshold:
				{
					_trigger.LowThreshold = this._value1;
					break;
				}

				case TriggerCondition.HighThreshold:
				{
					_trigger.HighThreshold = this._value1;
					break;
				}

				case TriggerCondition.InsideRange:
				case TriggerCondition.OutsideRange:
				{
					// Range bounds are put in order. With Value1 = 1500 and Value2 = 500,
					// LowThreshold becomes 500 and HighThreshold becomes 1500.
					if (this._value1 > this._value2)
					{
						_trigger.LowThreshold = this._value2;
						_trigger.HighThreshold = this._value1;
					}

					else
					{
						_trigger.LowThreshold = this._value1;
						_trigger.HighThreshold = this._value2;
					}
					break;
				}
			}

			return _trigger;
		}

		/// <summary>
		/// Fields are mostly set directly, so no notifications fire during construction.
		/// </summary>
		private void Initialize(SettingsBase settings, TriggerSettings trigger)
		{
			_trigger = trigger;
			_triggerSettings = settings.TriggerConfiguration;
			_devices = settings.DeviceSettings.Devices.ToList();
			_units = settings.DisplaySettings.TemperatureUnits;

			_name = trigger.Name;
			// The ROI id must be stored before SelectedDevice is set, because the setter's
			// UpdateROIList reads it.
			_selectedRoiId = trigger.SelectedRoi;


			SelectedDevice = _devices.FirstOrDefault(x => x.DeviceName == trigger.SelectedHost);
			// The stored percentage is cast to int for editing.
			_percentage = (int)trigger.Percentage;

			_selectedCondition = trigger.Condition;

			// Single-threshold conditions load only Value1. Other conditions leave both values at
			// 0.
			switch (_selectedCondition)
			{
				case TriggerCondition.LowThreshold:
				{
					_value1 = trigger.LowThreshold;
					break;
				}

				case TriggerCondition.HighThreshold:
				{
					_value1 = trigger.HighThreshold;
					break;
				}

				case TriggerCondition.InsideRange:
				case TriggerCondition.OutsideRange:
				{
					_value1 = trigger.LowThreshold;
					_value2 = trigger.HighThreshold;
					break;
				}
			}

			_triggerWait = trigger.TriggerWait;
			_triggerHoldDelay = trigger.TriggerHoldDelay;

			SetAvailableConditions();
		}

		/// <summary>
		/// Only the four threshold conditions are offered here. This list is built once per
		/// instance.
		/// </summary>
		private void SetAvailableConditions()
		{
			var availableConditions = new List<Tuple<TriggerCondition, string>>();

			availableConditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.HighThreshold, TriggerCondition.HighThreshold.ToLocalisedString()));
			availableConditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.LowThreshold, TriggerCondition.LowThreshold.ToLocalisedString()));
			availableConditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.InsideRange, TriggerCondition.InsideRange.ToLocalisedString()));
			availableConditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.OutsideRange, TriggerCondition.OutsideRange.ToLocalisedString()));

			AvailableConditions = availableConditions;
		}
	}
}
