using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using DalneTec.UI.Wpf.Converters;
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.AOI;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
	public class AlarmStatusToColorConverter : IValueConverter
	{
		#region IValueConverter Members

		/// <summary>
		/// The value must be an AlarmStatus; null or any other type throws on the cast. Alarms show
		/// red, warnings yellow, and every other status light green.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if(((AlarmStatus)value == AlarmStatus.HighAlarm) ||
			   ((AlarmStatus)value == AlarmStatus.LowAlarm))
			{
				return Brushes.Red;
			}
			else if(((AlarmStatus)value == AlarmStatus.HighWarning) ||
					((AlarmStatus)value == AlarmStatus.LowWarning))
			{
				return Brushes.Yellow;
			}

			return Brushes.LightGreen;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}

	public class AlarmStatusToVisibleConverter : IValueConverter
	{
		#region Implemented Interfaces

		#region IValueConverter

		/// <summary>
		/// Converts a source value to the specified target type for the binding engine to use.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// A converted value. If the method returns null, 
		/// the valid null value is used.
		/// </returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null value collapses the element whatever IsAlarmNormal says.
			Visibility visibility = Visibility.Collapsed;

			if(value != null)
			{
				if(this.IsAlarmNormal)
				{
					if((AlarmStatus)value == AlarmStatus.Normal)
					{
						visibility = Visibility.Visible;
					}
					else
					{
						visibility = Visibility.Collapsed;
					}
				}
				else // Alarm Normal false
				{
					if((AlarmStatus)value == AlarmStatus.Normal)
					{
						visibility = Visibility.Collapsed;
					}
					else
					{
						visibility = Visibility.Visible;
					}
				}
			}

			return visibility;
		}

		/// <summary>
		/// Converts a target value to the source type for the binding engine to use.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type of the source property to convert to.</param>
		/// <param name="parameter">The converter parameter to be used.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// A converted value. If the method returns null, 
		/// the valid null value is used.
		/// </returns>
		/// <exception cref="T:System.NotSupportedException">
		/// </exception>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion IValueConverter

		#endregion Implemented Interfaces

		/// <summary>
		/// When true, only the Normal status is visible; when false, every status except Normal is
		/// visible.
		/// </summary>
		public bool IsAlarmNormal { get; set; }
	}

	public class AOIAlarmStatusToColorConverter : IMultiValueConverter
	{
		#region Implemented Interfaces

		#region IMultiValueConverter

		/// <summary>
		/// Expects the alarm status first and a fallback brush second. Alarms and warnings override
		/// the brush, and other statuses use the second value.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			SolidColorBrush convertedValue = null;

			if(values != null)
			{
				// Bindings that are still unresolved give UnsetValue, so both values are checked
				// before casting. In that case the result is null and nothing is drawn.
				if ((values[0] != null) && (values[1] != null) && (values[0] != DependencyProperty.UnsetValue) && (values[1] != DependencyProperty.UnsetValue))
				{
					if (((AlarmStatus)values[0] == AlarmStatus.HighAlarm) ||
					   ((AlarmStatus)values[0] == AlarmStatus.LowAlarm))
					{
						convertedValue = Brushes.Red;
					}
					else if (((AlarmStatus)values[0] == AlarmStatus.HighWarning) ||
							((AlarmStatus)values[0] == AlarmStatus.LowWarning))
					{
						convertedValue = Brushes.Yellow;
					}
					else
					{
						// A second value that is not a SolidColorBrush also gives null.
						convertedValue = values[1] as SolidColorBrush;
					}
				}
			}

			return convertedValue;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion

		#endregion
	}

}
