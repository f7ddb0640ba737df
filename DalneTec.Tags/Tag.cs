using DalneTec.Common;
using DalneTec.Common.Delegates;
using DalneTec.Common.Enumerations;
using System;
using System.Globalization;
using System.Linq;
using static DalneTec.Common.Helper;

namespace DalneTec.Tags
{
    /// <summary>
    /// A tag containing live data. Used to store monitored data from the modules and exchange data between modules.
    /// </summary>
    public class Tag
    {
        /// <summary>
        /// Creates a new tag.
        /// </summary>
        /// <param name="id">Tag id/name. Must be unique within application instance.</param>
        /// <param name="description">Description of tag.</param>
        /// <param name="dataType">Data type of tag.</param>
        /// <param name="value">Current value.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Maximum value.</param>
        /// <param name="state">Current state of tag (eg. good, not initialized, etc.)</param>
        /// <param name="accessLevel">Read only, write only or read write.</param>
        /// <param name="userLevel">Minimum user level required for accessing the tag</param>
        /// <param name="status">Current status of tag (eg. configuration, data, etc.)</param>
        /// <param name="opcVisible">Weather tag is available on the OPC server</param>
        /// <param name="loggingVisible">weather tag can be used to select data for plots and logs</param>
        /// <param name="isSelectableOnUi">Whether tag can be seen on the main screen in selection checkbox</param>
        public Tag(TagId id, string description, Type dataType, object value, object minValue, object maxValue, TagState state = TagState.Good, TagAccess accessLevel = TagAccess.Read, TagUserLevel userLevel = TagUserLevel.Customer, TagStatus status = TagStatus.DataTag, bool opcVisible = false, bool loggingVisible = true, bool dataPairVisible = true, TagDataContext tagDataContext = TagDataContext.SelectFromUIAndAlarm, bool isSelectableOnUi = false, bool isExpressionTag = false)
        {
            // The literal "NA" is treated as no value, so the tag starts with a null value instead
            // of the text.
            if (value is string && ((string)value == "NA"))
            {
                value = null;
            }

            // A value of another runtime type is converted to the declared data type up front, so
            // later type checks on the stored value match DataType; a value that cannot be
            // converted throws here and the tag is never built.
            if (value != null && value.GetType() != dataType)
            {
                _value = Convert.ChangeType(value, dataType, CultureInfo.InvariantCulture);
            }
            else
            {
                _value = value;
            }

            // Limits go through the same conversion as the value so that GetMinValue and
            // GetMaxValue see the declared type.
            if (minValue != null && minValue.GetType() != dataType)
            {
                _minValue = Convert.ChangeType(minValue, dataType, CultureInfo.InvariantCulture);
            }
            else
            {
                _minValue = minValue;
            }

            if (maxValue != null && maxValue.GetType() != dataType)
            {
                _maxValue = Convert.ChangeType(maxValue, dataType, CultureInfo.InvariantCulture);
            }
            else
            {
                _maxValue = maxValue;
            }

            Id = id;
            Description = description;
            DataType = dataType;
            State = state;
            AccessLevel = accessLevel;
            UserLevel = userLevel;
            Status = status;
            OpcVisible = opcVisible;
            LoggingVisible = loggingVisible;
            DataContext = tagDataContext;
            IsSelectableOnUI = isSelectableOnUi;
            DataPairVisible = dataPairVisible;
            IsExpressionTag = isExpressionTag;
        }

        /// <summary>
        /// Holds the value from before the latest SetValue; the store compares it with the current
        /// value to decide whether a change is pushed at once or batched.
        /// </summary>
        private object _lastValue;
        private object _value;
        private object _minValue;
        private object _maxValue;

        /// <summary>
        /// The current state of the tag.
        /// </summary>
        public TagState State { get; set; }

        /// <summary>
        /// The current status.
        /// </summary>
        public TagStatus Status { get; set; }

        /// <summary>
        /// Id of the tag. Must be unique within the application instance.
        /// </summary>
        public TagId Id { get; private set; }

        /// <summary>
        /// Description of the tag.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Data type of the tag.
        /// </summary>
        public Type DataType { get; private set; }

        /// <summary>
        /// The access level of the tag (read write).
        /// </summary>
        public TagAccess AccessLevel { get; private set; }

        /// <summary>
        /// The minimum user level required to access the tag.
        /// </summary>
        public TagUserLevel UserLevel { get; private set; }

        /// <summary>
        /// Whether tags is visible on OPC server or not.
        /// </summary>
        public bool OpcVisible { get; private set; }

