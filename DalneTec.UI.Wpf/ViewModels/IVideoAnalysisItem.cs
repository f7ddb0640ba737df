/*
 * Describes one analysis row exposed to data binding, raising INotifyPropertyChanged when its
 * values change. Min, Mean and Max are typed as strings, so they come ready to display.
 * Emissivity, background temperature and level percentage each have a Visibility for the value and
 * another for its dash. ROILevelTemperaturePercentage is the only settable member.
 */
using System.ComponentModel;
using System.Windows;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.ViewModels;

/// <summary>
/// Base indicator interface.
/// </summary>
public interface IVideoAnalysisItem : INotifyPropertyChanged
{
    string Name { get; }

    string DisplayName { get; }

    string Min { get; }

    string Mean { get; }

    string Max { get; }

    double Emissivity { get; }

    double ROILevelTemperaturePercentage { get; set; }

    Visibility ShowEmissivity { get; }
    Visibility ShowEmissivityDash { get; }
    
    double BackgroundTemperature { get; }
    Visibility ShowBackgroundTemp { get; }
    Visibility ShowBackgroundTempDash { get; }

    Visibility ShowLevelTemperaturePercentage { get; }
    Visibility ShowLevelTemperaturePercentageDash { get; }

    AlarmStatus AlarmStatus { get; }

    void RaisePropertiesChanged();
}
