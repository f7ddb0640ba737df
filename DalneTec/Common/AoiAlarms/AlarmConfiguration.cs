/*
 * Holds four thresholds for one alarm parameter and keeps them ordered as LowAlarm < LowWarning <
 * HighWarning < HighAlarm. Each setter checks a new value against the other three current values
 * and silently ignores it if that order would break. The constructors write the fields directly
 * and skip the check. It round-trips through a comma-separated invariant-culture string and
 * through an XML element, and it falls back to the default configuration when the input is empty,
 * null or fails in XML parsing.
 */
using System.Globalization;
using System.Xml.Linq;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.AoiAlarms;
public class AlarmConfiguration
{
    #region Fields

    private double _highAlarmThreshold;
    private double _highWarningThreshold;
    private double _lowWarningThreshold;
    private double _lowAlarmThreshold;

    #endregion

    #region Constructor

    /// <summary>
    /// The defaults 4000 &gt; 3999 &gt; 0 &gt; -20 satisfy the ordering the setters enforce.
    /// </summary>
    public AlarmConfiguration(): this(AlarmParameter.Max, 4000, 3999, 0, -20) { }

    /// <summary>
    /// No ordering check is made here, so unordered values passed in stay as given.
    /// </summary>
    public AlarmConfiguration(AlarmParameter alarmparameter, double highAlarmThreshold, double highWarningThreshold, double lowWarningThreshold,
                                double lowAlarmThreshold)
    {
        Parameter = alarmparameter;
        _highAlarmThreshold = highAlarmThreshold;
        _highWarningThreshold = highWarningThreshold;
        _lowWarningThreshold = lowWarningThreshold;
        _lowAlarmThreshold = lowAlarmThreshold;
    }

    #endregion

    #region Properties

    public AlarmParameter Parameter { get; set; }

    public double HighAlarmThreshold
    {
        get => _highAlarmThreshold;
        set
        {
            // With the defaults, setting HighAlarm to 3000 is ignored because 3000 is not above
            // HighWarning 3999. Lowering the high band therefore needs HighWarning set first, and
            // raising it needs HighAlarm set first.
            if ((value > HighWarningThreshold)
                && (value > LowWarningThreshold) 
                && (value > LowAlarmThreshold))
            {
                _highAlarmThreshold = value;
            }
        }

    }

    public double HighWarningThreshold
    {
        get => _highWarningThreshold;
        set
        {
            if ((value < HighAlarmThreshold)
                && (value > LowWarningThreshold) 
                && (value > LowAlarmThreshold))
            {
                _highWarningThreshold = value;
            }
        }

    }

    public double LowWarningThreshold
    {
        get => _lowWarningThreshold;
        set
        {
            // For example, 3999.5 is rejected while HighWarning is 3999, even though it is below
            // HighAlarm.
            if ((value < HighAlarmThreshold)
                && (value < HighWarningThreshold) 
                && (value > LowAlarmThreshold))
            {
                _lowWarningThreshold = value;
            }
        }
    }

    public double LowAlarmThreshold
    {

        get => _lowAlarmThreshold;
        set
        {
            if ((value < HighAlarmThreshold)
                && (value < HighWarningThreshold) 
                && (value < LowWarningThreshold))
            {
                _lowAlarmThreshold = value;
            }
        }
    }

    #endregion

    #region Public

    public override string ToString()
    {
        // With the defaults this yields "Max,4000,3999,0,-20". The field order matches the indexes
        // read by GetAlarmConfigurationFromString.
        return Parameter.ToString() + ","
            + HighAlarmThreshold.ToString(CultureInfo.InvariantCulture) + ","
            + HighWarningThreshold.ToString(CultureInfo.InvariantCulture) + ","
            + LowWarningThreshold.ToString(CultureInfo.InvariantCulture) + ","
            + LowAlarmThreshold.ToString(CultureInfo.InvariantCulture);

    }

    public static AlarmConfiguration GetAlarmConfigurationFromString(string alarmConfigurationString)
    {
        // The length test counts characters, not fields. Input with fewer than five
        // comma-separated parts throws IndexOutOfRangeException below, and nothing here catches
        // it.
        if (!string.IsNullOrEmpty(alarmConfigurationString) && alarmConfigurationString.Length >= 4)
        {
            string[] aryStr = alarmConfigurationString.Split(',');
            return new AlarmConfiguration((AlarmParameter)Enum.Parse(typeof(AlarmParameter), aryStr[0]),
                                                    Convert.ToDouble(aryStr[1], CultureInfo.InvariantCulture),
                                                    Convert.ToDouble(aryStr[2], CultureInfo.InvariantCulture),
                                                    Convert.ToDouble(aryStr[3], CultureInfo.InvariantCulture),
                                                    Convert.ToDouble(aryStr[4], CultureInfo.InvariantCulture));
        }
        else
        {
            return new AlarmConfiguration();
        }
    }
    #endregion

    #region XML
    public static AlarmConfiguration FromXml(XElement alarmRoot)
    {
        try
        {
            if (alarmRoot != null)
            {
                var alarmParameter = AlarmParameter.Max;
                // A missing or unrecognised Parameter element keeps Max, not failing the whole
                // read.
                if (Enum.TryParse((string)alarmRoot.Element("Parameter"), out AlarmParameter paramTmp))
                {
                    alarmParameter = paramTmp;
                }
                
                // An explicit double cast of a missing element throws ArgumentNullException, and a
                // malformed value throws FormatException. The catch then returns the defaults,
                // discarding every value read.
                return new AlarmConfiguration(alarmParameter,
                                                (double)alarmRoot.Element("HighAlarm"),
                                                (double)alarmRoot.Element("HighWarning"),
                                                (double)alarmRoot.Element("LowWarning"),
                                                (double)alarmRoot.Element("LowAlarm"));
            }

            return new AlarmConfiguration();
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(typeof(AlarmConfiguration), "Error in FromXML", ex);
            return new AlarmConfiguration();
        }
    }

    public XElement AsXml()
    {
        // XElement formats the doubles with XmlConvert, so the output does not depend on culture
        // and can be read back by FromXml.
        return new XElement("Alarm",
                                new XElement("Parameter", Parameter.ToString()),
                                new XElement("HighAlarm", HighAlarmThreshold),
                                new XElement("HighWarning", HighWarningThreshold),
                                new XElement("LowWarning", LowWarningThreshold),
                                new XElement("LowAlarm", LowAlarmThreshold)
                                );
    }
    #endregion
}
