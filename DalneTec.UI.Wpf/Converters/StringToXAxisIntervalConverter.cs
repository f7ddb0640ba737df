namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;

/// <summary>
/// Class for converting string into tranding plot time interval.
/// </summary>
public class StringToXAxisIntervalConverter : IValueConverter
{
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">[Optional] parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>Return the index of selected item from "scale" combo box.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Starts at 1 ("Second"), so null and any unknown text select the Second entry rather than
        // NONE.
        int scaleIndex = 1;
        // The order of these cases must match the items in the scale combo box, because the result
        // is used as its selected index.
        switch ((string)value)
        {
            // NONE is index 0, so it is treated as the first combo item and not as the absence of
            // a selection.
            case "NONE":
                {
                    scaleIndex = 0;
                }

                break;
            case "Second":
                {
                    scaleIndex = 1;
                }

                break;
            case "Minute":
                {
                    scaleIndex = 2;
                }

                break;
            case "Hour":
                {
                    scaleIndex = 3;
                }

                break;
            case "Day":
                {
                    scaleIndex = 4;
                }

                break;
            case "Week":
                {
                    scaleIndex = 5;
                }

                break;
            case "Month":
                {
                    scaleIndex = 6;
                }

                break;
            case "Quarter":
                {
                    scaleIndex = 7;
                }

                break;
            case "Year":
                {
                    scaleIndex = 8;
                }

                break;
        }

        // Example: "Hour" gives 3; "hour" is not matched and gives 1.
        return scaleIndex;
    }

    /// <summary>
    /// Converts the back.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">[Optional] parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>Return the string representing the plot time interval.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Defaults to "NONE", so a selected index of -1 (nothing selected) or anything above 8
        // writes "NONE". This does not mirror Convert, which defaults unknown text to Second.
        string str = "NONE";
        // The value must be a boxed int; any other type throws on this unboxing cast.
        switch ((int)value)
        {
            case 0:
                {
                    str = "NONE";
                }

                break;
            case 1:
                {
                    str = "Second";
                }

                break;
            case 2:
                {
                    str = "Minute";
                }

                break;
            case 3:
                {
                    str = "Hour";
                }

                break;
            case 4:
                {
                    str = "Day";
                }

                break;
            case 5:
                {
                    str = "Week";
                }

                break;
            case 6:
                {
                    str = "Month";
                }

                break;
            case 7:
                {
                    str = "Quarter";
                }

                break;
            case 8:
                {
                    str = "Year";
                }

                break;
        }

        return str;
    }
}
