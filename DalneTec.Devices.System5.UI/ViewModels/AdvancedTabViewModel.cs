/*
 * Presents a device's advanced settings as bindable properties and offers save, reload,
 * factory-reset and reboot commands. Assigning Device pulls every value from the device through
 * ReadDeviceSettings. Save pushes the edited values with WriteDeviceSettings, waits 100 ms and
 * reads them back, so the view shows what the device now reports. Each command catches its
 * exceptions, logs them and opens ExceptionWindowDialog, so that property must be assigned before
 * any command can fail.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using DalneTec.Common;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.Devices.System5.Api;

namespace DalneTec.Devices.System5.UI.ViewModels;

public class AdvancedTabViewModel : BindableBase
{
    /// <summary>
    /// Null until Device is assigned; both the read and the write return without doing anything
    /// while it is null.
    /// </summary>
    private Api.System5 _device;
    private short _language;
    private bool _isUpdateDisplay;
    private bool _isTestOutput;
    private short _testOutputCurrent;
    private bool _isDemoLED;
    private bool _isRawDataOutput;
    /// <summary>
    /// After a read this holds the same raw-data flag as _isRawDataOutput; the two differ only once
    /// one of them is edited, which is the case WriteDeviceSettings tests for.
    /// </summary>
    private bool _isRawDataOutputDuplicate;
    private bool _isProcessWindow;
    private short _processWindowPercentage;
    private short _duoModeHighThresholdForDetector1;
    private short _duoModeLowThresholdForDetector2;

	public AdvancedTabViewModel()
	{
		SaveCommand = new DelegateCommand(OnSave);
		ReloadCommand = new DelegateCommand(OnReload);
		FactoryResetCommand = new DelegateCommand(OnFactoryReset);
		RebootDeviceCommand = new DelegateCommand(OnRebootDevice);
	}

	public IDialogService ExceptionWindowDialog { get; set; }

	/// <summary>
	/// The read runs outside any try block, so a device error while reading reaches the code
	/// assigning Device rather than the dialog. Assigning null leaves every property at its
	/// previous value.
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

	/// <summary>
	/// Each setter raises PropertyChanged even when the value is unchanged, so a reload refreshes
	/// every binding.
	/// </summary>
	public short Language
	{
		get => _language;
		set
		{
			_language = value;
			RaisePropertyChanged(nameof(Language));
		}
	}

	public bool IsUpdateDisplay
	{
		get => _isUpdateDisplay;
		set
		{
			_isUpdateDisplay = value;
			RaisePropertyChanged(nameof(IsUpdateDisplay));
		}
	}

	public bool IsTestOutput
	{
		get => _isTestOutput;
		set
		{
			_isTestOutput = value;
			RaisePropertyChanged(nameof(IsTestOutput));
		}
	}

	public short TestOutputCurrent
	{
		get => _testOutputCurrent;
		set
		{
			_testOutputCurrent = value;
			RaisePropertyChanged(nameof(TestOutputCurrent));
		}
	}

	public bool IsDemoLED
	{
		get => _isDemoLED;
		set
		{
			_isDemoLED = value;
			RaisePropertyChanged(nameof(IsDemoLED));
		}
	}

	public bool IsRawDataOutput
	{
		get => _isRawDataOutput;
		set
		{
			_isRawDataOutput = value;
			RaisePropertyChanged(nameof(IsRawDataOutput));
		}
	}

	public bool IsRawDataOutputDuplicate
	{
		get => _isRawDataOutputDuplicate;
		set
		{
			_isRawDataOutputDuplicate = value;
			RaisePropertyChanged(nameof(IsRawDataOutputDuplicate));
		}
	}

	public bool IsProcessWindow
	{
		get => _isProcessWindow;
		set
		{
			_isProcessWindow = value;
			RaisePropertyChanged(nameof(IsProcessWindow));
		}
	}

	public short ProcessWindowPercentage
	{
		get => _processWindowPercentage;
		set
		{
			_processWindowPercentage = value;
			RaisePropertyChanged(nameof(ProcessWindowPercentage));
		}
	}

	public short DuoModeHighThresholdForDetector1
	{
		get => _duoModeHighThresholdForDetector1;
		set
		{
			_duoModeHighThresholdForDetector1 = value;
			RaisePropertyChanged(nameof(DuoModeHighThresholdForDetector1));
		}
	}

	public short DuoModeLowThresholdForDetector2
	{
		get => _duoModeLowThresholdForDetector2;
		set
		{
			_duoModeLowThresholdForDetector2 = value;
			RaisePropertyChanged(nameof(DuoModeLowThresholdForDetector2));
		}
	}

    public ICommand SaveCommand { get; private set; }

    public ICommand ReloadCommand { get; private set; }

    public ICommand FactoryResetCommand { get; private set; }

    public ICommand RebootDeviceCommand { get; private set; }

    private void OnSave()
    {
        try 
        {
            WriteDeviceSettings();
            // Short pause between the last write and the read-back; the reload then replaces the
            // typed values with whatever the device reports.
            System.Threading.Thread.Sleep(100);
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

    /// <summary>
    /// Only the reset is sent; the properties keep their old values until Reload or Save reads the
    /// device again.
    /// </summary>
    private void OnFactoryReset()
    {
        try
        {
			_device.FactoryReset();
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Unable reset device", ex, "OnFactoryReset");
            ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
        }
    }

    private void OnRebootDevice()
    {
        try
        {
			_device.Reboot();
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Unable reboot settings", ex, "OnRebootDevice");
            ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
        }
    }

    /// <summary>
    /// Each value is a separate device call, so an exception part-way leaves the earlier properties
    /// updated and the later ones stale.
    /// </summary>
    private void ReadDeviceSettings()
    {
        if (_device == null) return;

        Language = _device.GetLanguage();
        IsUpdateDisplay = _device.GetUpdateDisplayFlag();

		IsDemoLED = _device.GetDemoLED();

		// Both properties get the device value, which marks the flag as unchanged until one of
		// them is edited.
		IsRawDataOutput = IsRawDataOutputDuplicate = _device.GetRawDataOutFlag();

		IsProcessWindow = _device.GetProcessWindowStatus();
		ProcessWindowPercentage = _device.GetProcessWindowPercentage();

		DuoModeHighThresholdForDetector1 = _device.GetDuoModeHighThresholdForDetector1();
		DuoModeLowThresholdForDetector2  = _device.GetDuoModeLowThresholdForDetector2();

        IsTestOutput = _device.GetCalCurrentOutFlag();
        TestOutputCurrent = _device.GetCalCurrent();
    }

    private void WriteDeviceSettings()
    {
        if (_device == null) return;

		_device.SetLanguage(Language);
		_device.SetDemoLED(IsDemoLED);

		// Sends the flag only when it changed since the last read, and sends the Duplicate value.
		// Example: a read gives true for both; the Duplicate is cleared to false; on save the two
		// differ, so SetRawDataOutFlag(false) is called, and the read-back then sets both to
		// false.
		if (IsRawDataOutput != IsRawDataOutputDuplicate)
			_device.SetRawDataOutFlag(IsRawDataOutputDuplicate);

		_device.SetProcessWindowStatus(IsProcessWindow);
		_device.SetProcessWindowPercentage(ProcessWindowPercentage);

		_device.SetDuoModeHighThresholdForDetector1(DuoModeHighThresholdForDetector1);
		_device.SetDuoModeLowThresholdForDetector2(DuoModeLowThresholdForDetector2);

        _device.SetCalCurrentOutFlag(IsTestOutput);
        _device.SetCalCurrent(TestOutputCurrent);
    }
}
