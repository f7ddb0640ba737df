/*
 * Represents one report entry in a bindable list, holding its section, display name and settings,
 * and forwarding edit and delete requests to the owner through callbacks that receive the entry
 * itself.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;
using DalneTec.Common.Settings;
namespace DalneTec.UI.Wpf.ViewModels;

public class ReportListItem : BindableBase
{
    private ReportItemSettings _reportItem;

    public ReportListItem(string sectionName, string viewName, ReportItemSettings reportItem, Action<ReportListItem> editCallback, Action<ReportListItem> deleteCallback)
    {
        SectionName = sectionName;
        Name = viewName;
        _reportItem = reportItem;

        // Each command passes this entry, so one owner handler can serve every item in the list.
        EditCommand = new DelegateCommand(() => { editCallback(this); });
        DeleteCommand = new DelegateCommand(() => { deleteCallback(this); });

        UpdateDescription();
    }

    public ReportItemSettings ReportItem
    {
        get { return _reportItem; }
    }

    public ICommand EditCommand { get; private set; }

    public ICommand DeleteCommand { get; private set; }

    public string SectionName { get; }

    public string Name { get; private set; }

    public string Description { get; private set; }

    /// <summary>
    /// Raises change notifications only, so bound views re-read Name and Description; it sets
    /// neither value.
    /// </summary>
    public void UpdateDescription()
    {
        RaisePropertyChanged(nameof(Name));
        RaisePropertyChanged(nameof(Description));
    }
}
