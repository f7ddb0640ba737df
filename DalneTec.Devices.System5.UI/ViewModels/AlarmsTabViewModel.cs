/*
 * Shows a device's alarm configuration and the alarm states it reports, with commands to save and
 * reload. ReadDeviceSettings fills the thresholds and enable switches from one AlarmSettings
 * object. It takes the current alarm states from GetAlarmFlags and gets the units and low-signal
 * availability from separate calls. WriteDeviceSettings sends back only the thresholds and enable
 * switches, packed into a new AlarmSettings; the active-alarm flags, Units and CanLowSignalAlarm
 * are display-only. Save writes, waits 100 ms and re-reads, and failures in either command are
 * logged and shown through ExceptionWindowDialog.
 */
using System;
using System.Threading;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.Devices.System5.Api;
using DalneTec.Devices.System5.Api.Settings;

namespace DalneTec.Devices.System5.UI.ViewModels;

public class AlarmsTabViewModel : BindableBase
{
    /// <summary>
    /// Null until Device is assigned; reading and writing are skipped while it is null.
    /// </summary>
    private Api.System5 _device;
	private short _highTargetThreshold;
	private short _lowTargetThreshold;
	private short _highAmbientThreshold;
	private short _lowAmbientThreshold;
    /// <summary>
    /// Alarm states as last read from the device; they change only when Device is set or when Save
    /// or Reload runs, not on their own.
    /// </summary>
    private bool _isHighTargetAlarmActive;
    private bool _isLowTargetAlarmActive;
    private bool _isHighAmbientAlarmActive;
    private bool _isLowAmbientAlarmActive;
	/// <summary>
	/// The "Mode" fields hold the enable switches taken from AlarmSettings, not the alarm states.
	/// </summary>
	private bool _isHighTargetAlarmMode;
	private bool _isLowTargetAlarmMode;
	private bool _isHighAmbientAlarmMode;
	private bool _isLowAmbientAlarmMode;
	/// <summary>
	/// True when the device mode read at the last refresh is above 2.
	/// </summary>
	private bool _canLowSignalAlarm;
	private short _lowSignalThreshold;
	private bool _isLowSignalAlarmActive;
	private bool _isLowSignalAlarmMode;
    private string _units;

    public AlarmsTabViewModel()
    {
        SaveCommand = new DelegateCommand(OnSave);
        ReloadCommand = new DelegateCommand(OnReload);
    }

    public IDialogService ExceptionWindowDialog { get; set; }

    /// <summary>
    /// Assigning the device reads at once and outside any try block, so a read error reaches the
    /// caller rather than the dialog.
    /// </summary>
    internal Api.System5 Device
    {
        get => _device;
        set
        {
            _device = value;
            ReadDeviceSettings();
        }
    }
	public short HighTargetThreshold
	{
		get => _highTargetThreshold;
		set
		{
			_highTargetThreshold = value;
			RaisePropertyChanged(nameof(HighTargetThreshold));
		}
	}

	public short LowTargetThreshold
	{
		get => _lowTargetThreshold;
		set
		{
			_lowTargetThreshold = value;
			RaisePropertyChanged(nameof(LowTargetThreshold));
		}
	}

	public short HighAmbientThreshold
	{
		get => _highAmbientThreshold;
		set
		{
			_highAmbientThreshold = value;
			RaisePropertyChanged(nameof(HighAmbientThreshold));
		}
	}

	public short LowAmbientThreshold
	{
		get => _lowAmbientThreshold;
		set
		{
			_lowAmbientThreshold = value;
			RaisePropertyChanged(nameof(LowAmbientThreshold));
		}
	}

	public bool IsHighTargetAlarmActive
	{
		get => _isHighTargetAlarmActive;
		set
		{
			_isHighTargetAlarmActive = value;
			RaisePropertyChanged(nameof(IsHighTargetAlarmActive));
		}
	}

	public bool IsLowTargetAlarmActive
	{
		get => _isLowTargetAlarmActive;
		set
		{
			_isLowTargetAlarmActive = value;
			RaisePropertyChanged(nameof(IsLowTargetAlarmActive));
		}
	}

	public bool IsHighAmbientAlarmActive
	{
		get => _isHighAmbientAlarmActive;
		set
		{
			_isHighAmbientAlarmActive = value;
			RaisePropertyChanged(nameof(IsHighAmbientAlarmActive));
		}
	}

	public bool IsLowAmbientAlarmActive
	{
		get => _isLowAmbientAlarmActive;
		set
		{
			_isLowAmbientAlarmActive = value;
			RaisePropertyChanged(nameof(IsLowAmbientAlarmActive));
		}
	}

	public bool IsHighTargetAlarmMode
	{
		get => _isHighTargetAlarmMode;
		set
		{
			_isHighTargetAlarmMode = value;
			RaisePropertyChanged(nameof(IsHighTargetAlarmMode));
		}
	}

