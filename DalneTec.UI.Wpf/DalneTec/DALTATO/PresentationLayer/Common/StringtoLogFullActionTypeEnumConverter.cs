/*
 * Maps between the string "Overwrite" and LogFullActionTypeEnum values, treating every other
 * string, including null, as Archive, and every enum value other than Overwrite as "Archive".
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace DalneTec.DALTATO.PresentationLayer.Common
{
    public class StringtoLogFullActionTypeEnumConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
	        if ((value as string) == "Overwrite")
				return LogFullActionTypeEnum.Overwrite ;
	        return LogFullActionTypeEnum.Archive ;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
	        // The unboxing cast needs value to be a LogFullActionTypeEnum.
	        if ((LogFullActionTypeEnum)value == LogFullActionTypeEnum.Overwrite)
		        return "Overwrite";
	        return "Archive";
        }
    }
}