        /// <summary>
        /// Whether tags is visible on the logging screen or not.
        /// </summary>
        public bool LoggingVisible { get; private set; }

        /// <summary>
        /// Whether tag is visible on the UI for the selection.
        /// </summary>
        public bool IsSelectableOnUI { get; set; }

        public bool DataPairVisible { get; private set; }

        public TagDataContext DataContext { get; set; }

        public bool IsExpressionTag { get; set; }

        /// <summary>
        /// At most one of these is used per tag, picked by DataType in SetValue; double is shared
        /// by double and TimedDouble tags.
        /// </summary>
        public TagDataWriteDelegate<double> TagWriteDelegateDouble { get; set; }
        public TagDataWriteDelegate<bool> TagWriteDelegateBool { get; set; }
        public TagDataWriteDelegate<string> TagWriteDelegateString { get; set; }
        public TagDataWriteDelegate<short> TagWriteDelegateShort { get; set; }
        public TagDataWriteDelegate<int> TagWriteDelegateInt { get; set; }

        /// <summary>
        /// Gets the current value of the tag.
        /// </summary>
        /// <typeparam name="T">Type of return data.</typeparam>
        /// <returns>The value.</returns>
        public T GetValue<T>()
        {
            // Null gives default(T), so a tag created with "NA" reads as 0, false or null.
            return GetConverted<T>(_value);
        }

        public object GetUnconvertedValue()
        {
            return _value;
        }

        public object GetUnconvertedLastValue()
        {
            return _lastValue;
        }

        /// <summary>
        /// Used by the tag store only to set the tag value on update.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetValue(object value)
        {
            // Incoming values are coerced to the declared type before comparison and storage; a
            // failed conversion throws before anything is stored or forwarded.
            if (value != null && value.GetType() != DataType)
            {
                value = Convert.ChangeType(value, DataType, CultureInfo.InvariantCulture);
            }
            
            // Only writable tags forward to a device, and only when the new value differs from the
            // stored one, so repeated updates with the same value do not cause repeated device
            // writes.
            if(this.AccessLevel == TagAccess.Write || this.AccessLevel == TagAccess.ReadWrite)
            {
                // writing to plc for modbus tags
                if (TagWriteDelegateDouble != null && DataType == typeof(TimedDouble))
                {
                    // Either cast may give null; a null new value is not forwarded, and a null
                    // stored value counts as a change.
                    TimedDouble newValue = value as TimedDouble;
                    var lastValue = _value as TimedDouble;
                    if (newValue != null && (lastValue == null || newValue.Value != lastValue.Value))
                    {
                        TagWriteDelegateDouble(Convert.ToDouble(newValue.Value));
                    }
                }
                else if (TagWriteDelegateDouble != null && DataType == typeof(double))
                {
                    // A null value becomes NaN, and NaN never equals anything, so a null write is
                    // always forwarded.
                    double newValue = (value as double?) ?? double.NaN;
                    if (newValue!=Convert.ToDouble(_value))
                    {
                        TagWriteDelegateDouble(newValue);
                    }
                }
                else if(TagWriteDelegateBool != null && DataType == typeof(bool))
                {
                    bool newValue = Convert.ToBoolean(value);
                    if(newValue != Convert.ToBoolean(_value))
                    {
                        TagWriteDelegateBool(newValue);
                    }
                }
                else if (TagWriteDelegateString != null && DataType == typeof(string))
                {
                    string newValue = Convert.ToString(value);
                    if (newValue != Convert.ToString(_value))
                    {
                        TagWriteDelegateString(newValue);
                    }
                }
                else if (TagWriteDelegateShort != null && DataType == typeof(short))
                {
                    short newValue = Convert.ToInt16(value);
                    if (newValue != Convert.ToInt16(_value))
                    {
                        TagWriteDelegateShort(newValue);
                    }
                }
                else if (TagWriteDelegateInt != null && DataType == typeof(int))
                {
                    int newValue = Convert.ToInt32(value);
                    if (newValue != Convert.ToInt32(_value))
                    {
                        TagWriteDelegateInt(newValue);
                    }
                }
            }
            // The stored value moves to _lastValue on every call, even when nothing was forwarded,
            // so _lastValue always holds the value from one update earlier.
            _lastValue = _value;
            _value = value;
        }

        /// <summary>
        /// Gets the current minimum value of the tag.
        /// </summary>
        /// <typeparam name="T">Type of return data.</typeparam>
        /// <returns>The minimum value.</returns>
        public T GetMinValue<T>()
        {
            return GetConverted<T>(_minValue);
        }

