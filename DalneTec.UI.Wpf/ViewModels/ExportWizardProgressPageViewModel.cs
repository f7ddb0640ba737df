/*
 * Runs the export and shows its progress. The ProgressReporter created in the constructor calls
 * back into this view model, which updates Progress and appends lines to OutputLog. RunExportAsync
 * resets both, then runs DefaultFileExporter with the shared configuration and the temperature
 * units from the display settings. It sets ExportComplete at the end whether or not the export
 * failed.
 */
using DalneTec.Common;
using DalneTec.Processors;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;

namespace DalneTec.UI.Wpf.ViewModels;

public class ExportWizardProgressPageViewModel : BindableBase, IProgressListener
{
    private DataExportConfiguration _exportConfig;
    private ProgressReporter _progressReporter;
    private bool _exportComplete;
    private double _progress;
    private string _outputLog;

    public ExportWizardProgressPageViewModel(DataExportConfiguration exportConfig)
    {
        _exportConfig = exportConfig;

        _progressReporter = new ProgressReporter();
        _progressReporter.ProgressListener = this;
    }

    public bool ExportComplete
    {
        get => _exportComplete;
        set { _exportComplete = value; RaisePropertyChanged("ExportComplete"); }
    }

    public double Progress
    {
        get => _progress;
        set { _progress = value; RaisePropertyChanged("Progress"); }
    }

    public string OutputLog
    {
        get => _outputLog;
        set { _outputLog = value; RaisePropertyChanged("OutputLog"); }
    }

    /// <summary>
    /// Each line is prefixed with a newline, so after a reset the log starts with an empty line.
    /// </summary>
    public void LogUpdated(string loggedLine) => OutputLog += "\n" + loggedLine;

    public void ProgressUpdated(double progress) => Progress = progress;

    public async Task RunExportAsync()
    {
        // do export here
        try
        {
            var unit = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings.TemperatureUnits;

            Progress = 0;

            OutputLog = "";

            var exporter = new DefaultFileExporter(_exportConfig, _progressReporter, unit);
            await exporter.RunExport();
        }
        catch (Exception ex)
        {
            // Errors are logged and also appended to the on-screen log instead of being rethrown.
            ErrorLogService.Error(this.GetType(), "Errror exporting file", ex);
            LogUpdated(ex.ToString());
        }
        finally
        {
            ExportComplete = true;
        }
    }
}
