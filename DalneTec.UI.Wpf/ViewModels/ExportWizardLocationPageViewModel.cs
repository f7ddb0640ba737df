/*
 * Backs the export page where the user chooses the destination folder and whether the export goes
 * to one file or to several. The folder starts as a subfolder of Documents named from
 * ru.ProductCode, and it can be changed with a folder browser dialog. ValidateNext copies the
 * folder and the output structure into the shared export configuration when the path is not blank.
 */
using DalneTec.Common;
using DalneTec.Processors;
using DalneTec.UI.Wpf.Resources;
using Ookii.Dialogs.Wpf;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.IO;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels;

public class ExportWizardLocationPageViewModel : MessageViewModel
{
    private DataExportConfiguration _exportConfig;
    /// <summary>
    /// Holds the enum's default value until the view sends a choice through DataOutputCommand.
    /// </summary>
    private DataExportOutputStructure _outputStructure;
    private string _selectedFolderPath;
    private string _errorMessage;

    public ExportWizardLocationPageViewModel(DataExportConfiguration exportConfig)
    {
        _exportConfig = exportConfig;

        OpenFolderBrowserCommand = new DelegateCommand(OpenFolderBrowser);
        DataOutputCommand = new DelegateCommand<string>(OnDataOutput);

        SelectedFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ru.ProductCode.ToFriendlyString());
    }

    public string SelectedFolderPath
    {
        get => _selectedFolderPath;
        set { _selectedFolderPath = value; RaisePropertyChanged("SelectedFolderPath"); }
    }

    public ICommand OpenFolderBrowserCommand { get; private set; }

    public string ErrorMessage
    {
        set { _errorMessage = value; RaisePropertyChanged("IsErrored"); RaisePropertyChanged("ErrorMessage"); }
        get => _errorMessage;
    }

    public bool IsErrored => !string.IsNullOrWhiteSpace(_errorMessage);

    public ICommand DataOutputCommand { get; private set; }

    internal bool ValidateNext()
    {
        // Only null, empty or whitespace paths are rejected. Any other text is accepted as the
        // export path.
        if (string.IsNullOrWhiteSpace(SelectedFolderPath))
        {
            ErrorMessage = StringResources.ExportWizard_FolderEmpty;
            return false;
        }

        // wipe the error if one
        ErrorMessage = string.Empty;

        _exportConfig.ExportPath = SelectedFolderPath;
        _exportConfig.OutputStructure = _outputStructure;

        return true;
    }

    private void OpenFolderBrowser()
    {
        var dialog = new VistaFolderBrowserDialog();
        dialog.Description = StringResources.DestinationFolder;
        dialog.ShowNewFolderButton = true;
        // The dialog opens at the current path, and the path changes only when the user confirms.
        dialog.SelectedPath = SelectedFolderPath;
        dialog.UseDescriptionForTitle = true;

        if (dialog.ShowDialog() == true)
        {
            SelectedFolderPath = dialog.SelectedPath;
        }
    }

    private void OnDataOutput(string param)
    {
        // Any parameter other than these two names leaves the current structure unchanged.
        switch (param)
        {
            case "SingleFile":
                _outputStructure = DataExportOutputStructure.Single;
                break;
            case "MultipleFiles":
                _outputStructure = DataExportOutputStructure.Multiple;
                break;
        }
    }
}