        /// <summary>
        /// Gets the current maximum value of the tag.
        /// </summary>
        /// <typeparam name="T">Type of return data.</typeparam>
        /// <returns>The maximum value.</returns>
        public T GetMaxValue<T>()
        {
            return GetConverted<T>(_maxValue);
        }

         //Check weather the tag can convert from value to T.
        public bool CanConvert<T>()
        {
            // A null value cannot be converted to anything.
            if (_value == null) 
                return false;

            var valueType = _value.GetType();
            var targetType = typeof(T);

            // The checks are only a rough guide: string and object targets are always accepted,
            // and a number is accepted for any number type, so CanConvert returning true does not
            // promise GetConverted will succeed.
            if (valueType == targetType ||
               targetType == typeof(string) ||
               targetType == typeof(object) ||
               (Type.GetTypeCode(valueType) is >= TypeCode.SByte and <= TypeCode.Decimal &&
                Type.GetTypeCode(targetType) is >= TypeCode.SByte and <= TypeCode.Decimal) ||
               (valueType == typeof(TimedDouble) && targetType == typeof(TimedDouble)) ||
               (valueType == typeof(TimedDouble) && targetType == typeof(double)) ||
               (valueType == typeof(TimedDoubleCollection) && targetType == typeof(TimedDoubleCollection)) ||
               (valueType == typeof(TimedDoubleCollection) && targetType == typeof(TimedDouble)) ||
               (valueType == typeof(TimedDoubleCollection) && targetType == typeof(double)))
                return true;

            return false;
        }

        // Get Converted Value
        private T GetConverted<T>(object value)
        {
            // Null maps to default(T) without any conversion attempt.
            if (value == null) return default(T);
            var valueType = value.GetType();
            var targetType = typeof(T);

            if (valueType == targetType 
                || targetType == typeof(object))
                return (T)value;

            // TimedDouble converts through its inner number, so reading it as double or int drops
            // the time part.
            if (valueType == typeof(TimedDouble))
                return (T)Convert.ChangeType(((TimedDouble)value).Value, targetType, CultureInfo.InvariantCulture);

            // Any convertible value can be read as a TimedDouble by passing through double first;
            // for example an int 5 becomes a new TimedDouble of 5.0.
            if (targetType == typeof(TimedDouble) && valueType != typeof(TimedDoubleCollection))
                return (T)(object) new TimedDouble((double)Convert.ChangeType(value, typeof(double), CultureInfo.InvariantCulture));

            // A collection reads as its first entry; an empty collection reads as 0, converted to
            // T.
            if (valueType == typeof(TimedDoubleCollection))
                {
                    var first = ((TimedDoubleCollection)value).Values.FirstOrDefault();
                    if (targetType == typeof(TimedDouble)) return (T)(object)(first ?? new TimedDouble(0d));
                    if (first == null) return (T)Convert.ChangeType(0d, typeof(T), CultureInfo.InvariantCulture);
                    return (T)Convert.ChangeType(first.Value, targetType, CultureInfo.InvariantCulture);
                }

            // Conversion always uses the invariant culture, so a string like "1.5" parses the same
            // way on every machine locale.
            if (value is IConvertible)
                return (T)Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);

            // Non-convertible values still read as their ToString text when string is requested.
            if (typeof(T) == typeof(string))
                return (T)(object)value.ToString();

            throw new ArgumentException($"Cannot convert from {value.GetType()} to {typeof(T)}.");
        }

        #region Overrides of Object

        /// <inheritdoc />
        public override string ToString()
        {
            return $"{Id}: {_value}";
        }

        #endregion

        /// <summary>
        /// Clears every write callback, so a tag dropped from the store no longer writes to its
        /// device even when something still holds a reference to it.
        /// </summary>
        public void UnRegisterWriteDelegate()
        {
            TagWriteDelegateDouble = null;
            TagWriteDelegateBool = null;
            TagWriteDelegateString = null;
            TagWriteDelegateInt = null;
            TagWriteDelegateShort = null;
        }
    }

    /// <summary>
    /// Pairs a device name and a tag name with a selection flag.
    /// </summary>
    public class TagSelection
    {
        public TagSelection(bool isSelected, string deviceName, string tagName)
        {
            IsSelected = isSelected;
            DeviceName = deviceName;
            TagName = tagName;
        }

        public bool IsSelected { get; set; }
        public string DeviceName { get; set; }
        public string TagName { get; set; }
    }
}
