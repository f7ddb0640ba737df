/*
 * Manages the user-defined UserData tags kept in settings. It creates a TagStore tag for each
 * configured item, runs an expression evaluator for each expression item, and keeps the
 * configuration in step when items are added, edited or removed. On construction every item's tag
 * is created first, and only then are evaluators started. A one-second DispatcherTimer
 * re-publishes each item's current value. Dispose stops the timer, writes the live values of
 * non-expression tags back into the configuration text and disposes every evaluator.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;

namespace DalneTec.Processors.CustomTag
{
    public class CustomTagService : IDisposable
    {
        #region Fields
        protected SettingsBase _settings;
        private UserDataConfiguration _userDataConfiguration;
        private TagCreator _tagCreator;
        private readonly TagStore _tagStore;
        private DispatcherTimer _userDataTagUpdateTimer;
        /// <summary>
        /// Holds one evaluator per expression item, keyed by item name; Dictionary.Add throws if a
        /// name repeats.
        /// </summary>
        private readonly Dictionary<string, CustomExpressionEvaluationProcess> _evaluationProcesses;
        #endregion

        #region Properties
        public IEnumerable<CustomExpressionEvaluationProcess> CustomProcesses => _evaluationProcesses.Values;
        #endregion

        #region Constructor
        public CustomTagService()
        {
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _userDataConfiguration = _settings.UserDataConfiguration;
            _tagCreator = ServiceLocator.Current.GetInstance<TagCreator>();
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            _evaluationProcesses = new Dictionary<string, CustomExpressionEvaluationProcess>();
            // Every tag must exist before any evaluator is built, because each evaluator reads the
            // current values of the tags its expression uses. Evaluators are therefore not started
            // here (false) but in the next loop.
            foreach (var userDataItem in _userDataConfiguration.UserDataItems)
            {
                AddTagToTagStore(userDataItem, false);
            }
            foreach (var userDataItem in _userDataConfiguration.UserDataItems)
            {
                if (userDataItem.TagType == TypeOfTag.Expression)
                {
                    _evaluationProcesses.Add(userDataItem.Name, new CustomExpressionEvaluationProcess(userDataItem));
                }
            }
            StartUserDataTagUpdateTimer();
        }
        #endregion

        #region Methods
        public void AddTagToTagStore(UserDataItem userDataItem, bool evaluateExpression = true)
        {
            TagId customTagId = new("UserData", userDataItem.Name);

            // This check is needed when the user edits an existing filter, since there is no option to edit the label or type
            // we can just remove the tag from the tagstore and create it again.
            if (_tagStore.ContainsTag(customTagId))
            {
                _tagStore.RemoveTag(customTagId);
            }
            // Every type not listed, Expression included, takes the default branch and gets a
            // double tag.
            switch (userDataItem.TagType)
            {
                case TypeOfTag.String:
                    _tagCreator.AddTag(customTagId, "User data " + userDataItem.Name, userDataItem.QueryExpressionString, string.Empty, string.Empty, TagAccess.Read, TagStatus.DataTag, true, true);
                    break;
                case TypeOfTag.Number:
                    // Parsed with the invariant culture, and text that fails to parse yields 0.
                    // The tag's range is -10000..10000.
                    double.TryParse(userDataItem.QueryExpressionString, NumberStyles.Any, CultureInfo.InvariantCulture, out var userIntValue);
                    _tagCreator.AddTag(customTagId, "User data " + userDataItem.Name, userIntValue, -10000d, 10000d, TagAccess.Read, TagStatus.DataTag, true, true, false, TagDataContext.Unknown);
                    break;
                case TypeOfTag.Bool:
                    // Text that fails to parse yields false.
                    bool.TryParse(userDataItem.QueryExpressionString, out var userBoolValue);
                    _tagCreator.AddTag(customTagId, "User data " + userDataItem.Name, userBoolValue, false, true, TagAccess.Read, TagStatus.DataTag, true, true, true);
                    break;
                default:
                    // Expression tags start at 0 and are filled in by their evaluator.
                    // TemperatureTag selects the Celsius context.
                    TagDataContext customTagDataContext = userDataItem.TemperatureTag ? TagDataContext.TemperatureC : TagDataContext.Unknown;
                    _tagCreator.AddTag(customTagId, "User data " + userDataItem.Name, 0d, -10000d, 10000d,
                        TagAccess.Read, TagStatus.DataTag, true, true, false, customTagDataContext, true);
                    if (evaluateExpression)
                    {
                        // Editing an expression replaces its evaluator. The old one is disposed
                        // first, so it no longer writes to the recreated tag.
                        if (_evaluationProcesses.Remove(userDataItem.Name, out var oldProcess))
                        {
                            oldProcess.Dispose();
                        }
                        _evaluationProcesses.Add(userDataItem.Name, new CustomExpressionEvaluationProcess(userDataItem));
                    }
                    break;
            }
            // Value-type items publish their new value at once, while expression items get theirs
            // from the evaluator.
            if (userDataItem.TagType != TypeOfTag.Expression)
            {
                Tag tag = _tagStore.GetTag(customTagId);
                if (tag is not null)
                {
                    _tagStore.NotifyTagChanged(tag);
                }
            }
            // Assigning the property to itself goes through its setter before the Add notification
            // is raised.
            _settings.UserDataConfiguration = _settings.UserDataConfiguration;
            _settings.UserDataConfiguration.OnConfigurationChanged(userDataItem, UserDataChangeType.Add);
        }

        public void RemoveTagFromTagStore(UserDataItem userDataItem)
        {
            TagId customTagId = new("UserData", userDataItem.Name);

            if (_tagStore.ContainsTag(customTagId.ToString()))
            {
                _tagStore.RemoveTag(customTagId);
            }
            if (_evaluationProcesses.Remove(userDataItem.Name, out var oldProcess))
            {
                oldProcess.Dispose();
            }
            // The tag and the evaluator are gone before the item leaves the configuration and the
            // Remove notification is raised.
            _settings.UserDataConfiguration.RemoveUserDataItem(userDataItem);
            _settings.UserDataConfiguration = _settings.UserDataConfiguration;
            _settings.UserDataConfiguration.OnConfigurationChanged(userDataItem, UserDataChangeType.Remove);
        }

        public bool CheckForDuplicateName(string name)
        {
            // The comparison is exact and case-sensitive, so Temp and temp count as different
            // names.
            if (_userDataConfiguration.UserDataItems.Any(item => item.Name.Equals(name)))
            {
                return true;
            }
            return false;
        }

        public double EvaluateCustomTag(Tag tag, out bool temperatureTag)
        {
            // With no matching item, the tag's own unconverted value is returned and
            // temperatureTag is false. An item without query expressions also returns the tag's
            // value but keeps its own TemperatureTag flag.
            var userDataItem = _userDataConfiguration.UserDataItems.FirstOrDefault(item => item.Name.Equals(tag.Id.TagName));
            var tagValue = GetTagValue(userDataItem, tag);
            temperatureTag = userDataItem is not null && userDataItem.TemperatureTag;
            return tagValue;
        }

        private static double GetTagValue(UserDataItem userDataItem, Tag tag)
        {
            if (userDataItem is null || userDataItem.QueryExpressions is null)
            {
                return (double)tag.GetUnconvertedValue();
            }

            // Evaluated fresh from current store values, with temperatures converted to display
            // units; returns -1 on failure.
            return CustomExpressionEvaluationProcess.QuickEvaluateExpression(userDataItem.QueryExpressions, userDataItem.QueryExpressionString);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            StopUserDataTagUpdateTimer();
            // Current values of non-expression tags are saved back as invariant-culture text, so
            // 1.5 is stored as "1.5". AddTagToTagStore parses that text again when the service is
            // next constructed.
            foreach (var item in _userDataConfiguration.UserDataItems)
            {
                if (item.TagType != TypeOfTag.Expression)
                {
                    var value = _tagStore.ReadTagValue<object>(item.TagId);
                    item.QueryExpressionString = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            _settings.UserDataConfiguration = _userDataConfiguration;
            foreach (var evaluationProcess in _evaluationProcesses)
            {
                evaluationProcess.Value.Dispose();
            }
            _evaluationProcesses.Clear();
        }
        #endregion
        #region TagUpdate Timer
        private void StartUserDataTagUpdateTimer()
        {
            // Starts only once, so a second call while the timer exists does nothing.
            if (_userDataTagUpdateTimer == null)
            {
                _userDataTagUpdateTimer = new DispatcherTimer();
                _userDataTagUpdateTimer.Interval = TimeSpan.FromSeconds(1);

                _userDataTagUpdateTimer.Tick += new EventHandler(UserDataTagUpdateTimer_Tick);
                _userDataTagUpdateTimer.Start();
            }
        }
        private void UserDataTagUpdateTimer_Tick(object sender, EventArgs e)
        {
            // Every second, each item's current value is read and written back unchanged, which
            // re-announces it through UpdateTag. The handler runs on the dispatcher thread.
            foreach (var item in _userDataConfiguration.UserDataItems)
            {
                var value = _tagStore.ReadTagValue<object>(item.TagId);
                _tagStore.UpdateTag(item.TagId, value);
            }
        }
        private void StopUserDataTagUpdateTimer()
        {
            if (_userDataTagUpdateTimer != null)
            {
                _userDataTagUpdateTimer.Stop();
                // Removal works with a new delegate because delegates compare equal by target and
                // method.
                _userDataTagUpdateTimer.Tick -= new EventHandler(UserDataTagUpdateTimer_Tick);
                _userDataTagUpdateTimer = null;
            }
        }
        #endregion
    }
}
