/*
 * Shows analysis statistics that a background thread polls from the device every 500 ms, plus an
 * editable analysis period with save and reset commands. The polling thread is created in the
 * constructor but starts only on the first ReadDeviceSettings with a device assigned. It runs
 * until Dispose clears its loop flag. The period is read when the device is set and written back
 * on Save, while the four temperature values are replaced on every poll.
 */
using System;
using System.Threading;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.Devices.System5.Api;

namespace DalneTec.Devices.System5.UI.ViewModels;

public class AnalysisTabViewModel : BindableBase, IDisposable
{
    private Api.System5 _device;
	private Thread _temperatureThread;
	private bool _disposed;
    /// <summary>
    /// Loop flag for ReadTemperatures; Dispose sets it to false, and the thread exits after
    /// finishing its current pass and sleep.
    /// </summary>
    private bool _runTempThread = true;
	private short _analysisPeriod;
	private double _maxAnalysisTemperature;
	private double _meanAnalysisTemperature;
	private double _minAnalysisTemperature;
	private double _ROCTargetTemperature;

    public AnalysisTabViewModel()
	{
		SaveCommand = new DelegateCommand(OnSave);
		ResetAnalysisCommand = new DelegateCommand(OnResetAnalysis);

		// A new Thread is a foreground thread, so it keeps the process running until Dispose stops
		// the loop.
		_temperatureThread = new Thread(new ParameterizedThreadStart(ReadTemperatures));
	}

    internal Api.System5 Device
    {
        get => _device;
        set
        {
            _device = value;
            ReadDeviceSettings();
        }
    }

	public IDialogService ExceptionWindowDialog { get; set; }

	public ICommand SaveCommand				{ get; private set; }
	public ICommand ResetAnalysisCommand	{ get; private set; }

	public short AnalysisPeriod
	{
		get => _analysisPeriod;
		set
		{
			_analysisPeriod = value;
			RaisePropertyChanged(nameof(AnalysisPeriod));
		}
	}

	public double MaxAnalysisTemperature
	{
		get => _maxAnalysisTemperature;
		set
		{
			_maxAnalysisTemperature = value;
			RaisePropertyChanged(nameof(MaxAnalysisTemperature));
		}
	}

	public double MeanAnalysisTemperature
	{
		get => _meanAnalysisTemperature;
		set
		{
			_meanAnalysisTemperature = value;
			RaisePropertyChanged(nameof(MeanAnalysisTemperature));
		}
	}

	public double MinAnalysisTemperature
	{
		get => _minAnalysisTemperature;
		set
		{
			_minAnalysisTemperature = value;
			RaisePropertyChanged(nameof(MinAnalysisTemperature));
		}
	}

	public double ROCTargetTemperature
	{
		get => _ROCTargetTemperature;
		set
		{
			_ROCTargetTemperature = value;
			RaisePropertyChanged(nameof(ROCTargetTemperature));
		}
	}

    private void OnSave()
    {
        try 
        {
            WriteDeviceSettings();
            Thread.Sleep(100);
            ReadDeviceSettings();
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Unable write device settings", ex, "OnSave");
            ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
        }
    }

    private void OnResetAnalysis()
    {
        try 
        {
			// Only the device is told to reset; the shown values change on the next pass of the
			// temperature loop.
			_device.ResetAnalysis();
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Unable to reset analysis", ex, "OnResetAnalysis");
            ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
        }
    }

    private void ReadDeviceSettings()
    {
        if (_device == null) return;

        AnalysisPeriod = _device.GetAnalysisPeriod();

		// The state check starts the thread only once. Later Device assignments or saves find it
		// running or sleeping and only re-read the period.
		if (_temperatureThread.ThreadState is ThreadState.Unstarted)
			_temperatureThread.Start();
    }

    private void ReadTemperatures(object state)
    {
		// The property setters run on this thread, so PropertyChanged is raised off the UI thread.
		// Exceptions are swallowed so a failed poll does not end the loop, and a failure part-way
		// leaves the earlier values updated.
		while (_runTempThread)
		{
			try
			{
				MaxAnalysisTemperature  = _device.GetMaxAnalysisTemperature();
				MeanAnalysisTemperature = _device.GetMeanAnalysisTemperature();
				MinAnalysisTemperature  = _device.GetMinAnalysisTemperature();
				ROCTargetTemperature    = _device.GetROCTargetTemperature();
			}
			catch (Exception) {}

			Thread.Sleep(500);
		}
    }

    private void WriteDeviceSettings()
    {
        if (_device == null) return;

		_device.SetAnalysisPeriod(AnalysisPeriod);
    }

	/// <summary>
	/// Calls after the first do nothing. The thread is not joined, so it may finish one more pass
	/// before it sees the cleared flag.
	/// </summary>
	public void Dispose()
	{
		if (!_disposed)
		{
			_disposed = true;

			if (_temperatureThread is not null)
			{
                _runTempThread = false;
				_temperatureThread = null;
			}
		}
	}
}
