using DalneTec.Common.Settings.ROIFunction;
using System.ComponentModel;

namespace DalneTec.UI.Wpf.ViewModels.ROIFunctions;

/// <summary>
/// For use with ROI functions (ex Spot, Level, ROI, etc.)
/// </summary>
public interface IFunctionSettingsViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// IsValid reports whether the current settings can be applied to Model.
    /// </summary>
    FunctionSetting Model { get; }
    bool IsValid { get; }
}
