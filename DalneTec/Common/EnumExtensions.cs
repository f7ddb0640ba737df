using System;
using System.ComponentModel;

namespace DalneTec.Common
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The value's description (its LocalizableDescription text), or its name when it has none.
        /// </summary>
        public static string ToFriendlyString(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attributes = (DescriptionAttribute[])field?.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes is { Length: > 0 } ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// The value's text in the current language: its description, as ToFriendlyString.
        /// </summary>
        public static string ToLocalisedString(this Enum value) => value.ToFriendlyString();
    }
}
