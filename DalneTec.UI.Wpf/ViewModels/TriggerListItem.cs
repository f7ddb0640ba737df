/*
 * Presents one trigger process as a list row, with a Name and a readable Description built from
 * the process's TriggerSettings, plus Edit and Delete commands that pass the row back to the
 * owner's callbacks. UpdateDescription runs once in the constructor. It can be called again after
 * the settings change, and it raises change notifications for both text properties.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Processors.Triggers;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
	public class TriggerListItem : BindableBase
	{
		private TriggerProcessBase _process;

		/// <summary>
		/// The callbacks are stored only inside the command lambdas, so the owner decides what
		/// editing or deleting a row means.
		/// </summary>
		public TriggerListItem(TriggerProcessBase triggerProcess, Action<TriggerListItem> editCallback, Action<TriggerListItem> deleteCallback)
		{
			_process = triggerProcess;

			EditCommand = new DelegateCommand(() =>
				{
					editCallback(this);
				});

			DeleteCommand = new DelegateCommand(() =>
				{
					deleteCallback(this);
				});

			UpdateDescription();
		}

		public TriggerProcessBase Process => _process;

		public ICommand EditCommand { get; private set; }

		public ICommand DeleteCommand { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// With null TriggerSettings, Description becomes an empty string and Name keeps its
        /// previous value (null for a new row).
        /// </summary>
        public void UpdateDescription()
		{
			var trigger = _process.TriggerSettings;

			var sb = new StringBuilder();

			if (trigger != null)
			{
				var tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();

				this.Name = trigger.Name;
				sb.Append(StringResources.TriggerSettings_TriggeredWhen + " ");

				string high, low, source;

				// Percentage triggers have no tag source, so the source text is built from the
				// host and the ROI number. Their thresholds are always formatted as Celsius
				// temperatures to one decimal.
				if (trigger.SelectedType == Common.Enumerations.TriggerType.Percentage)
				{
					var roi = 0;
					// The ROI number stays 0 unless the process really is a
					// PercentageTriggerProcess.
					if (_process is PercentageTriggerProcess percentageProcess)
					{
						roi = percentageProcess.RoiNumber;
					}
					sb.Append(String.Format(StringResources.TriggerSettings_PercentageText, trigger.Percentage));

					source = $" {trigger.SelectedHost} ROI{roi}";
					low = MetricToDisplayUnitConverter.ConvertAndAppendUnit(trigger.LowThreshold, Common.Enumerations.TagDataContext.TemperatureC, "F1");
					high = MetricToDisplayUnitConverter.ConvertAndAppendUnit(trigger.HighThreshold, Common.Enumerations.TagDataContext.TemperatureC, "F1");
				}
				else
				{
					source = trigger.Source.ToString();
					// The tag's data context picks the unit conversion. Without a tag, the raw
					// threshold values are printed with no unit.
					var tag = tagStore.GetTag(trigger.Source);
					if( tag != null )
					{
						low = MetricToDisplayUnitConverter.ConvertAndAppendUnit(trigger.LowThreshold, tag.DataContext, "F1");
						high = MetricToDisplayUnitConverter.ConvertAndAppendUnit(trigger.HighThreshold, tag.DataContext, "F1");
					}
					else
					{
						high = trigger.HighThreshold.ToString();
						low = trigger.LowThreshold.ToString();
					}
				}

				// Only the threshold the condition uses appears in the text, for example "source >
				// high" for HighThreshold. Conditions not listed here add nothing after the
				// lead-in text.
				switch (trigger.Condition)
				{
					case Common.Enumerations.TriggerCondition.HighThreshold:
						sb.Append($"{source} > {high}");
						break;
					case Common.Enumerations.TriggerCondition.LowThreshold:
						sb.Append($"{source} < {low}");
						break;
					case Common.Enumerations.TriggerCondition.InsideRange:
						sb.Append(String.Format(StringResources.VideoRecordingSettings_TriggerInsideRange, source, low, high));
						break;
					case Common.Enumerations.TriggerCondition.OutsideRange:
						sb.Append(String.Format(StringResources.VideoRecordingSettings_TriggerOutsideRange, source, low, high));
						break;
					case Common.Enumerations.TriggerCondition.ValueChanged:
						sb.Append(String.Format(StringResources.VideoRecordingSettings_TriggerValueChanged, source));
						break;
					case Common.Enumerations.TriggerCondition.EqualsTo:
						sb.Append(String.Format(StringResources.VideoRecordingSettings_TriggerEqual, source, trigger.BoolValue ? StringResources.True : StringResources.False));
						break;
					case Common.Enumerations.TriggerCondition.NotEqualTo:
						sb.Append(String.Format(StringResources.VideoRecordingSettings_TriggerNotEqual, source, trigger.BoolValue ? StringResources.True : StringResources.False));
						break;
				}

				// Delays of zero or less are left out of the description.
				if (trigger.TriggerHoldDelay.TotalSeconds > 0)
				{
					sb.Append(" " + StringResources.TriggerSettings_TriggerHoldDelay + " " + trigger.TriggerHoldDelay.AsFriendlyString());
				}

				if (trigger.TriggerWait.TotalSeconds > 0)
				{
					sb.Append(" " + StringResources.TriggerSettings_TriggerWait + " " + trigger.TriggerWait.AsFriendlyString());
				}
			}

			Description = sb.ToString();

			// Name and Description have private auto setters that raise nothing, so these
			// notifications are what refresh the bound view.
			RaisePropertyChanged("Name");
			RaisePropertyChanged("Description");
		}
	}
}
