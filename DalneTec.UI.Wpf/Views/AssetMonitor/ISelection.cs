/*
 * Contracts for a selectable list: a selection exposes named entries, each with its own selected
 * flag, plus combined and select-all flags.
 */
using System.Collections.Generic;

namespace DalneTec.UI.Wpf.Views.AssetMonitor
{
    public interface ISelection
    {
        bool IsCombined { get; set; }
        bool IsAllSelected { get; set; }
        List<ISelectionEntry> BindableItems { get; }
    }


    public interface ISelectionEntry
    {
        string Name { get; }
        bool IsSelected { get; set; }
    }

}
