using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using DalneTec.Tags;
using DalneTec.Common;

namespace DalneTec.Processors
{
    /// <summary>
    /// Class that implements methods to assist with processes
    /// </summary>
    public static class ProcessHelper
    {
        private static readonly TagStore _tagStore;

        /// <summary>
        /// Static constructor that initializes the tag store.
        /// </summary>
        static ProcessHelper()
        {
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
        }

        /// <summary>
        /// Gets the value of a tag wih TagId and returns it as a string.
        /// </summary>
        /// <param name="tagId">The TagId representing the tag.</param>
        /// <returns>The string representation of the tag value.</returns>
        public static string GetTagValueAsString(TagId tagId)
        {
            // Values are read as object so any tag type can be formatted.
            var value = _tagStore.ReadTagValue<object>(tagId);

            // Doubles, plain or timed, are rounded to two decimals before conversion to text.
            if (value is Tags.TimedDouble timedDouble)
                value = Math.Round(timedDouble.Value, 2);
            else if (value is double td)
                value = Math.Round(td, 2); 

            // A missing value yields an empty string rather than null.
            return value?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Gets a list of tags
        /// </summary>
        /// <param name="tagList">The list of tags.</param>
        /// <returns>A list of tags.</returns>
        public static List<string> GetListOfTags(List<string> tagList)
        {
            try
            {
                // Tags qualify if visible for logging and numeric, or boolean and selectable on
                // the UI; results are grouped by device in alphanumeric order, then by tag name.
                var tags = _tagStore.TagList
                    .Where(x => (x.Value.LoggingVisible && (x.Value.CanConvert<double>() || x.Value.CanConvert<int>()) || (x.Value.CanConvert<bool>() && x.Value.IsSelectableOnUI))) 
                    .Select(y => y.Key)
                    .GroupBy(z => z.DeviceName)
                    .OrderBy(a => a.Key, new AlphaNumericComparer())
                    .SelectMany(group => group.OrderBy(tag => tag.TagName).Select(tag => tag.TagID.ToString()));

                // Results are appended to the caller's list, which is also returned.
                tagList.AddRange(tags);
            }
            catch (Exception)
            {
            }
            return tagList;
        }
    }
}
