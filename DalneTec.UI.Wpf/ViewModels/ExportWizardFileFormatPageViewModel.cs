/*
 * Backs the export page where the user chooses CSV or XML output and, for CSV, the field
 * separator. The separator buttons send a name through CSVSeparatorCommand, which sets
 * CsvSeparator to a comma, a semicolon, a tab or the custom character. Typing a custom character
 * also makes it the current separator. ValidateNext checks the separator and writes the format
 * into the shared export configuration, along with the delimiter for CSV.
 */
using DalneTec.Common;
using DalneTec.Processors;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels;

public class ExportWizardFileFormatPageViewModel : BindableBase
{
    private DataExportConfiguration _exportConfig;

    public ExportWizardFileFormatPageViewModel(DataExportConfiguration exportConfig)
    {
        _exportConfig = exportConfig;

        CSVSeparatorCommand = new DelegateCommand<string>(CSVSeparatorSelected);

        ExportFormats = new List<string>();

        ExportFormats.Add(Format_CSV);
        ExportFormats.Add(Format_XML);

        // Starts as CSV with a comma, which matches the initial value of the custom separator
        // field.
        SelectedExportFormat = Format_CSV;
        CsvSeparator = ',';
    }

    private const string Format_CSV = "CSV";
    private const string Format_XML = "XML";

    private bool _isCsvSelected;
    private bool _isCustomSelected;
    private char _customSeparator = ',';
    private string _selectedExportFormat;
    private string _errorMessage;

    public ICommand CSVSeparatorCommand { get; private set; }

    public char CsvSeparator { get; private set; }

    public List<string> ExportFormats { get; }

    public bool IsCsvSelected
    {
        get => _isCsvSelected;
        set { _isCsvSelected = value; RaisePropertyChanged("IsCsvSelected"); }
    }

    public bool IsCustomSelected
    {
        get => _isCustomSelected;
        set { _isCustomSelected = value; RaisePropertyChanged("IsCustomSelected"); }
    }

    public string SelectedExportFormat
    {
        get => _selectedExportFormat;
        set 
        {
            _selectedExportFormat = value;
            // IsCsvSelected is recomputed on every change, so choosing XML sets it to false.
            IsCsvSelected = _selectedExportFormat == ExportWizardFileFormatPageViewModel.Format_CSV;
            RaisePropertyChanged("SelectedExportFormat");
        }
    }

    public char CustomSeparator
    {
        get => _customSeparator;
        set
        {
            _customSeparator = value;
            CsvSeparator = CustomSeparator;
            RaisePropertyChanged("CustomSeparator");
        }
    }

    public string ErrorMessage
    {
        set { _errorMessage = value; RaisePropertyChanged("IsErrored"); RaisePropertyChanged("ErrorMessage"); }
        get => _errorMessage;
    }

    public bool IsErrored => !string.IsNullOrWhiteSpace(_errorMessage);

    internal bool ValidateNext()
    {
        // Whitespace separators are refused except tab: a space fails and a tab passes.
        if (SelectedExportFormat == ExportWizardFileFormatPageViewModel.Format_CSV && (Char.IsWhiteSpace(CsvSeparator) && CsvSeparator != '\t')) //tabseparator is a whitespace char
        {
            ErrorMessage = StringResources.ExportWizard_FormatNoChar;
            return false;
        }

        // wipe the error if one
        ErrorMessage = string.Empty;

        // Any format other than the XML string maps to CSV.
        _exportConfig.FileFormat = SelectedExportFormat == Format_XML ? DataExportFileFormat.XML : DataExportFileFormat.CSV;

        // The delimiter is written only for CSV, so an XML export leaves the configuration's
        // Delimiter as it was.
        if (_exportConfig.FileFormat == DataExportFileFormat.CSV) _exportConfig.Delimiter = CsvSeparator;

        return true;
    }

    private void CSVSeparatorSelected(string csvSeparator)
    {
        // The flag is cleared first, so only the Custom case sets it again. An unknown name clears
        // the flag but keeps the previous separator.
        IsCustomSelected = false;
        switch (csvSeparator)
        {
            case "Comma":
                CsvSeparator = ',';
                break;
            case "Semicolon":
                CsvSeparator = ';';
                break;
            case "Tab":
                CsvSeparator = '\t';
                break;
            case "Custom":
                // Uses whatever custom character is currently entered.
                CsvSeparator = CustomSeparator;
                IsCustomSelected = true;
                break;
        }
    }
}
