/*
 * Decides whether a field tied to an emissivity slot is shown for the instrument model in the
 * bound value. The value's text is parsed as a SpotInstruments member, and the converter parameter
 * names the slot: "E1", "E2" or anything else. A per-model switch sets the result, which starts
 * out collapsed. Models missing from the switch, and a null value or parameter, leave it
 * collapsed.
 */
using DalneTec.Common.Enumerations;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DalneTec.UI.Wpf.Converters
{
    public class InstrumentTypeAndEmissivityValueToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Windows.Visibility visibility = System.Windows.Visibility.Collapsed;
            // Both the value and the parameter are needed. Without either, the method returns
            // Collapsed without parsing anything.
            if (value != null && parameter != null)
            {
                // Enum.Parse is case-sensitive and throws for text that names no member. So the
                // bound value must be the enum itself or its exact member name.
                SpotInstruments spotInstrument = (SpotInstruments)Enum.Parse(typeof(SpotInstruments), value.ToString());
                // The slot is compared as exact, case-sensitive text, so "e1" falls into the final
                // else of every case.
                string strEmissivityValue = parameter.ToString();
                // Across the cases, E1 is visible for every listed model except QUR3, HD2021 and
                // BM234. E2 is visible only for QMT8, Maraton, QM551 and QMC521. Any other
                // parameter is visible only for QUR3, HD2021, BM234, QM435 and QM445.
                switch (spotInstrument)
                {
                    // AQR23 shows the element only for E1. E2 and any other parameter stay
                    // collapsed.
                    case SpotInstruments.AQR23:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                    // AQR33 follows the same rule as AQR23: visible for E1 only.
                    case SpotInstruments.AQR33:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                    // QRT3 is likewise visible for E1 only.
                    case SpotInstruments.QRT3:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                    // QUR3 reverses the pattern: E1 and E2 are collapsed, and only a parameter
                    // that is neither of them shows the element.
                    case SpotInstruments.QUR3:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                    // HD2021 matches QUR3: visible only for a parameter other than E1 and E2.
                    case SpotInstruments.HD2021:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                    // BM234 also shows only for a parameter other than E1 and E2.
                    case SpotInstruments.BM234:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                    // AQR43 shows for E1 only, like AQR23.
                    case SpotInstruments.AQR43:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                    // QMT8 shows for both E1 and E2 and collapses for any other parameter.
                    case SpotInstruments.QMT8:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                    // Maraton matches QMT8: visible for E1 and E2, collapsed otherwise.
                    case SpotInstruments.Maraton:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                    // QM435 is collapsed only for E2. For example, parameter "E2" returns
                    // Collapsed, while "E1" or "E3" returns Visible.
                    case SpotInstruments.QM435:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                    // QM445 matches QM435 and is collapsed for E2 only.
                    case SpotInstruments.QM445:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                    // QM551 is visible for E1 and E2 and collapsed for anything else.
                    case SpotInstruments.QM551:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                    // QMC521 is visible for E1 and E2 and collapsed for anything else. Its single
                    // break after the if chain ends the case just as the per-branch breaks do
                    // above.
                    case SpotInstruments.QMC521:
                        if (strEmissivityValue == "E1")
                        {
                            visibility = System.Windows.Visibility.Visible;
                        }
                        else if (strEmissivityValue == "E2")
                        {
                            visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    // Any other SpotInstruments member keeps the initial Collapsed value.
                    default:
                        break;
                }
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
