/*
 * Backs the editor for one conditional trigger: the source tag, a condition valid for that tag's
 * data type, the threshold or boolean operands, and the hold delay and wait times. One constructor
 * starts a new conditional trigger with default thresholds; the other edits an existing one and
 * marks it modified, which skips the name checks and keeps the stored name. Initialize copies the
 * trigger into fields and fills the condition list, and a change of tag reruns the
 * temperature-unit check and rebuilds that list. ValidateSettings reports problems through
 * ErrorMessage, and ReadAsSettings writes the edited values back into the same TriggerSettings
 * object and returns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Resources;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class TriggerConditionalSettingsViewModel : BindableBase
    {
        /// <summary>
        /// Holds the existing triggers that a new name is checked against.
        /// </summary>
        private TriggerConfiguration _triggerSettings;
        private TagStore _tagStore;
        /// <summary>
        /// The trigger being edited; ReadAsSettings updates and returns this same instance.
        /// </summary>
        private TriggerSettings _trigger;
        /// <summary>
        /// Null when the selected tag is not a temperature tag; TemperatureUnitText is then empty.
        /// </summary>
        private TemperatureUnits? _units;
        private SettingsBase _settings;
        private string _name;
        private TriggerCondition _selectedCondition;
        private double _value1;
        private double _value2;
        private bool _boolValue;
        private TimeSpan _triggerHoldDelay;
        private TimeSpan _triggerWait;
        private string _errorMessage;

        public TriggerConditionalSettingsViewModel(SettingsBase settings, TriggerConfiguration triggerSettings)
        {
            // Stored before Initialize so the tag-change handler can read the display settings
            // later.
            _settings = settings;
            Initialize(settings, triggerSettings, new TriggerSettings(TriggerType.Conditional));
            // Set after Initialize, so these defaults replace any thresholds it copied from the
            // fresh trigger, and through the setters so the view is notified.
            Value1 = 500;
            Value2 = 1500;
        }

        public TriggerConditionalSettingsViewModel(TriggerSettings trigger, TriggerConfiguration triggerSettings, SettingsBase settings)
        {
            _settings = settings;
            Initialize(settings, triggerSettings, trigger);
            // Marks an existing trigger: its name is neither validated nor written back.
            IsModified = true;
        }


        public string TemperatureUnitText
        {
            get
            {
                if (!_units.HasValue)
                {
                    return "";
                }

                // Gives the name of the held enum member.
                return _units.ToString();
            }
        }

        /// <summary>
        /// False only for a newly created trigger.
        /// </summary>
        public bool IsModified { get; private set; }

        public SelectDataTagControlViewModel TagSelectionVM { get; private set; }

        public bool IsTagTemperatureTag { get; private set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public List<Tuple<TriggerCondition, string>> AvailableConditions { get; private set; }


        public IEnumerable<Tuple<bool, string>> BoolConditions
        {
            get
            {
                // Each pair is the value bound by the drop-down and its localised label; fresh
                // pairs are built on every enumeration.
                yield return new Tuple<bool, string>(true, StringResources.True);
                yield return new Tuple<bool, string>(false, StringResources.False);
            }
        }

        public TriggerCondition SelectedCondition
        {
            get => _selectedCondition;
            set
            {
                _selectedCondition = value;
                RaisePropertyChanged(nameof(SelectedCondition));
                // The visibility properties derive from the condition, so they are raised with it.
                RaisePropertyChanged(nameof(ShowBoolDropDown));
                RaisePropertyChanged(nameof(IsValue1Visible));
                RaisePropertyChanged(nameof(IsValue2Visible));
            }
        }

        public bool ShowBoolDropDown => _selectedCondition == TriggerCondition.EqualsTo ||
                                        _selectedCondition == TriggerCondition.NotEqualTo;

        /// <summary>
        /// Only ValueChanged hides the first operand.
        /// </summary>
        public bool IsValue1Visible => _selectedCondition != TriggerCondition.ValueChanged;

        /// <summary>
        /// Only the two range conditions use a second operand.
        /// </summary>
        public bool IsValue2Visible => _selectedCondition == TriggerCondition.InsideRange ||
                                       _selectedCondition == TriggerCondition.OutsideRange;

        public double Value1
        {
            get => _value1;
            set
            {
                _value1 = value;
                RaisePropertyChanged(nameof(Value1));
            }
        }

        public double Value2
        {
            get => _value2;
            set
            {
                _value2 = value;
                RaisePropertyChanged(nameof(Value2));
            }
        }

        public bool BoolValue
        {
            get => _boolValue;
            set
            {
                _boolValue = value;
                RaisePropertyChanged(nameof(BoolValue));
            }
        }

        public TimeSpan TriggerHoldDelay
        {
            get => _triggerHoldDelay;
            set
            {
                _triggerHoldDelay = value;
                RaisePropertyChanged(nameof(TriggerHoldDelay));
            }
        }

        public TimeSpan TriggerWait
        {
            get => _triggerWait;
            set
            {
                _triggerWait = value;
                RaisePropertyChanged(nameof(TriggerWait));
            }
        }

        private void Initialize(SettingsBase settings, TriggerConfiguration triggerSettings, TriggerSettings trigger)
        {
            _trigger = trigger;
            // The handler reads _tagStore, which is resolved below before the stored source is
            // selected.
            TagSelectionVM = new SelectDataTagControlViewModel(false, true);
            TagSelectionVM.SelectedTagChanged += TagSelectionVM_SelectedTagChanged;

            _triggerSettings = triggerSettings;
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();

            if (trigger.Source != null)
            {
                TagSelectionVM.SetSelectedTag(trigger.Source);
            }

            _name = trigger.Name;
            // Fields are written directly, so no change notification fires here; ValueChanged and
            // any condition without a case copy no operand.
            _selectedCondition = trigger.Condition;
            switch (_selectedCondition)
            {
                case TriggerCondition.LowThreshold:
                    _value1 = trigger.LowThreshold;
                    break;
                case TriggerCondition.HighThreshold:
                    _value1 = trigger.HighThreshold;
                    break;
                case TriggerCondition.InsideRange:
                // Both range conditions keep the lower bound in Value1 and the upper in Value2.
                case TriggerCondition.OutsideRange:
                    _value1 = trigger.LowThreshold;
                    _value2 = trigger.HighThreshold;
                    break;
                case TriggerCondition.NotEqualTo:
                case TriggerCondition.EqualsTo:
                    _boolValue = trigger.BoolValue;
                    break;
            }

            if (trigger.Source != null)
            {
                var tag = _tagStore.GetTag(trigger.Source);
                // A tag unknown to the store is treated as a non-temperature tag.
                if (tag != null && tag.DataContext.IsTemperature())
                {
                    // Units come from the display settings passed in, the same object held in
                    // _settings.
                    _units = settings.DisplaySettings.TemperatureUnits;
                    IsTagTemperatureTag = true;
                }
                else
                {
                    _units = null;
                }

            }
            else
            {
                _units = null;
            }

            RaisePropertyChanged(nameof(TemperatureUnitText));
            RaisePropertyChanged(nameof(IsTagTemperatureTag));

            _triggerWait = trigger.TriggerWait;
            _triggerHoldDelay = trigger.TriggerHoldDelay;
            // Runs after the stored source is selected, since the list depends on the selected
            // tag's data type.
            SetAvailableConditions();
        }

        private void TagSelectionVM_SelectedTagChanged(object sender, EventArgs e)
        {
            // Null when the sender is not a SelectDataTagControlViewModel or has no tag selected;
            // the units are then left as they were.
            var selectedTag = (sender as SelectDataTagControlViewModel)?.SelectedTag;

            if (selectedTag != null)
            {
                var tag = _tagStore.GetTag(selectedTag);
                if (tag != null && tag.DataContext.IsTemperature())
                {
                    _units = _settings.DisplaySettings.TemperatureUnits;
                    IsTagTemperatureTag = true;
                }
                else
                {
                    _units = null;
                }

                RaisePropertyChanged(nameof(TemperatureUnitText));
                RaisePropertyChanged(nameof(IsTagTemperatureTag));
            }

            // The list is rebuilt and raised even without a tag, falling back to the numeric set;
            // SelectedCondition itself is not changed here.
            SetAvailableConditions();
            RaisePropertyChanged(nameof(AvailableConditions));
            RaisePropertyChanged(nameof(ShowBoolDropDown));
            RaisePropertyChanged(nameof(IsValue1Visible));
            RaisePropertyChanged(nameof(IsValue2Visible));
        }

        private void SetAvailableConditions()
        {
            // Set the available conditions to those valid for the source's data type
            var conditions = new List<Tuple<TriggerCondition, string>>();

            // With no selected tag the list defaults to the numeric conditions.
            var tagType = typeof(double);
            if (TagSelectionVM.SelectedTag != null)
            {
                // A tag the tag store does not know keeps the numeric default.
                tagType = _tagStore.GetTag(TagSelectionVM.SelectedTag)?.DataType ?? typeof(double);
            }
            
            // Numeric tags (double, int, TimedDouble) get five conditions and bool tags get three;
            // any other data type gets an empty list.
            if (tagType == typeof(double) || tagType == typeof(int) || tagType == typeof(TimedDouble))
            {
                conditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.HighThreshold,
                    TriggerCondition.HighThreshold.ToLocalisedString()));
                conditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.LowThreshold,
                    TriggerCondition.LowThreshold.ToLocalisedString()));
                conditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.InsideRange,
                    TriggerCondition.InsideRange.ToLocalisedString()));
                conditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.OutsideRange,
                    TriggerCondition.OutsideRange.ToLocalisedString()));
                conditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.ValueChanged,
                    TriggerCondition.ValueChanged.ToLocalisedString()));
            }

            if (tagType == typeof(bool))
            {
                conditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.EqualsTo,
                    TriggerCondition.EqualsTo.ToLocalisedString()));
                conditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.NotEqualTo,
                    TriggerCondition.NotEqualTo.ToLocalisedString()));
                conditions.Add(new Tuple<TriggerCondition, string>(TriggerCondition.ValueChanged,
                    TriggerCondition.ValueChanged.ToLocalisedString()));
            }

            // The list is replaced, not edited; the tag-change handler raises AvailableConditions
            // after this call.
            AvailableConditions = conditions;
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Returns true when valid; ValidateFields uses the opposite sense, returning true on the
        /// first error it finds.
        /// </summary>
        public bool ValidateSettings()
        {
            if (ValidateFields())
            {
                return false;
            }

            return true;
        }

        private bool ValidateFields()
        {
            // When this is a new trigger, make sure the name has no underscores & is unique
            if (!IsModified)
            {
                // Checks run in order and stop at the first failure, so only one message is shown;
                // e.g. an empty name reports the name error even when no source tag is chosen.
                if (string.IsNullOrEmpty(Name))
                {
                    ErrorMessage = StringResources.EnterTriggerName;
                    return true;
                }

                if (Name.Contains("_"))
                {
                    ErrorMessage = StringResources.TriggerSettings_NoUnderscore;
                    return true;
                }

                // Compared against every existing trigger in _triggerSettings.
                if (CheckTriggerNameExist())
                {
                    ErrorMessage = StringResources.TriggerNamealreadyExist;
                    return true;
                }
            }

            // Applies to both new and edited triggers.
            if (TagSelectionVM.SelectedTag == null)
            {
                ErrorMessage = StringResources.EnterTriggerSource;
                return true;
            }

            return false;
        }
        private bool CheckTriggerNameExist()
        {
            foreach (TriggerSettings trigger in _triggerSettings.Triggers)
            {
                // String == is ordinal and case-sensitive, so Pump1 and pump1 count as different
                // names.
                if (trigger.Name == Name)
                {
                    return true;
                }
            }
            return false;
        }

        public TriggerSettings ReadAsSettings()
        {
            // An edited trigger keeps its stored name even if Name was changed.
            if (!IsModified)
            {
                _trigger.Name = Name;
            }

            _trigger.TriggerWait = TriggerWait;
            _trigger.TriggerHoldDelay = TriggerHoldDelay;
            _trigger.Source = TagSelectionVM.SelectedTag;
            _trigger.Condition = SelectedCondition;
            // Only the operand fields used by the chosen condition are written; the others keep
            // their previous values, e.g. switching from HighThreshold to LowThreshold leaves the
            // old HighThreshold in place.
            switch (_selectedCondition)
            {
                case TriggerCondition.LowThreshold:
                    _trigger.LowThreshold = _value1;
                    break;
                case TriggerCondition.HighThreshold:
                    _trigger.HighThreshold = _value1;
                    break;
                case TriggerCondition.InsideRange:
                case TriggerCondition.OutsideRange:
                    // Bounds are ordered so LowThreshold is never above HighThreshold; e.g. Value1
                    // 1500 and Value2 500 give 500..1500, while equal values take the else branch.
                    if (_value1 > _value2)
                    {
                        _trigger.LowThreshold = _value2;
                        _trigger.HighThreshold = _value1;
                    }
                    else
                    {
                        _trigger.LowThreshold = _value1;
                        _trigger.HighThreshold = _value2;
                    }
                    break;
                case TriggerCondition.EqualsTo:
                case TriggerCondition.NotEqualTo:
                    _trigger.BoolValue = _boolValue;
                    break;
            }

            // The same instance given to or created by the constructor, now updated.
            return _trigger;
        }

    }
}
