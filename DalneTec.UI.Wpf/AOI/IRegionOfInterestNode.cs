/*
 * Declares what a region-of-interest node on an image must expose: its identity and numbering, the
 * underlying RegionOfInterest, alarm and warning limits, emissivity and background settings, label
 * placement and size. Most members are settable, so implementers carry editable state. Only Id,
 * Number, RegionOfInterest, RoiType and LabelMargin are read-only.
 */
namespace DalneTec.UI.Wpf.AOI
{
    using DalneTec.Common;
    using DalneTec.Common.Enumerations;
    using DalneTec.Common.Roi;
    using System.Windows;
    using System.Windows.Media;
    using Telerik.Windows.Diagrams.Core;

    public interface IRegionOfInterestNode
    {
        string Id { get; }

        int Index { get; set; }

        int Number { get; }

        string DisplayName { get; set; }

        RegionOfInterest RegionOfInterest { get; }

        RoiType RoiType { get; }

        RoiLabelType RoiLabelType { get; set; }

        AlarmStatus AlarmStatus { get; set; }

        AlarmParameter ParameterType { get; set; }

        Brush BorderColor { get; set; }

        double Height { get; set; }

        double Width { get; set; }

        /// <summary>
        /// The four limits are separate settable doubles, and the interface enforces no order
        /// between the low and high values.
        /// </summary>
        double HighAlarm { get; set; }

        double HighWarning { get; set; }

        double LowAlarm { get; set; }

        double LowWarning { get; set; }

        RoiEmissivityMode RoiEmissivityMode { get; set; }

        double Emissivity { get; set; }

        RoiBackgroundMode RoiBackgroundMode { get; set; }

        float BackgroundTemperature { get; set; }

        bool IsRoiTemperatureSelected { get; set; }

        AlarmParameter RoiTemperatureParameter { get; set; }

        string RoiTemperature { get; set; }

        Thickness LabelMargin { get; }

        Point LabelPoint { get; set; }

        Point Position { get; set; }

        RoiApplicationType RoiApplicationType { get; set; }

        RoiLabel RoiLabel { get; set; }
    }
}
