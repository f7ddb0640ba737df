/*
 * Runs a multi-page export wizard. Every page view model shares one DataExportConfiguration
 * instance, and WizardPage is the index of the page on screen. Next moves forward only when the
 * current page's own check passes, and page 1 also hands its tags to the data-types page. Leaving
 * page 5 goes to page 6 and starts the export on the thread pool. Cancel cancels the shared token
 * and closes with false; Finish closes with true. Each command logs any exception and shows it in
 * ExceptionWindowDialog instead of letting it escape.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Processors;
using DalneTec.Tags;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels;

/// <summary>
/// ViewModel for the Data Export Wizard window
/// </summary>
public class DataExportWizardViewModel : MessageViewModel
{
    #region Fields

    /// <summary>
    /// Built once and passed to every page, so all pages work on the same configuration.
    /// </summary>
    private DataExportConfiguration _exportConfig;

    private int _wizardPage;

    /// <summary>
    /// Its token goes to the dates page and to the export task, so one Cancel reaches both.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

    #endregion
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DataExportWizardViewModel"/> class
    /// </summary>
    public DataExportWizardViewModel()
    {
        _exportConfig = new DataExportConfiguration();

        // Only the dates page is given the cancellation token here.
        ExportDatesViewModel = new ExportWizardDatesPageViewModel(_exportConfig, _cancellationTokenSource.Token);
        ExportDataTypesViewModel = new ExportWizardDataTypesPageViewModel(_exportConfig);
        ExportFileFormatViewModel = new ExportWizardFileFormatPageViewModel(_exportConfig);
        ExportLocationViewModel = new ExportWizardLocationPageViewModel(_exportConfig);
        ExportSummaryViewModel = new ExportWizardSummaryPageViewModel(_exportConfig);
        ExportProgressViewModel = new ExportWizardProgressPageViewModel(_exportConfig);
        CancelCommand = new Prism.Commands.DelegateCommand(Cancel);
        PreviousCommand = new Prism.Commands.DelegateCommand(Previous);
        NextCommand = new Prism.Commands.DelegateCommand(Next);
        FinishCommand = new Prism.Commands.DelegateCommand(Finish);
    }

    #endregion

    /// <summary>
    /// Gets or sets the dialog service
    /// </summary>
    public IDialogService ExceptionWindowDialog { get; set; }
    /// <summary>
    /// Gets or sets the current data export wizard page
    /// </summary>
    public int WizardPage
    {
        get { return _wizardPage; }
        set
        {
            _wizardPage = value;
            RaisePropertyChanged(nameof(WizardPage));
        }
    }
    /// <summary>
    /// Gets the <see cref="ExportWizardDatesPageViewModel"/>
    /// </summary>
    public ExportWizardDatesPageViewModel ExportDatesViewModel { get; }
    /// <summary>
    /// Gets the <see cref="ExportWizardDataTypesPageViewModel"/>
    /// </summary>
    public ExportWizardDataTypesPageViewModel ExportDataTypesViewModel { get; }
    /// <summary>
    /// Gets the <see cref="ExportWizardFileFormatPageViewModel"/>
    /// </summary>
    public ExportWizardFileFormatPageViewModel ExportFileFormatViewModel { get; }
    /// <summary>
    /// Gets the <see cref="ExportWizardLocationPageViewModel"/>
    /// </summary>
    public ExportWizardLocationPageViewModel ExportLocationViewModel { get; }
    /// <summary>
    /// Gets the <see cref="ExportWizardSummaryPageViewModel"/>
    /// </summary>
    public ExportWizardSummaryPageViewModel ExportSummaryViewModel { get; }
    /// <summary>
    /// Gets the <see cref="ExportWizardProgressPageViewModel"/>
    /// </summary>
    public ExportWizardProgressPageViewModel ExportProgressViewModel { get; }
    /// <summary>
    /// Gets the cancel command
    /// </summary>
    public ICommand CancelCommand { get; private set; }
    /// <summary>
    /// Gets the previous command
    /// </summary>
    public ICommand PreviousCommand { get; private set; }
    /// <summary>
    /// Gets the next command
    /// </summary>
    public ICommand NextCommand { get; private set; }
    /// <summary>
    /// Gets the finish command
    /// </summary>
    public ICommand FinishCommand { get; private set; }

    #region Methods
    /// <summary>
    /// Cancels dialog
    /// </summary>
    private void Cancel()
    {
        try
        {
            CancelTokenSource();
            OnCloseRequest(false);
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(this.GetType(), "Error while on Cancelling the layout configuration", ex, nameof(Cancel));
            ExceptionWindowViewModel exceptionWindowViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionWindowViewModel);
        }
    }
    /// <summary>
    /// Goes to previous wizard page
    /// </summary>
    private void Previous()
    {
        try
        {
            // Keeps the index from going below zero; at page 0 this does nothing.
            if (WizardPage > 0)
            {
                WizardPage--;
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(this.GetType(), $"Error while on Previous {WizardPage} the layout configuration", ex, nameof(Previous));
            ExceptionWindowViewModel exceptionWindowViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionWindowViewModel);
        }
    }
    /// <summary>
    /// Goes to next wizard page
    /// </summary>
    private async void Next()
    {
        try
        {
            // Page indexes run 0 to 6. Pages 0 and 5 have no check, and any index of 6 or more
            // falls to default and does nothing.
            switch (WizardPage)
            {
                case 0:
                    WizardPage++;
                    break;
                case 1:
                    // The only check that is awaited, so the window stays responsive while it
                    // runs.
                    if (await ExportDatesViewModel.ValidateNext())
                    {
                        // Rebuilds the data-types list each time page 1 passes, with every tag
                        // unselected. Going back to page 1 and forward again therefore clears
                        // earlier choices.
                        ExportDataTypesViewModel.AvailableTags = ExportDatesViewModel.AvailableTags.Select(x => new TagSelection(false, x.DeviceName, x.TagName)).ToList();
                        WizardPage++;
                    }
                    break;
                case 2:
                    if (ExportDataTypesViewModel.ValidateNext())
                    {
                        WizardPage++;
                    }
                    break;
                case 3:
                    if (ExportFileFormatViewModel.ValidateNext())
                    {
                        WizardPage++;
                    }
                    break;
                case 4:
                    if (ExportLocationViewModel.ValidateNext())
                    {
                        // Refreshed before the move to page 5, so the summary reflects the choices
                        // made up to page 4.
                        ExportSummaryViewModel.UpdateSummary();
                        WizardPage++;
                    }
                    break;
                case 5:
                    // Moves to the progress page before the export starts, so progress shows from
                    // the first update.
                    WizardPage++;
                    // The token only stops the task from starting if cancellation has already been
                    // requested. It does not stop an export already running unless RunExportAsync
                    // watches the token itself.
                    await Task.Run(() => ExportDataAsync(), _cancellationTokenSource.Token);
                    break;
                default:
                    break;
            }
        }

        catch (Exception ex)
        {
            ErrorLogService.Error(this.GetType(), $"Error while on Next {WizardPage} the layout configuration", ex, nameof(Next));
            ExceptionWindowViewModel exceptionWindowViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionWindowViewModel);
        }

    }
    /// <summary>
    /// Finishes dialog
    /// </summary>
    private void Finish()
    {
        try
        {
            // Closes with true; unlike Cancel, it does not touch the token source.
            OnCloseRequest(true);
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(this.GetType(), "Error while finishing the layout configuration", ex, nameof(Finish));
            ExceptionWindowViewModel exceptionWindowViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionWindowViewModel);
        }
    }
    /// <summary>
    /// Exports data asynchronously
    /// </summary>
    /// <returns>A task</returns>
    private async Task ExportDataAsync()
    {
        await ExportProgressViewModel.RunExportAsync();
    }
    /// <summary>
    /// Cancels the token source
    /// </summary>
    private void CancelTokenSource()
    {
        // Cancel must come before Dispose, because a disposed source cannot be cancelled.
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
        // Setting the field to null lets the null-conditional calls skip a second Cancel.
        _cancellationTokenSource = null;
    }
    #endregion

}
