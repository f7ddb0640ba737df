/*
 * Builds a readable sentence describing a trigger's condition and appends it to the caller's
 * StringBuilder, starting with a localized prefix.
 */
using CommonServiceLocator;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Converters;
using System.Text;

namespace DalneTec.UI.Wpf.HelperClasses;

internal static class DescriptionUpdateHelper
{
    public static void TriggerDescriptionUpdate(TriggerSettings trigger, ref StringBuilder sb)
    {
        sb.Append(Resources.StringResources.VideoRecordingSettings_TriggeredWhen + " ");

        string maxTempLabel;
        string minTempLabel;
        // Percentage triggers are formatted as Celsius temperatures. Other triggers look up their
        // source tag so that the thresholds use that tag's own unit conversion. Both cases use one
        // decimal place.
        if (trigger.SelectedType == TriggerType.Percentage)
        {
            minTempLabel = MetricToDisplayUnitConverter.ConvertAndAppendUnit(trigger.LowThreshold, TagDataContext.TemperatureC, "F1");
            maxTempLabel = MetricToDisplayUnitConverter.ConvertAndAppendUnit(trigger.HighThreshold, TagDataContext.TemperatureC, "F1");
        }
        else
        {
            Tag? tag = ServiceLocator.Current.GetInstance<TagStore>().GetTag(trigger.Source);
            if (tag is not null)
            {
                minTempLabel = MetricToDisplayUnitConverter.ConvertAndAppendUnit(trigger.LowThreshold, tag.DataContext, "F1");
                maxTempLabel = MetricToDisplayUnitConverter.ConvertAndAppendUnit(trigger.HighThreshold, tag.DataContext, "F1");
            }
            else
            {
                // When the source names no known tag, the raw threshold values are printed without
                // a unit.
                maxTempLabel = trigger.HighThreshold.ToString();
                minTempLabel = trigger.LowThreshold.ToString();
            }
        }
        // Threshold conditions use the labels: HighThreshold on source T1 gives "T1 > " followed
        // by the high label. Equality conditions print BoolValue instead. A condition not listed
        // here leaves only the prefix, with no line break.
        switch (trigger.Condition)
        {
            case TriggerCondition.HighThreshold:
                sb.AppendLine($"{trigger.Source} > {maxTempLabel}");
                break;
            case TriggerCondition.LowThreshold:
                sb.AppendLine($"{trigger.Source} < {minTempLabel}");
                break;
            case TriggerCondition.InsideRange:
                // The format string receives the source, then the low label, then the high label.
                sb.AppendLine(string.Format(Resources.StringResources.VideoRecordingSettings_TriggerInsideRange, trigger.Source, minTempLabel, maxTempLabel));
                break;
            case TriggerCondition.OutsideRange:
                sb.AppendLine(string.Format(Resources.StringResources.VideoRecordingSettings_TriggerOutsideRange, trigger.Source, minTempLabel, maxTempLabel));
                break;
            case TriggerCondition.EqualsTo:
                sb.AppendLine(string.Format(Resources.StringResources.VideoRecordingSettings_TriggerEqual, trigger.Source, trigger.BoolValue));
                break;
            case TriggerCondition.NotEqualTo:
                sb.AppendLine(string.Format(Resources.StringResources.VideoRecordingSettings_TriggerNotEqual, trigger.Source, trigger.BoolValue));
                break;
        }
    }
}
