/*
 * Keeps one user-defined expression tag current by recomputing an NCalc expression whenever a tag
 * it refers to changes. The constructor replaces each referenced tag name in the expression text
 * with a short generated parameter name, seeds those parameters from the TagStore, evaluates once
 * and then subscribes to the store. OnNext refreshes one parameter, evaluates again and writes the
 * result to the item's own tag. QuickEvaluateExpression does a one-off evaluation from current
 * store values without subscribing, and converts temperatures into display units.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Tags;
using NCalc;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace DalneTec.Processors.CustomTag
{
    public class CustomExpressionEvaluationProcess : IObserver<Tag>
    {
        #region Fields

        private readonly TagStore _tagStore;
        private IDisposable _unsubscriber;
        /// <summary>
        /// Maps each referenced tag to its generated parameter name and its latest value. The keys
        /// are fixed at construction, and afterwards only the values change.
        /// </summary>
        private readonly Dictionary<TagId, TagExpInfo> _tagIdValueDictionary = new();
        private UserDataItem _userDataItem;

        private readonly string _remappedExpression = string.Empty;
        #endregion

        #region Constructor
        public CustomExpressionEvaluationProcess(UserDataItem userDataItem)
        {
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            _userDataItem = userDataItem;
            var rv = GenerateRemaps(userDataItem.QueryExpressions, userDataItem.QueryExpressionString);
            _remappedExpression = rv.Item2;
            foreach (var kvp in rv.Item1)
            {
                TagId key = kvp.Key;
                // A tag already present keeps its first entry.
                if (!_tagIdValueDictionary.ContainsKey(key))
                {
                    TagExpInfo expInfo = new()
                    {
                        RemapName = kvp.Value,
                        Value = _tagStore.ReadTagValue<double>(key)
                    };

                    _tagIdValueDictionary.Add(key, expInfo);
                }
            }

            EvaluateExpressions();

            _unsubscriber = _tagStore.Subscribe(this);
        }

        #endregion

        #region IObserver Members

        public void OnNext(Tag tag)
        {
            // Only tags used by the expression, and only numeric or bool data, trigger work; all
            // other tags are ignored.
            if (_tagIdValueDictionary.ContainsKey(tag.Id))
            {
                if (tag.DataType == typeof(TimedDouble) ||
                    tag.DataType == typeof(double) ||
                    tag.DataType == typeof(int) ||
                    tag.DataType == typeof(bool))
                {
                    if (tag.DataContext == TagDataContext.TemperatureC ||
                    tag.DataContext == TagDataContext.TemperatureF ||
                    tag.DataContext == TagDataContext.TemperatureK)
                    {
                        // Any temperature-context input marks the whole item as a temperature tag,
                        // and nothing here clears that flag.
                        _userDataItem.TemperatureTag = true;
                    }
                    // Values are used as the tag gives them, without the unit conversion that
                    // QuickEvaluateExpression applies.
                    var value = tag.GetValue<double>();
                    _tagIdValueDictionary[tag.Id].Value = value;
                    EvaluateExpressions();
                }
            }
        }

        #endregion Overrides

        #region Private Methods
        private void EvaluateExpressions()
        {
            try
            {
                if (_userDataItem != null)
                {
                    // A new Expression is built on every evaluation from the remapped text and all
                    // current parameter values.
                    Expression expression = new(_remappedExpression);
                    foreach (var tagExpInfo in _tagIdValueDictionary)
                    {
                        expression.Parameters.Add(tagExpInfo.Value.RemapName, tagExpInfo.Value.Value);
                    }
                    // Any evaluation or conversion failure is logged, and the output tag keeps its
                    // previous value.
                    double newValue = Convert.ToDouble(expression.Evaluate());
                    _tagStore.UpdateTag(_userDataItem.TagId, newValue);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Custom expression calculation exception", ex, nameof(EvaluateExpressions));
            }
        }

        /// <summary>
        /// Re-maps tag ID values to a A-ZAA etc to allow for large tag IDs.
        /// </summary>
        /// <returns>A named tuple with the map and a re-mapped query expression string.</returns>
        private static (Dictionary<TagId, string>, string) GenerateRemaps(IEnumerable<QueryExpression> expressions, string expressionString)
        {
            var strings = new List<string>();
            foreach (QueryExpression queryExpression in expressions)
            {
                if (queryExpression is not null && !string.IsNullOrEmpty(queryExpression.SelectedTag))
                {
                    strings.Add(queryExpression.SelectedTag);
                }
            }
            // Sort descending by length to ensure longer strings are replaced before smaller ones that might be substrings of larger ones.
            strings.Sort((a, b) => b.Length.CompareTo(a.Length));
            var remap = new Dictionary<TagId, string>();
            int index = 0;
            // Worked case: references UserData.Temp1 and UserData.T become AAA and BAA in that
            // order, so UserData.T never matches inside UserData.Temp1. A repeated reference still
            // uses up a name but finds nothing left to replace, and TryAdd keeps the first
            // mapping.
            foreach (var str in strings)
            {
                TagId id = TagId.TagIdFromString(str);
                string tagName = GetName(index++) ?? "";
                expressionString = expressionString.Replace(str, tagName);
                remap.TryAdd(id, tagName);
            }
            return (remap, expressionString);
        }
        private static unsafe string GetName(int value)        // Only 15,625 options. Unlikely to see that many tags evaluated.
        {
            // Builds three base-25 digits from 'A' to 'Y', least significant first: 0 gives AAA, 1
            // gives BAA, 25 gives ABA and 26 gives BBA.
            char* chars = stackalloc char[3];
            for (int i = 0; i < 3; i++)
            {
                var remainder = value % 25;     // Skip 'Z' as it is the first 'AA' permutation.
                char chToAdd = (char)('A' + remainder);
                value = (value - remainder) / 25;
                chars[i] = chToAdd;
            }
            return new string(chars, 0, 3);
        }
        /// <summary>
        /// A quick method to evaluate a custom expression without having to go through the recurring tag system.
        /// </summary>
        public static double QuickEvaluateExpression(IEnumerable<QueryExpression> queryExpression, string queryExpressionString)
        {
            // Tag query expression could looks like this: UserData.A+UserData.B
            var rv = GenerateRemaps(queryExpression, queryExpressionString);
            try
            {
                var tunits = ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings.TemperatureUnits;
                TagStore store = ServiceLocator.Current.GetInstance<TagStore>();
                Expression expression = new(rv.Item2);
                foreach (var kvp in rv.Item1)
                {
                    // Tags missing from the store, or returned as null, are left without a
                    // parameter.
                    if (store.ContainsTag(kvp.Key))
                    {
                        Tag tag = store.GetTag(kvp.Key);
                        if (tag != null)
                        {
                            double value = store.ReadTagValue<double>(kvp.Key);
                            // TimedDouble temperature tags are converted from their own unit into
                            // the display unit from settings. Other tags pass through unchanged.
                            if (tag.DataType == typeof(TimedDouble))
                            {
                                value = tag.DataContext switch
                                {
                                    TagDataContext.TemperatureC => TemperatureConverter.ConvertValue(value, TemperatureUnits.C, tunits),
                                    TagDataContext.TemperatureF => TemperatureConverter.ConvertValue(value, TemperatureUnits.F, tunits),
                                    TagDataContext.TemperatureK => TemperatureConverter.ConvertValue(value, TemperatureUnits.K, tunits),
                                    _ => value
                                };
                            }
                            expression.Parameters.Add(kvp.Value, value);
                        }
                    }
                }
                return Convert.ToDouble(expression.Evaluate());
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(typeof(CustomExpressionEvaluationProcess), "Custom expression calculation exception", ex, nameof(QuickEvaluateExpression));
                // Any failure in lookup, conversion or evaluation is logged and reported as -1.
                return -1;
            }
        }
        #endregion

        #region Overrides
        public void OnError(Exception error)
        {

        }

        public void OnCompleted()
        {

        }
        #endregion

        /// <summary>
        /// Clearing the map and the item means any later OnNext or evaluation does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_unsubscriber != null)
            {
                _unsubscriber.Dispose();
                _unsubscriber = null;
            }
            _tagIdValueDictionary.Clear();
            _userDataItem = null;
        }

        /// <summary>
        /// Mutable holder, so that OnNext can change Value in place through the dictionary lookup.
        /// </summary>
        private class TagExpInfo
        {
            public string RemapName;
            public double Value;
        }
    }
}
