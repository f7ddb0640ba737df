using DalneTec.Common;
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace DalneTec.Processors.ProcessControl
{
    /// <summary>
    /// Settings used by a process controller, including one or more threshold detectors
    /// </summary>
    public class ThresholdSettings
    {
        private double _upperThreshold = 1000.0;
        private double _lowerThreshold = 500.0;
        private bool _nocheck = false;
        /// <summary>
        /// Defines which thresholds are used in the calculation
        /// </summary>
        public ThresholdModes Mode { get; set; }
        /// <summary>
        /// The threshold value at which the Lower value gets returned
        /// </summary>
        public double Level { get; set; } = 1000.0;
        /// <summary>
        /// The upper threshold level of the threshold
        /// </summary>
        public double UpperThreshold
        {
            get { return _upperThreshold; }
            set
            {
                _upperThreshold = value;
                CheckThresholds();
            }
        }
        /// <summary>
        /// The lower threshold level of the threshold
        /// </summary>
        public double LowerThreshold
        {
            get { return _lowerThreshold; }
            set
            {
                _lowerThreshold = value;
                CheckThresholds();
            }
        }
        /// <summary>
        /// Keeps LowerThreshold at or below UpperThreshold by swapping them. Setting Lower to 1200
        /// while Upper is 1000 leaves Lower 1000 and Upper 1200, so a caller that reads back the
        /// value it just set may see the other one.
        /// </summary>
        private void CheckThresholds()
        {
            // Swapping is skipped only while FromXml loads the values, because the two bounds
            // arrive one at a time and an early swap would exchange a half-loaded pair.
            if (_nocheck)
            {
                return;
            }
            // Equal bounds are left as they are. Only a strict inversion swaps.
            if (_lowerThreshold > _upperThreshold)
            {
                double temp = _lowerThreshold;
                _lowerThreshold = _upperThreshold;
                _upperThreshold = temp;
            }
        }
        /// <summary>
        /// Creates a shallow copy of this instance
        /// </summary>
        /// <returns></returns>
        public ThresholdSettings ShallowCopy()
        {
            // All fields are value types, so the copy is independent. It also copies _nocheck.
            return (ThresholdSettings)MemberwiseClone();
        }
        /// <summary>
        /// Reads the threshold settings data from the given XML element
        /// </summary>
        /// <param name="settingsRoot"></param>
        /// <returns></returns>
        public static ThresholdSettings FromXml(XElement settingsRoot)
        {
            // This builds from defaults, so any element the XML lacks keeps its default value.
            var sut = new ThresholdSettings();
            // UpperBound is read before LowerBound, so if checking were on, a stored pair that
            // crossed the defaults of 1000 and 500 would be swapped partway through loading.
            sut._nocheck = true;
            if (ElementPair.SetPropertiesFromPairList(sut, ElementPairs, settingsRoot))
            {
                // Checking is turned back on only on success. The properties are not re-set, so a
                // loaded Lower above Upper stays inverted until a bound is set again.
                sut._nocheck = false;
                return sut;
            }
            // Returns null if any element is missing or any enum fails to parse, even when the
            // other properties were set.
            return null;
        }
        /// <summary>
        /// Writes the settings to an XML element
        /// </summary>
        /// <returns></returns>
        public XElement ToXml()
        {
            // Element names come from ElementPairs, not from the property names, so a rename there
            // changes the stored format.
            return ElementPair.GetElementFromPairList(this, ElementPairs, "ThresholdSettings");
        }
        /// <summary>
        /// The order of this array is the order in which FromXml applies values and ToXml writes
        /// elements.
        /// </summary>
        private static readonly ElementPair[] ElementPairs =
        {
            new ElementPair("Level", "Level"),
            new ElementPair("UpperBound", "UpperThreshold"),
            new ElementPair("LowerBound", "LowerThreshold"),
            new ElementPair("ThresholdMode", "Mode")
        };
    }
    /// <summary>
    /// Contains all the settings relative to Time Functions
    /// </summary>
    public class TimeFunctionSettings
    {
        private const int DEFAULT_AVG_TIME_MS = 1000;
        private const int DEFAULT_PEAK_ONDELAY_S = 0;
        private const int DEFAULT_PEAK_OFFDELAY_S = 0;
        private const int DEFAULT_PEAK_SAMPLETIME_MS = 5000;
        private const int DEFAULT_PEAK_DWELLTIME_MS = 2000;
        private const int DEFAULT_PEAK_THRESHOLD_C = 0;
        private const PeakPickerModes DEFAULT_PEAK_PICKER_MODE = PeakPickerModes.Hold;
        /// <summary>
        /// The setters clamp values below these minimums up to them. For example, setting
        /// AveragerTimeConstant to 200 stores 500.
        /// </summary>
        private const int MIN_AVG_TIME_MS = 500;
        private const int MIN_PEAK_SAMP_TIME_MS = 500;
        private const int MIN_PEAK_DWELL_TIME_MS = 300;
        private double _avgTimeConstant = DEFAULT_AVG_TIME_MS;
        private double _peakpickSampleTimeMs = DEFAULT_PEAK_SAMPLETIME_MS;
        private double _peakpickDwellTimeMs = DEFAULT_PEAK_DWELLTIME_MS;
        /// <summary>
        /// Both delays start at 0 and are clamped at 0, so negative input becomes 0.
        /// </summary>
        private double _onDelaySec;
        private double _offDelaySec;
        /// <summary>
        /// The selected peak picking mode
        /// </summary>
        public PeakPickerModes PeakPickerMode { get; set; }
        /// <summary>
        /// The amount of Milliseconds to sample for the running average
        /// </summary>
        public double AveragerTimeConstant
        {
            get { return _avgTimeConstant; }
            set
            {
                _avgTimeConstant = value;
                if (_avgTimeConstant < MIN_AVG_TIME_MS)
                    _avgTimeConstant = MIN_AVG_TIME_MS;
            }
        }
        /// <summary>
        /// The Celsius threshold for the peak picking
        /// </summary>
        public double PeakPickingThresholdC { get; set; }
        /// <summary>
        /// The number of seconds that the peak picker will wait
        /// before being allowed to pick a peak
        /// </summary>
        public double OnDelaySeconds
        {
            get { return _onDelaySec; }
            set
            {
                _onDelaySec = value;
                if (_onDelaySec < 0)
                    _onDelaySec = 0;
            }
        }
        /// <summary>
        /// The number of seconds that the peak picker will wait
        /// before allowing a new peak to be picked
        /// </summary>
        public double OffDelaySeconds
        {
            get { return _offDelaySec; }
            set
            {
                _offDelaySec = value;
                if (_offDelaySec < 0)
                    _offDelaySec = 0;
            }
        }
        /// <summary>
        /// The number of milliseconds that the peak picker will sample for before picking the peak
        /// </summary>
        public double PeakPickSampleTimeMs
        {
            get { return _peakpickSampleTimeMs; }
            set
            {
                _peakpickSampleTimeMs = value;
                if (_peakpickSampleTimeMs < MIN_PEAK_SAMP_TIME_MS)
                    _peakpickSampleTimeMs = MIN_PEAK_SAMP_TIME_MS;
            }
        }
        /// <summary>
        /// The number of milliseconds that the peak holder will wait before re-arming after the peak has been picked.
        /// </summary>
        public double PeakPickDwellTimeMs
        {
            get { return _peakpickDwellTimeMs; }
            set
            {
                _peakpickDwellTimeMs = value;
                if (_peakpickDwellTimeMs < MIN_PEAK_DWELL_TIME_MS)
                    _peakpickDwellTimeMs = MIN_PEAK_DWELL_TIME_MS;
            }
        }
        /// <summary>
        /// Creates a new instance of this class by
        /// reading in data from the specified XML element
        /// </summary>
        /// <param name="timeSettingsRoot"></param>
        /// <returns></returns>
        public static TimeFunctionSettings FromXml(XElement timeSettingsRoot)
        {
            TimeFunctionSettings sut = new TimeFunctionSettings();
            // Loading goes through the clamping setters, so stored values below the minimums come
            // back raised. For example, a PPDwellTime of 100 reads as 300.
            if (ElementPair.SetPropertiesFromPairList(sut, ElementPairs, timeSettingsRoot))
                return sut;
            return null;
        }
        /// <summary>
        /// Creates a shallow copy of the current instance
        /// </summary>
        /// <returns></returns>
        public TimeFunctionSettings ShallowCopy()
        {
            return (TimeFunctionSettings)MemberwiseClone();
        }
        /// <summary>
        /// Converts this instance to an XElement
        /// </summary>
        /// <returns></returns>
        public XElement ToXml()
        {
            return ElementPair.GetElementFromPairList(this, ElementPairs, "TimeSettings");
        }
        /// <summary>
        /// The order decides the set and write order. The setters here are independent, so order
        /// does not change the result.
        /// </summary>
        private static readonly ElementPair[] ElementPairs =
        {
            new ElementPair("PPDwellTime", "PeakPickDwellTimeMs"),
            new ElementPair("PPSampleTime", "PeakPickSampleTimeMs"),
            new ElementPair("OffDelay", "OffDelaySeconds"),
            new ElementPair("OnDelay", "OnDelaySeconds"),
            new ElementPair("PPThreshold", "PeakPickingThresholdC"),
            new ElementPair("AvgTime", "AveragerTimeConstant"),
            new ElementPair("PPMode", "PeakPickerMode")
        };
    }
    /// <summary>
    /// Maps XML child element names to public property names by reflection, in both directions.
    /// </summary>
    internal class ElementPair
    {
        public string ElementName { get; set; }
        public string PropertyName { get; set; }
        public ElementPair(string elementName, string propertyName)
        {
            ElementName = elementName;
            PropertyName = propertyName;
        }
        public static XElement GetElementFromPairList(object source, ElementPair[] list, string elementName)
        {
            XElement root = new XElement(elementName);
            Type sourceType = source.GetType();
            foreach (ElementPair element in list)
            {
                PropertyInfo info = sourceType.GetProperty(element.PropertyName);
                // A property name that cannot be found is skipped silently when writing. On
                // reading, the same case makes the load fail.
                if (!(info == null))
                {
                    // The value is written using XElement's own formatting. Nulls add an empty
                    // element.
                    XElement newElement = new XElement(element.ElementName, info.GetValue(source));
                    root.Add(newElement);
                }
            }
            return root;
        }
        public static bool SetPropertiesFromPairList(object destination, ElementPair[] list, XElement sourceElement)
        {
            if (sourceElement == null)
            {
                return false;
            }
            bool result = true;
            Type destinationType = destination.GetType();
            foreach (ElementPair element in list)
            {
                XElement valueElement = sourceElement.Element(element.ElementName);
                if (valueElement == null)
                {
                    // A missing element marks failure but the loop goes on, so the remaining
                    // properties are still set.
                    result = false;
                    continue;
                }
                PropertyInfo info = destinationType.GetProperty(element.PropertyName);
                if (info == null)
                {
                    result = false;
                    continue;
                }
                if (info.PropertyType.IsEnum)
                {
                    // Enums are parsed from their name text, or from a number, by Enum.TryParse.
                    // This is case-sensitive.
                    if (!Enum.TryParse(info.PropertyType, (string)valueElement, out var valueObj))
                    {
                        result = false;
                        continue;
                    }
                    info.SetValue(destination, valueObj);
                }
                else
                {
                    // InvariantCulture keeps "0.5" readable on machines whose decimal separator is
                    // a comma. Text that does not convert throws here and is not reported as
                    // false.
                    info.SetValue(destination, Convert.ChangeType((string)valueElement, info.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return result;
        }
    }
}
