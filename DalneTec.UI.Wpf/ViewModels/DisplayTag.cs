/*
 * Turns a Tag or a single TimedDouble into a fixed value, timestamp, validity flag and data
 * context for display. DisplayTags builds one of these per queued item, using the TimedDouble
 * constructor for each element of a collection.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Tags;
using System;

namespace DalneTec.UI.Wpf.ViewModels
{
    // wrapper to hold data cleanly and source out format in objects that need to transmit and display data
    public class DisplayTag
    {
        public DisplayTag(Tag tag)
        {
            // The branches are tried in order, and only a TimedDouble keeps its own timestamp and
            // validity. Numeric and bool values are stamped with the time of conversion. For an
            // unmatched type, Value stays 0, TimeStamp stays default and IsValid stays false.
            if (tag.DataType == typeof(TimedDouble))
            {
                var value = tag.GetValue<TimedDouble>();
                Value = value.Value;
                TimeStamp = value.TimeStamp;
                IsValid = value.IsValid;
            }
            else if (tag.CanConvert<double>())
            {
                Value = tag.GetValue<double>();
                TimeStamp = DateTime.Now;
                IsValid = true;
            }
            else if (tag.CanConvert<int>())
            {
                Value = tag.GetValue<int>();
                TimeStamp = DateTime.Now;
                IsValid = true;
            }
            else if (tag.DataType == typeof(bool))
            {
                // A bool becomes 1 for true and 0 for false so it can be plotted as a number.
                Value = (bool)tag.GetUnconvertedValue() ? 1 : 0;
                TimeStamp = DateTime.Now;
                IsValid = true;
            }

            DataContext = tag.DataContext;
        }

        internal DisplayTag(TimedDouble tagVal)
        {
            Value = tagVal.Value;
            TimeStamp = tagVal.TimeStamp;
            IsValid = tagVal.IsValid;
            DataContext = tagVal.DataContext;
        }

        public double Value { get; }
        public DateTime TimeStamp { get; }
        public bool IsValid { get; }
        public TagDataContext DataContext { get; }
    }
}