	public bool IsLowTargetAlarmMode
	{
		get => _isLowTargetAlarmMode;
		set
		{
			_isLowTargetAlarmMode = value;
			RaisePropertyChanged(nameof(IsLowTargetAlarmMode));
		}
	}

	public bool IsHighAmbientAlarmMode
	{
		get => _isHighAmbientAlarmMode;
		set
		{
			_isHighAmbientAlarmMode = value;
			RaisePropertyChanged(nameof(IsHighAmbientAlarmMode));
		}
	}

	public bool IsLowAmbientAlarmMode
	{
		get => _isLowAmbientAlarmMode;
		set
		{
			_isLowAmbientAlarmMode = value;
			RaisePropertyChanged(nameof(IsLowAmbientAlarmMode));
		}
	}

	public bool CanLowSignalAlarm
	{
		get => _canLowSignalAlarm;
		set
		{
			_canLowSignalAlarm = value;
			RaisePropertyChanged(nameof(CanLowSignalAlarm));
		}
	}

	public short LowSignalThreshold
	{
		get => _lowSignalThreshold;
		set
		{
			_lowSignalThreshold = value;
			RaisePropertyChanged(nameof(LowSignalThreshold));
		}
	}

	public bool IsLowSignalAlarmActive
	{
		get => _isLowSignalAlarmActive;
		set
		{
			_isLowSignalAlarmActive = value;
			RaisePropertyChanged(nameof(IsLowSignalAlarmActive));
		}
	}

	public bool IsLowSignalAlarmMode
	{
		get => _isLowSignalAlarmMode;
		set
		{
			_isLowSignalAlarmMode = value;
			RaisePropertyChanged(nameof(IsLowSignalAlarmMode));
		}
	}

    public string Units
    {
        get => _units;
        set
        {
            _units = value;
            RaisePropertyChanged(nameof(Units));
        }
    }

    public ICommand SaveCommand { get; private set; }

    public ICommand ReloadCommand { get; private set; }

    private void OnSave()
    {
        try 
        {
            WriteDeviceSettings();
            // Separates the write from the read-back. The reload also refreshes the active flags,
            // so the view shows the alarm states as the device reports them after the write.
            Thread.Sleep(100);
            ReadDeviceSettings();
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Unable write device settings", ex, "OnSave");
            ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
        }
    }

    private void OnReload()
    {
        try 
        {
            ReadDeviceSettings();
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Unable read device settings", ex, "OnReload");
            ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
        }
    }

    private void ReadDeviceSettings()
    {
        if (_device == null) return;

		// Thresholds and enable switches come from one call and the live states from a second, so
		// the two sets are read at slightly different moments.
		AlarmSettings alarms = _device.GetAlarmTemps();

		HighTargetThreshold  = alarms.HighTargetThreshold;
		LowTargetThreshold   = alarms.LowTargetThreshold;
		HighAmbientThreshold = alarms.HighAmbientThreshold;
		LowAmbientThreshold  = alarms.LowAmbientThreshold;
		LowSignalThreshold   = alarms.LowSignalThreshold;

		IsHighTargetAlarmMode  = alarms.IsHighTargetEnabled;
		IsLowTargetAlarmMode   = alarms.IsLowTargetEnabled;
		IsHighAmbientAlarmMode = alarms.IsHighAmbientEnabled;
		IsLowAmbientAlarmMode  = alarms.IsLowAmbientEnabled;
		IsLowSignalAlarmMode   = alarms.IsLowSignalEnabled;

		Api.DeviceData.AlarmFlags flags = _device.GetAlarmFlags();
		IsHighTargetAlarmActive  = flags.IsHighTarget;
        IsLowTargetAlarmActive   = flags.IsLowTarget;
        IsHighAmbientAlarmActive = flags.IsHighAmbient;
        IsLowAmbientAlarmActive  = flags.IsLowAmbient;
		IsLowSignalAlarmActive   = flags.IsLowSignal;

        Units = _device.GetTemperatureUnits();
        // Example: a mode of 3 gives true and a mode of 2 gives false. The low-signal threshold
        // and switch are read whatever this result is.
        CanLowSignalAlarm = _device.GetMode() > 2;
    }
    private void WriteDeviceSettings()
    {
        if (_device == null) return;

		// The constructor arguments are positional, so this order must match the AlarmSettings
		// parameters: four thresholds, the low-signal threshold, four enable switches, then the
		// low-signal switch. Swapping two shorts or two bools would still compile. The low-signal
		// values are written even when CanLowSignalAlarm is false.
		AlarmSettings alarms = new AlarmSettings(
            HighTargetThreshold,	LowTargetThreshold,
			HighAmbientThreshold,	LowAmbientThreshold,
			LowSignalThreshold,
            IsHighTargetAlarmMode,	IsLowTargetAlarmMode,
            IsHighAmbientAlarmMode, IsLowAmbientAlarmMode,
            IsLowSignalAlarmMode
        );

		_device.SetAlarmTemps(alarms);
    }
}
