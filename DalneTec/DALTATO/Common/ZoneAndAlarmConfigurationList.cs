/*
 * Converts between a collection of zone and alarm settings and a colon-separated text of integer
 * codes. FromString splits the text into three groups and reads each zone's values by fixed
 * position, building 14 zones. ToString writes the items back in the same layout. Fields are
 * grouped by kind, not by zone, so each block holds one value per zone.
 */
namespace DalneTec.DALTATO.Common
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class ZoneAndAlarmConfigurationList : ObservableCollection<DALTATOZonesAndAlarmsConfig>
    {
        /// <summary>
        /// The separators
        /// </summary>
        static char[] Separators = new char[] { ' ', '\r', '\0' };

        /// <summary>
        /// Converts from string.
        /// </summary>
        /// <param name="zonesAndAlarmString">The zones and alarm string.</param>
        /// <returns></returns>
        public static ZoneAndAlarmConfigurationList FromString(string zonesAndAlarmString)
        {
            // Null, whitespace or fewer than three colon-separated groups give an empty list, and
            // any group after the third is ignored.
            var list = new ZoneAndAlarmConfigurationList();
            if (!string.IsNullOrWhiteSpace(zonesAndAlarmString))
            {
                var groups = zonesAndAlarmString.Split(':');
                if (groups != null && groups.Length > 2)
                {
                    // Tokens are split on spaces, carriage returns and nulls and are then
                    // addressed only by position.
                    var zonesFirstValues = groups[0].TrimEnd().Split(Separators);
                    var zonesSecondValues = groups[1].TrimEnd().Split(Separators);
                    var zonesAlarms = groups[2].TrimEnd().Split(Separators);

                    // Zones are numbered 1 to 14. The first group holds six blocks of 14 values,
                    // so for zone 1 tracking is token 0, units 14, reference 28, start 42, end 56
                    // and function 70.
                    for (int i = 1; i < 15; i++)
                    {
                        var item = new DALTATOZonesAndAlarmsConfig();
                        item.ZoneNumber = i;
                        // Enum.Parse accepts numeric text, so each token is the enum's integer
                        // code. A group with too few tokens throws IndexOutOfRangeException.
                        item.Tracking = (LsphdTracking)Enum.Parse(typeof(LsphdTracking), zonesFirstValues[i - 1]);
                        item.Units = (LsphdUnits)Enum.Parse(typeof(LsphdUnits), zonesFirstValues[i + 13]);
                        item.Reference = (LsphdReferences)Enum.Parse(typeof(LsphdReferences), zonesFirstValues[i + 27]);
                        item.Start = Convert.ToInt32(zonesFirstValues[i + 41]);
                        item.End = Convert.ToInt32(zonesFirstValues[i + 55]);
                        item.Function = (LsphdFunctions)Enum.Parse(typeof(LsphdFunctions), Convert.ToInt32(zonesFirstValues[i + 69]).ToString());
                        // The second group holds the 14 function percentages. The third holds 14
                        // alarm thresholds followed by 14 alarm modes.
                        item.FunctionPercentage = Convert.ToInt32(zonesSecondValues[i - 1]);
                        item.AlarmThreshold = Convert.ToInt32(zonesAlarms[i - 1]);
                        item.AlarmMode = (LsphdAlarmModes)Enum.Parse(typeof(LsphdAlarmModes), zonesAlarms[i + 13]);
                        // Visibility has no field of its own in the text: a raw function token of
                        // "0" means the zone is hidden.
                        item.IsVisible = zonesFirstValues[i + 69] == "0" ? false : true;

                        list.Add(item);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Each string collects one field for all zones, with a leading space per value that
            // TrimStart removes at the end.
            var trackings = string.Empty;
            var units = string.Empty;
            var references = string.Empty;
            var starts = string.Empty;
            var ends = string.Empty;
            var functions = string.Empty;
            var functionPercentages = string.Empty;
            var alarmThresholds = string.Empty;
            var alarmModes = string.Empty;

            foreach (var zone in this)
            {
                trackings += " " + ((int)zone.Tracking).ToString();
                units += " " + ((int)zone.Units).ToString();
                references += " " + ((int)zone.Reference).ToString();
                starts += " " + zone.Start.ToString();
                ends += " " + zone.End.ToString();
                // A hidden zone writes function 0, which FromString reads back as not visible.
                functions += " " + (zone.IsVisible ? ((int)zone.Function).ToString() : "0");
                functionPercentages += " " + zone.FunctionPercentage.ToString();
                alarmThresholds += " " + zone.AlarmThreshold.ToString();
                alarmModes += " " + ((int)zone.AlarmMode).ToString(); 
            }

            // Blocks are joined in the order FromString reads them: six space-joined blocks, a
            // colon, the percentages, a colon, then thresholds and modes. The text lines up with
            // FromString's offsets only when the list holds 14 zones.
            return trackings.TrimStart() + " " + units.TrimStart() + " " + references.TrimStart() + " " + starts.TrimStart() + " " + ends.TrimStart() + " " + functions.TrimStart() + ":" + functionPercentages.TrimStart() + ":" + alarmThresholds.TrimStart() + " " + alarmModes.TrimStart();
        }
    }
}
