/*
 * Shows the chosen export settings on the summary page, reading every value directly from the
 * shared export configuration. UpdateSummary must be called after the earlier pages have written
 * the configuration, so that bound controls re-read the four properties.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Processors;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels;

public class ExportWizardSummaryPageViewModel : BindableBase
{
    private DataExportConfiguration _exportConfig;

    public ExportWizardSummaryPageViewModel(DataExportConfiguration exportConfig)
    {
        _exportConfig = exportConfig;
    }

    internal void UpdateSummary()
    {
        RaisePropertyChanged("DateRange");
        RaisePropertyChanged("DataTypes");
        RaisePropertyChanged("FileFormat");
        RaisePropertyChanged("OutputPath");
    }

    /// <summary>
    /// Both dates use the long date pattern of the current culture.
    /// </summary>
    public string DateRange => _exportConfig.StartDate.ToLongDateString() + " - " + _exportConfig.EndDate.ToLongDateString();
    public List<string> DataTypes => _exportConfig.Tags.Select(x => x.ToString()).ToList();
    public string FileFormat => _exportConfig.FileFormat == DataExportFileFormat.XML ? "XML" : "CSV";
    public string OutputPath => _exportConfig.ExportPath;

}
