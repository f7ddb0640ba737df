using System;
using System.Collections.Generic;
using System.Linq;
using DalneTec.Common.Enumerations;

namespace DalneTec.Tags
{
    /// <summary>
    /// Immutable reading: every field is set once in the constructor and exposed read-only.
    /// </summary>
    public class TimedDouble
    {
        // Local Storage fields
        private DateTime _timeStamp; private double _value; private TagDataContext _dataContext;
        /// <summary>
        /// A null alarm status means no alarm state was supplied. Every constructor except the full
        /// one passes null.
        /// </summary>
        private AlarmStatus? _alarmStatus; private bool _isValid;
        /// <summary>
        /// Class that is similar to struct {double, DateTime} pair.
        /// </summary>
        /// <param name="val"></param>

        public TimedDouble(double val) : this(val, DateTime.Now, true, TagDataContext.ForRead, null) { }
        /// <summary>
        /// Class that is similar to struct {double, DateTime} pair.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="timeStamp"></param>
        
        public TimedDouble(double val, DateTime timeStamp) : this(val, timeStamp, true, TagDataContext.ForRead, null) { }
        /// <summary>
        /// Class that is similar to struct containing {double, DateTime, bool} fields.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="timeStamp"></param>
        /// <param name="isValid"></param>

        public TimedDouble(double val, DateTime timeStamp, bool isValid, TagDataContext tagDataContext = TagDataContext.ForRead, AlarmStatus? alarmStatus = null)
        {
            // The shorter constructors chain here with valid true and ForRead context. The
            // one-argument form stamps the reading with local time, not UTC.
            _value = val;
            _timeStamp = timeStamp;
            _isValid = isValid;
            _dataContext = tagDataContext;
            _alarmStatus = alarmStatus;
        }

        /// <summary>Value property to return 'Value' for this instance.</summary>
        public double Value { get { return _value; } }
        /// <summary>TimeStamp property to return 'TimeStamp' for this instance.</summary>
        public DateTime TimeStamp { get { return _timeStamp; } }
        /// <summary>TagValidity property to return 'IsValid' for this instance.</summary>         

        public bool IsValid { get { return _isValid; } }

        /// <summary>TagDataContext property to return 'DataContext' for this instance.</summary>         

        public TagDataContext DataContext { get { return _dataContext; } }

        /// <summary>
        /// Property to return the AlarmStatus of this instance.
        /// </summary>
        public AlarmStatus? AlarmStatus { get { return _alarmStatus; } }

        /// <summary>Convert the Value of timed double to string.</summary>         
        /// <returns></returns>
        public override string ToString()
        {
            // Only the value is formatted, using the current culture, so the decimal mark can be a
            // comma. This clashes with a comma list separator in the collection text.
            return _value.ToString();
        }
    }

    /// <summary>
    /// Collection of TimedDouble values.
    /// This class is used to return timed values for tags from functions like HistoricAverage, HistoricMinimum, HistoricMaximum, Last50. 
    /// This allows us to use the same function from HMI or Charting where the data is returned differently.   
    /// </summary>
    public class TimedDoubleCollection
    {
        /// <summary>
        /// Holds the caller's list itself, not a copy, so changes made through Values or by the
        /// caller show up in ToString.
        /// </summary>
        private List<TimedDouble> _values;
        /// <summary>
        /// Constructor for TimedDoubleCollection class 
        /// </summary>
        /// <param name="vals"></param> 
        public TimedDoubleCollection(List<TimedDouble> vals)
        { _values = vals; }
        /// <summary>
        /// List of {TimedDouble} values held in the TimedDoubleCollection 
        /// </summary>
        /// <returns></returns>
        public List<TimedDouble> Values { get { return _values; } }
        /// <summary>
        /// Overridden ToString method to convert TimedDoubleCollection to a string delimited by the current culture's list separator  
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Joins each reading's value with the current culture's list separator, so the output
            // differs by locale and carries no time stamps, validity or alarm state. An empty list
            // gives an empty string.
            return string.Join(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator, _values.Select(x => x.ToString()));
        }
    }
}
