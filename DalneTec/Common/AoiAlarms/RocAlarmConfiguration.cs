/*
 * Holds a rising and a falling rate threshold and classifies a value against them. Unlike
 * AlarmConfiguration, the setters accept any value, with no ordering check. It round-trips through
 * a two-part comma-separated string and an XML element that reuses the HighAlarm and LowAlarm
 * element names.
 */
using System.Globalization;
using System.Xml.Linq;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.AoiAlarms;
public class RocAlarmConfiguration
{
    #region Fields

    private double _risingAlarmThreshold;
    private double _fallingAlarmThreshold;
    

    #endregion

    #region Constructor

    /// <summary>
    /// Defaults: rising at 2000 and falling at -20.
    /// </summary>
    public RocAlarmConfiguration(): this(2000, -20) { }

    public RocAlarmConfiguration(double risingAlarmThreshold, double fallingAlarmThreshold)
    {
        RisingAlarmThreshold = risingAlarmThreshold;
        FallingAlarmThreshold = fallingAlarmThreshold;
    }

    #endregion

    #region Properties

    public double RisingAlarmThreshold
    {
        get { return _risingAlarmThreshold; }
        set { _risingAlarmThreshold = value; }
    }

    public double FallingAlarmThreshold
    {
        get { return _fallingAlarmThreshold; }
        set { _fallingAlarmThreshold = value; }
    }

    #endregion

    #region Public

    public override string ToString()
    {
        return RisingAlarmThreshold.ToString(CultureInfo.InvariantCulture) + ","
            + FallingAlarmThreshold.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Both bounds are inclusive, and rising is tested first, so it wins if the thresholds overlap.
    /// With the defaults: 2500 gives HighAlarm, -20 gives LowAlarm, and 0 gives Normal. A null
    /// configuration always gives Normal.
    /// </summary>
    public static AlarmStatus GetAlarmStatus(double value, RocAlarmConfiguration rocAlarmConfig)
    {
        AlarmStatus retVal = AlarmStatus.Normal;

        if (rocAlarmConfig != null)
        {
            if (value >= rocAlarmConfig.RisingAlarmThreshold)
            {
                retVal = AlarmStatus.HighAlarm;
            }
            else if (value <= rocAlarmConfig.FallingAlarmThreshold)
            {
                retVal = AlarmStatus.LowAlarm;
            }
        }

        return retVal;
    }

    public static RocAlarmConfiguration GetAlarmConfigurationFromString(string rocAlarmConfigurationString)
    {
        // Only empty and null input fall back to defaults. A string with a single part throws
        // IndexOutOfRangeException, and nothing here catches it.
        if (!string.IsNullOrEmpty(rocAlarmConfigurationString))
        {
            var aryStr = rocAlarmConfigurationString.Split(',');
            return new RocAlarmConfiguration(Convert.ToDouble(aryStr[0], CultureInfo.InvariantCulture),
                                                    Convert.ToDouble(aryStr[1], CultureInfo.InvariantCulture));
        }
        else
        {
            return new RocAlarmConfiguration();
        }
    }
    #endregion

    #region XML
    public static RocAlarmConfiguration FromXml(XElement alarmRoot)
    {
        try
        {
            if (alarmRoot != null)
            {
                // A missing or malformed element throws inside the cast, and the catch returns the
                // defaults.
                return new RocAlarmConfiguration((double)alarmRoot.Element("HighAlarm"),
                                                (double)alarmRoot.Element("LowAlarm"));
            }

            return new RocAlarmConfiguration();
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(typeof(RocAlarmConfiguration), "Error in FromXML", ex);
            return new RocAlarmConfiguration();
        }
    }

    public XElement AsXml()
    {
        return new XElement("RocAlarm",
                                new XElement("HighAlarm", RisingAlarmThreshold),
                                new XElement("LowAlarm", FallingAlarmThreshold)
                                );
    }
    #endregion
}
