/*
 * Backs the export page where the user picks the date range. ValidateNext rejects missing or
 * reversed dates. It then queries the data log service on a background task for tags that have
 * data in that range. Only when at least one tag is found does it copy the dates into the shared
 * export configuration. IsBusy is set around the query, so a second call made while the query runs
 * returns false.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Processors;
using DalneTec.Processors.Logging;
using DalneTec.UI.Wpf.Resources;
using Ookii.Dialogs.Wpf;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DalneTec.UI.Wpf.ViewModels;

public class ExportWizardDatesPageViewModel : BindableBase
{
    private DataExportConfiguration _exportConfig;
    private CancellationToken _canceltoken;
    private DateTime? _startDate;
    private DateTime? _endDate;
    private string _errorMessage;
    private bool _isBusy;

    public ExportWizardDatesPageViewModel(DataExportConfiguration exportConfig, CancellationToken canceltoken)
    {
        _canceltoken = canceltoken;
        _exportConfig = exportConfig;

        // intialise it with some defaults
        StartDate = DateTime.Now - TimeSpan.FromDays(7);
        // The defaults cover the last seven days: opened at noon on a Monday, the range starts at
        // noon on the Monday before.
        EndDate = DateTime.Now;
    }

    public DateTime? StartDate
    {
        get => _startDate;
        set { _startDate = value; RaisePropertyChanged("StartDate"); }
    }

    public DateTime? EndDate
    {
        get => _endDate;
        set { _endDate = value; RaisePropertyChanged("EndDate"); }
    }

    public string ErrorMessage
    {
        set { _errorMessage = value; RaisePropertyChanged("IsErrored"); RaisePropertyChanged("ErrorMessage"); }
        get => _errorMessage;
    }

    public bool IsErrored => !string.IsNullOrWhiteSpace(_errorMessage);

    public List<TagId> AvailableTags { get; private set; }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            RaisePropertyChanged("IsBusy");
        }
    }

    internal async Task<bool> ValidateNext()
    {
        ErrorMessage = string.Empty;

        if (IsBusy) return false;

        if (!StartDate.HasValue || !EndDate.HasValue)
        {
            ErrorMessage = StringResources.ExportWizard_DatesEmpty;
            return false;
        }

        // Equal dates are rejected too, so the range always spans some time.
        if (StartDate.Value >= EndDate.Value)
        {
            ErrorMessage = StringResources.ExportWizard_DatesNotValid;
            return false;
        }

        IsBusy = true;

        // wait for the available tags
        await Task.Run(() => ValidateDates(), _canceltoken);

        IsBusy = false;



        if (AvailableTags.Count == 0)
        {
            ErrorMessage = StringResources.ExportWizard_NoTagsInRange;
            return false;
        }

        // wipe the error if one
        ErrorMessage = string.Empty;

        // store the result in the export config object
        _exportConfig.StartDate = StartDate.Value;
        _exportConfig.EndDate = EndDate.Value;

        return true;
    }

    private async Task ValidateDates()
    {
        var hmiService = ServiceLocator.Current.GetInstance<DataLogService>();

        // The query runs on a thread-pool task, and its result is copied into a list that becomes
        // AvailableTags.
        var results = await Task.Run(() => hmiService.QueryTagsAvailable(StartDate.Value, EndDate.Value), _canceltoken);

        AvailableTags = results.ToList();
    }
}
