/*
 * Turns the alarm enum identifiers into display text and maps a trend temperature type onto the
 * alarm measure and area it belongs to. The two extension methods split each
 * TrendViewModel.TemperatureType into its measure and its area. For Roi3Mean,
 * ToAlarmTemperatureTypeId gives Mean and ToAlarmAreaId gives Roi3, and the string helpers then
 * show them as "Mean" and "ROI 3". Every switch has a fallback and Value is read only after a null
 * check, so none of these methods throws on an unexpected input.
 */
using DalneTec.Database.AssetMonitor.Model;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public static class TrendHelper
    {
        /// <summary>
        /// The text is fixed English rather than resource strings; any value without a case,
        /// including one cast from an unlisted number, reads "Unknown".
        /// </summary>
        public static string AlarmAreaIdToString(AlarmAreaId id)
        {
            switch (id)
            {
                case AlarmAreaId.Image:
                    return "Image";
                case AlarmAreaId.Roi1:
                    return "ROI 1";
                case AlarmAreaId.Roi2:
                    return "ROI 2";
                case AlarmAreaId.Roi3:
                    return "ROI 3";
                case AlarmAreaId.Roi4:
                    return "ROI 4";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Only the six listed members have captions; every other value reads "Unknown".
        /// </summary>
        public static string AlarmTemperatureTypeIdToString(AlarmTemperatureTypeId id)
        {
            switch (id)
            {
                case AlarmTemperatureTypeId.Connection:
                    return "Connection";
                case AlarmTemperatureTypeId.Minimum:
                    return "Minimum";
                case AlarmTemperatureTypeId.Mean:
                    return "Mean";
                case AlarmTemperatureTypeId.Maximum:
                    return "Maximum";
                case AlarmTemperatureTypeId.MaximumRateOfChange:
                    return "Maximum Rate of Change";
                case AlarmTemperatureTypeId.CameraAmbient:
                    return "Camera Ambient";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Covers the four levels, low and high alarm and warning; any other value reads "Unknown".
        /// </summary>
        public static string AlarmLevelIdToString(AlarmLevelId id)
        {
            switch (id)
            {
                case AlarmLevelId.LowAlarm:
                    return "Low Alarm";
                case AlarmLevelId.LowWarning:
                    return "Low Warning";
                case AlarmLevelId.HighWarning:
                    return "High Warning";
                case AlarmLevelId.HighAlarm:
                    return "High Alarm";
                default:
                    return "Unknown";
            }
        }

		/// <summary>
		/// Ambient maps to CameraAmbient, and each Min, Mean, Max or Roc type maps to Minimum,
		/// Mean, Maximum or MaximumRateOfChange whatever its area. Null and any type without a case
		/// fall back to Connection, so the result alone cannot tell an unmapped type from a real
		/// Connection value.
		/// </summary>
		public static AlarmTemperatureTypeId ToAlarmTemperatureTypeId(this TrendViewModel.TemperatureType? temperatureType)
		{
			if (temperatureType != null)
			{
				switch (temperatureType.Value)
				{
					case TrendViewModel.TemperatureType.Ambient:
						return AlarmTemperatureTypeId.CameraAmbient;
					case TrendViewModel.TemperatureType.ImageMin:
					case TrendViewModel.TemperatureType.Roi1Min:
					case TrendViewModel.TemperatureType.Roi2Min:
					case TrendViewModel.TemperatureType.Roi3Min:
					case TrendViewModel.TemperatureType.Roi4Min:
						return AlarmTemperatureTypeId.Minimum;
					case TrendViewModel.TemperatureType.ImageMean:
					case TrendViewModel.TemperatureType.Roi1Mean:
					case TrendViewModel.TemperatureType.Roi2Mean:
					case TrendViewModel.TemperatureType.Roi3Mean:
					case TrendViewModel.TemperatureType.Roi4Mean:
						return AlarmTemperatureTypeId.Mean;
					case TrendViewModel.TemperatureType.ImageMax:
					case TrendViewModel.TemperatureType.Roi1Max:
					case TrendViewModel.TemperatureType.Roi2Max:
					case TrendViewModel.TemperatureType.Roi3Max:
					case TrendViewModel.TemperatureType.Roi4Max:
						return AlarmTemperatureTypeId.Maximum;
					case TrendViewModel.TemperatureType.ImageRoc:
					case TrendViewModel.TemperatureType.Roi1Roc:
					case TrendViewModel.TemperatureType.Roi2Roc:
					case TrendViewModel.TemperatureType.Roi3Roc:
					case TrendViewModel.TemperatureType.Roi4Roc:
						return AlarmTemperatureTypeId.MaximumRateOfChange;
					default:
						return AlarmTemperatureTypeId.Connection;
				}
			}

			// Reached only for null, since the switch returns on every path once a value is
			// present.
			return AlarmTemperatureTypeId.Connection;
		}

		/// <summary>
		/// Groups the types by area: the four Image measures give Image, and each ROI's four
		/// measures give that ROI. Unlike the temperature mapping, this switch has no default, so
		/// Ambient, null and any other type fall through.
		/// </summary>
		public static AlarmAreaId ToAlarmAreaId(this TrendViewModel.TemperatureType? temperatureType)
		{
			if (temperatureType != null)
			{
				switch (temperatureType.Value)
				{

					case TrendViewModel.TemperatureType.ImageMin:
					case TrendViewModel.TemperatureType.ImageMax:
					case TrendViewModel.TemperatureType.ImageMean:
					case TrendViewModel.TemperatureType.ImageRoc:
						return AlarmAreaId.Image;
					case TrendViewModel.TemperatureType.Roi1Min:
					case TrendViewModel.TemperatureType.Roi1Max:
					case TrendViewModel.TemperatureType.Roi1Mean:
					case TrendViewModel.TemperatureType.Roi1Roc:
						return AlarmAreaId.Roi1;
					case TrendViewModel.TemperatureType.Roi2Min:
					case TrendViewModel.TemperatureType.Roi2Max:
					case TrendViewModel.TemperatureType.Roi2Mean:
					case TrendViewModel.TemperatureType.Roi2Roc:
						return AlarmAreaId.Roi2;
					case TrendViewModel.TemperatureType.Roi3Min:
					case TrendViewModel.TemperatureType.Roi3Max:
					case TrendViewModel.TemperatureType.Roi3Mean:
					case TrendViewModel.TemperatureType.Roi3Roc:
						return AlarmAreaId.Roi3;
					case TrendViewModel.TemperatureType.Roi4Min:
					case TrendViewModel.TemperatureType.Roi4Max:
					case TrendViewModel.TemperatureType.Roi4Mean:
					case TrendViewModel.TemperatureType.Roi4Roc:
						return AlarmAreaId.Roi4;
				}

			}

			// Fallback for everything the switch does not list, for example Ambient, which has no
			// area case; the result is the enum cast of 100.
			return (AlarmAreaId)100;
		}
	}
}
