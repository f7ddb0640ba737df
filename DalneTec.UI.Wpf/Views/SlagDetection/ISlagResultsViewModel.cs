using DalneTec.Common.Logging;
using DalneTec.Processors.Applications.SlagDetection;
using System.Windows;
using System.Windows.Controls;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.Views.SlagDetection;

/// <summary>
/// Interface for <see cref="SlagResultsView"/> and <see cref="SlagResultsViewModel"/>,
/// defines internal members that are exposed between the two.
/// </summary>
internal interface ISlagResultsViewModel
{
    /// <summary>
    /// Called when <see cref="SlagResults"/> are available. Executed by the parent <see cref="SlagResultsView"/>.
    /// </summary>
    internal void UpdateResults(SlagResults results);
}
