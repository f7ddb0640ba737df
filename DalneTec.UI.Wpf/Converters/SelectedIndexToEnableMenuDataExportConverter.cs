namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;

/// <summary>
/// Converter for Data Export selective wizard so that next button functionality 
/// depends on current screen.
/// </summary>
public class SelectedIndexToEnableMenuDataExportConverter : IValueConverter
{
    /// <summary>
    /// Converter for Data Export selective wizard so that next button functionality 
    /// depends on current screen.
    /// </summary>
    /// <param name="value">Current selective wizard screen index.</param>
    /// <param name="targetType">Target Type for conversion.</param>
    /// <param name="parameter">Next button is enabled for parameter "startup".</param>
    /// <param name="culture">culture for conversion.</param>
    /// <returns>Returns Next button visibility.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The value must be a boxed int holding the wizard's selected index.
        int intValue = (int)value;
        // Each step name is tied to one fixed index, from 0 for startup to 6 for progress.
        // Reordering the wizard pages means changing these numbers too.
        switch (parameter.ToString())
        {
            // Each case returns true only when the current index matches its own step; otherwise
            // control falls to break and then to false.
            case "startup":
                {
                    if (intValue == 0)
                    {
                        return true;
                    }
                }

                break;
            case "dates":
                {
                    if (intValue == 1)
                    {
                        return true;
                    }
                }
                break;
            case "tags":
                {
                    if (intValue == 2)
                    {
                        return true;
                    }
                }
                break;
            case "formats":
                {
                    if (intValue == 3)
                    {
                        return true;
                    }
                }
                break;
            case "location":
                {
                    if (intValue == 4)
                    {
                        return true;
                    }
                }
                break;
            case "summary":
                {
                    if (intValue == 5)
                    {
                        return true;
                    }
                }
                break;
            case "progress":
                {
                    if (intValue == 6)
                    {
                        return true;
                    }
                }
                break;
        }

        // Unknown step names, and steps that are not current, both give false.
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
