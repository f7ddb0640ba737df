/*
 * Edits the quench distance of extrusion settings. The value is copied out of the given settings,
 * edited through QuenchDistance, and turned back into a new ExtrusionSettings by AsSettings.
 * DistanceUnit supplies the localised unit label.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Processors.Applications;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels;

public class ExtrusionSettingsWindowViewModel : BindableBase
{
    private double _quenchDistance;
    private DistanceUnits _displayUnits;
    private ExtrusionSettings _extrusionSettings;

    public ExtrusionSettingsWindowViewModel(ExtrusionSettings settings, DistanceUnits displayUnits)
    {
        _extrusionSettings = settings;
        _displayUnits = displayUnits;

        QuenchDistance = _extrusionSettings.Distance;
    }

    public double QuenchDistance
    {
        get => _quenchDistance;
        set
        {
            _quenchDistance = value;
            RaisePropertyChanged("QuenchDistance");
        }
    }

    public string DistanceUnit => _displayUnits.ToLocalisedString(true);

    public ExtrusionSettings AsSettings()
    {
        // The double is narrowed to float here, so digits beyond float precision are lost.
        return new ExtrusionSettings((float)QuenchDistance);
    }
}
