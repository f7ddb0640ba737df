/*
 * Drives a trigger status from one tag: the class observes the tag store and ignores every tag
 * whose Id differs from the trigger's source. Bool tags are compared with BoolValue or with their
 * previous value. Double tags, or tags convertible to double, are compared with the thresholds or
 * with their previous value. Each result goes to UpdateStatus in the base class, which applies
 * hold and wait timing and writes the status tag. Previous values matter only for the
 * value-changed condition and are cleared on every settings update.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Tags;

namespace DalneTec.Processors.Triggers
{
    /// <summary>
    /// Conditional Trigger Process with three different Condition.
    /// 1) Equal, NotEqual and Variance are for Boolean
    /// 2) Higher, Lower, Between, NotBetween and Variance are for double
    /// </summary>
    public class ConditionalTriggerProcess : TriggerProcessBase, IObserver<Tag>
    {
        private bool? _lastBoolValue = null;
        private double? _lastDoubleValue = null;
        private IDisposable _unsubscriber = null;
        private bool _isDisposed;

        public ConditionalTriggerProcess(TriggerSettings triggerSettings, TagStore tagStore)
            : base(triggerSettings, tagStore)
        {
            _unsubscriber = tagStore.Subscribe(this);
        }

        #region Overrides
        public override void UpdateSettings()
        {
            base.UpdateSettings();

            // Clearing the previous values makes the next reading a fresh baseline, so a
            // value-changed trigger never compares against a reading taken under the old settings.
            // This override also runs from the base constructor.
            _lastBoolValue = default(bool?);
            _lastDoubleValue = default(double?);
        }
        #endregion Overrides

        #region IObserver<Tag>
        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(Tag tag)
        {
            if (tag.Id == _triggerSettings.Source)
            {
                if (_triggerSettings.Condition == TriggerCondition.ValueChanged)
                {
                    // Detect Variation from last data
                    if (tag.DataType == typeof(bool))
                    {
                        bool currentValue = tag.GetValue<bool>();
                        // default(bool?) is null, so this comparison tests whether a previous
                        // reading exists. The first reading only becomes the baseline and does not
                        // change the status.
                        if (_lastBoolValue != default(bool?))
                        {
                            // Trigger Status is changed only when condition is Variant and the value changed from setting
                            UpdateStatus(IsTriggerActive(currentValue));
                        }

                        _lastBoolValue = currentValue;
                    }
                    else if (tag.DataType == typeof(double) || tag.CanConvert<double>())
                    {
                        double currentValue = tag.GetValue<double>();
                        // As with bool, the first reading is stored without being evaluated, so
                        // the double IsTriggerActive always has a previous value to read.
                        if (_lastDoubleValue != default(double?))
                        {
                            // Trigger Status is changed only when condition is Variant and the value changed from setting
                            UpdateStatus(IsTriggerActive(currentValue));
                        }

                        _lastDoubleValue = currentValue;
                    }
                }
                else
                {
                    // Checking for other condition like Equal, NotEqual, Lower, Higher or Between
                    if (tag.DataType == typeof(bool))
                    {
                        UpdateStatus(IsTriggerActive(tag.GetValue<bool>()));
                    }
                    else if (tag.DataType == typeof(double) || tag.CanConvert<double>())
                    {
                        UpdateStatus(IsTriggerActive(tag.GetValue<double>()));
                    }
                }
            }
        }

        // Check the Condition - Boolean
        private bool IsTriggerActive(bool tagValue)
        {
            // Only equality, inequality and change apply to bool; any other condition, such as a
            // threshold, yields false.
            if (_triggerSettings.Condition == TriggerCondition.EqualsTo)
            {
                // Equal Type
                return tagValue == _triggerSettings.BoolValue;
            }
            else if (_triggerSettings.Condition == TriggerCondition.NotEqualTo)
            {
                // Not Equal Type
                return tagValue != _triggerSettings.BoolValue;
            }
            else if (_triggerSettings.Condition == TriggerCondition.ValueChanged)
            {
                // Variation Type
                return tagValue != _lastBoolValue;
            }

            return false;
        }

        // Check the Condition - Double
        private bool IsTriggerActive(double tagValue)
        {
            // High and low thresholds are strict, while InsideRange includes both bounds. Example:
            // with LowThreshold 10 and HighThreshold 20, the value 20 counts as inside the range,
            // is not outside it, and does not exceed the high threshold.
            switch (_triggerSettings.Condition)
            {
                case TriggerCondition.HighThreshold:
                    return tagValue > _triggerSettings.HighThreshold;

                case TriggerCondition.LowThreshold:
                    return tagValue < _triggerSettings.LowThreshold;

                case TriggerCondition.InsideRange:
                    return tagValue >= _triggerSettings.LowThreshold && tagValue <= _triggerSettings.HighThreshold;

                case TriggerCondition.OutsideRange:
                    return tagValue < _triggerSettings.LowThreshold || tagValue > _triggerSettings.HighThreshold;

                case TriggerCondition.ValueChanged:
                    // A change counts only if it exceeds 0.001 from the immediately preceding
                    // reading. For example, 20.0 followed by 20.0005 is not active, while 20.0005
                    // followed by 20.01 is active, a difference of 0.0095.
                    return Math.Abs(tagValue - _lastDoubleValue!.Value) > 0.001;

                default:
                    return false;
            }
        }
        #endregion IObserver<Tag>

        #region IDisposable
        public override void Dispose()
        {
            Dispose(true);

            base.Dispose();
        }

        /// <summary>
        /// Unsubscribes from the tag store only once. Dispose() then calls the base Dispose, which
        /// clears and removes the status tag.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            if (isDisposing && _unsubscriber != null)    // Managed disposing
            {
                _unsubscriber.Dispose();
                _unsubscriber = null;
            }
        }
        #endregion IDisposable
    }
}
