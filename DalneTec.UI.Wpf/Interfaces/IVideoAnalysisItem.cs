/*
 * Describes one analysis row for binding in the user interface, raising INotifyPropertyChanged
 * when its values change. Min, Mean and Max are strings, so they arrive already formatted.
 * Emissivity, background temperature and level percentage each come with two Visibility
 * properties, one for the value and one for its dash. RaisePropertiesChanged lets a caller ask for
 * property change notifications.
 */
using System.ComponentModel;
using System.Windows;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.Interfaces;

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
