/*
 * Backs the export page where the user picks which tags to export. AvailableTags is set from
 * outside. ValidateNext checks that at least one tag is selected and, if so, writes the chosen
 * device and tag names into the shared export configuration.
 */
using DalneTec.Processors;
using DalneTec.UI.Wpf.Resources;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels;

public class ExportWizardDataTypesPageViewModel : BindableBase
{
    private DataExportConfiguration _exportConfig;
    private List<Tags.TagSelection> _availableTags;
    private string _errorMessage;

    public ExportWizardDataTypesPageViewModel(DataExportConfiguration exportConfig)
    {
        _exportConfig = exportConfig;
    }

    public List<Tags.TagSelection> AvailableTags
    {
        get => _availableTags;
        set { _availableTags = value; RaisePropertyChanged("AvailableTags"); }
    }

    public IEnumerable<Tags.TagSelection> SelectedTags
    {
        get
        {
            if (!AvailableTags.Any()) return new List<Tags.TagSelection>();
            // The Where filter runs lazily, so each enumeration reads the current IsSelected
            // flags.
            return AvailableTags.Where(x => x.IsSelected);
        }
    }

    public string ErrorMessage
    {
        // IsErrored is derived from the message, so its change is raised here as well.
        set { _errorMessage = value; RaisePropertyChanged("IsErrored"); RaisePropertyChanged("ErrorMessage"); }
        get => _errorMessage;
    }

    public bool IsErrored => !string.IsNullOrWhiteSpace(_errorMessage);

    internal bool ValidateNext()
    {
        // A failed check leaves the configuration's tags untouched.
        if (!SelectedTags.Any())
        {
            ErrorMessage = StringResources.TagsNotSelectedError;
            return false;
        }

        // wipe the error if one
        ErrorMessage = string.Empty;

        // store the result in the export config object
        _exportConfig.Tags = SelectedTags.Select(x => new Common.TagId(x.DeviceName, x.TagName)).ToList();

        return true;
    }
}
