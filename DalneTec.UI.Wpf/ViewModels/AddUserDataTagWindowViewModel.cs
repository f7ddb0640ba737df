/*
 * View model for a dialog that creates or edits a user data tag: a name plus a value that is a
 * number, a string, a bool, or an expression built from up to six QueryExpression rows. Tags
 * offered for the rows come from TagStore, filtered to values convertible to double, int or
 * TimedDouble, and are grouped by device name for display. For expression tags, property changes
 * on rows added by AddQueryExpression and a one-second timer tick rebuild QueryExpressionString
 * from the rows. Each assignment of that string recomputes CalculatedValue through
 * CustomExpressionEvaluationProcess. Saving runs ValidateAddUserDataItem, which leaves its message
 * in ErrorStatus, and closes with true only when it passes.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Resources;
using DalneTec.Common.Settings;
using DalneTec.Processors.CustomTag;
using DalneTec.Tags;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Data;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using CommonServiceLocator;
using DalneTec.Processors;
using Prism.Commands;
using System.Windows.Input;
using DalneTec.UI.Wpf.Resources;
using System.ComponentModel.Design;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class AddUserDataTagWindowViewModel : MessageViewModel
    {
        private TagStore _tagStore;
        private ObservableCollection<QueryExpression> _queryExpressions;
        private ObservableCollection<TagId> _tags;
        private ICollectionView _groupedTags;
        private string _errorStatus;
        private string _calculatedValue;
        private string _name;
        private TypeOfTag _selectedTagType;
        private CustomTagService _customTagService;
        private readonly bool _isEditUserDataTag;
        /// <summary>
        /// Name at edit time. Validation skips the duplicate-name check when an edited tag keeps
        /// this name.
        /// </summary>
        private readonly string? _originalName;
        private string _queryExpressionString = "";
        /// <summary>
        /// Trailing characters that EvaluateQueryExpressionString trims off the joined row text.
        /// </summary>
        private readonly char[] _operators = new char[] { '+', '-', '*', '/', '%' };
        private string _selectedBoolType;
        /// <summary>
        /// Created lazily by StartTimer and disposed and nulled by StopTimer. It runs only while
        /// the selected type is Expression.
        /// </summary>
        private Timer _timerQueryExpressionString;
        public ICommand SaveAndExitCommand { get; private set; }
        public ICommand CancelAndExitCommand { get; private set; }
        public ICommand AddExpressionCommand { get; private set; }
        public ICommand RemoveExpressionCommand { get; private set; }
        public IDialogService ExceptionWindowDialog { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged(nameof(Name)); }
        }
        public ObservableCollection<QueryExpression> QueryExpressions
        {
            get { return _queryExpressions; }
            set { _queryExpressions = value; RaisePropertyChanged(nameof(QueryExpressions)); }
        }

        public ObservableCollection<TagId> Tags
        {
            get { return _tags; }
            set
            {
                _tags = value;
                RaisePropertyChanged(nameof(Tags));
                // Rebuilds the grouped view over the new collection; without this, GroupedTags
                // would still show the old one.
                UpdateGroupedTags();
            }
        }

        public ICollectionView GroupedTags
        {
            get { return _groupedTags; }
            set
            {
                _groupedTags = value;
                RaisePropertyChanged(nameof(GroupedTags));
            }
        }

        public string QueryExpressionString
        {
            get { return _queryExpressionString; }
            set
            {
                _queryExpressionString = value;
                RaisePropertyChanged(nameof(QueryExpressionString));
                // Only expression tags are evaluated; for other types the string is the literal
                // value.
                if (SelectedTagType == TypeOfTag.Expression)
                {
                    CalculateExpression();
                }
            }
        }

        public string ErrorStatus
        {
            get { return _errorStatus; }
            set { _errorStatus = value; RaisePropertyChanged(nameof(ErrorStatus)); }
        }
        public string CalculatedValue
        {
            get { return _calculatedValue; }
            set { _calculatedValue = value; RaisePropertyChanged(nameof(CalculatedValue)); }
        }

        public TypeOfTag SelectedTagType
        {
            get
            { return _selectedTagType; }
            set
            {
                _selectedTagType = value; RaisePropertyChanged(nameof(SelectedTagType));

                // Switching type discards all rows, and an expression type starts again from one
                // empty row. In the edit constructor QueryExpressions is still null here, so
                // nothing is cleared there.
                if (QueryExpressions != null)
                {
                    QueryExpressions.Clear();
                    if (_selectedTagType == TypeOfTag.Expression)
                    {
                        AddQueryExpression(null);
                    }
                }
                if (_selectedTagType == TypeOfTag.Expression)
                {
                    StartTimer();
                }
                else
                {
                    StopTimer();
                }
                // Reset last, so for Expression this assignment also runs CalculateExpression on
                // the fresh rows.
                QueryExpressionString = "";
            }
        }
        public string SelectedBoolType
        {
            get
            {
                return _selectedBoolType;
            }
            set
            {
                _selectedBoolType = value;
                RaisePropertyChanged(nameof(SelectedBoolType));
            }
        }
        public List<Tuple<TypeOfTag, string>> TagType { get; private set; }
        public List<string> BoolType { get; private set; }
        private void InitialiseComboBoxes()
        {
            // Each entry pairs the enum value with its display text for the type combo box.
            TagType = new List<Tuple<TypeOfTag, string>>()
            {
                new(TypeOfTag.Number, CommonStrings.TagType_Number),
                new(TypeOfTag.Expression, CommonStrings.TagType_Expression),
                new(TypeOfTag.String, CommonStrings.TagType_String),
                new(TypeOfTag.Bool, CommonStrings.TagType_Bool)
            };
            BoolType = new List<string>()
            {
                StringResources.True,
                StringResources.False
            };
        }

        private void UpdateGroupedTags()
        {
            if (_tags != null)
            {
                // GetDefaultView returns the collection's shared default view. Its groupings are
                // cleared first so repeated calls don't stack duplicate DeviceName groups.
                GroupedTags = CollectionViewSource.GetDefaultView(_tags);
                GroupedTags.GroupDescriptions.Clear();
                GroupedTags.GroupDescriptions.Add(new PropertyGroupDescription(nameof(TagId.DeviceName)));
            }
        }

        public AddUserDataTagWindowViewModel()
        {
            Initialize();
            QueryExpressions = new ObservableCollection<QueryExpression>();
            _isEditUserDataTag = false;
        }
        public AddUserDataTagWindowViewModel(UserDataItem userDataItem)
        {
            Initialize();
            // Drops the edited tag's own entry so it cannot be picked as a row in its own
            // expression.
            var tag = _tags.FirstOrDefault(x => x.TagID == userDataItem.TagId.TagID);
            if (tag != null)
            {
                _tags.Remove(tag);
            }
            Name = userDataItem.Name;
            _originalName = userDataItem.Name;
            // Set before the rows and string are loaded, because this setter clears rows and
            // resets QueryExpressionString.
            SelectedTagType = userDataItem.TagType;
            // Rows are copied into new QueryExpression objects without a PropertyChanged handler,
            // so their edits reach QueryExpressionString through the timer tick.
            QueryExpressions = new(userDataItem.QueryExpressions.Select(q => new QueryExpression(q.Index) { SelectedTag = q.SelectedTag, BraceOperator = q.BraceOperator, ConditionalOperator = q.ConditionalOperator }));
            QueryExpressionString = userDataItem.QueryExpressionString;
            _isEditUserDataTag = true;
            if (SelectedTagType == TypeOfTag.Bool)
            {
                // Written to the backing field, so no change notification is raised for it.
                _selectedBoolType = userDataItem.SelectedBoolType;
            }
        }
        private void Initialize()
        {
            SaveAndExitCommand = new DelegateCommand(SaveAndExit);
            CancelAndExitCommand = new DelegateCommand(CancelAndExit);
            AddExpressionCommand = new DelegateCommand<int?>(AddQueryExpression);
            RemoveExpressionCommand = new DelegateCommand<int?>(RemoveQueryExpression);
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            _tags = new ObservableCollection<TagId>();
            _customTagService = ServiceLocator.Current.GetInstance<CustomTagService>();
            // The second OrderBy re-sorts by DeviceName, and because LINQ ordering is stable,
            // tag-name order is kept within each device.
            _tags.AddRange(_tagStore.TagList
                .Where(x => x.Value.CanConvert<double>() || x.Value.CanConvert<int>() || x.Value.CanConvert<TimedDouble>())
                .Select(y => y.Key)
                .OrderBy(a => a.TagName, new AlphaNumericComparer())
                .OrderBy(x => x.DeviceName, new AlphaNumericComparer()));
            UpdateGroupedTags();
            InitialiseComboBoxes();
        }
        /// <summary>
        /// Closes with true only when validation passes; otherwise the dialog stays open with
        /// ErrorStatus set. Exceptions are logged and shown through ExceptionWindowDialog, which
        /// must be assigned by the caller.
        /// </summary>
        private void SaveAndExit()
        {
            try
            {
                if (ValidateAddUserDataItem())
                {
                    OnCloseRequest(true);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while saving user data tag", ex, nameof(SaveAndExit));
                var errorWindow = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(errorWindow);
            }
        }
        private void CancelAndExit()
        {
            try
            {
                OnCloseRequest(false);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while closing", ex, nameof(CancelAndExit));
                var errorWindow = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(errorWindow);
            }
        }
        private void AddQueryExpression(int? index)
        {
            // At most six rows; further adds are ignored.
            if (QueryExpressions.Count < 6)
            {
                var queryExpression = new QueryExpression(0);
                queryExpression.PropertyChanged += QueryExpression_PropertyChanged;
                // Inserts after the row at index unless index is null or points at the last row,
                // in which case it appends. With three rows, index 0 inserts at position 1 and
                // index 2 appends. The new row's index 0 is then overwritten by renumbering.
                if (index.HasValue && index < QueryExpressions.Count - 1)
                {
                    QueryExpressions.Insert(index.Value + 1, queryExpression);
                }
                else
                {
                    QueryExpressions.Add(queryExpression);
                }
                UpdateQueryExpressionIndexes();
                EvaluateQueryExpressionString();
            }
        }

        private void QueryExpression_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            EvaluateQueryExpressionString();
        }       

        /// <summary>
        /// Concatenates each row's text and trims all trailing operator characters. For example
        /// "A+B*" becomes "A+B", and "A+-" becomes "A". With no rows the string is left unchanged.
        /// </summary>
        internal void EvaluateQueryExpressionString()
        {
            var query = new StringBuilder();
            foreach (var _queryExpression in QueryExpressions)
            {
                query.Append(_queryExpression.ToString());
            }
            if (QueryExpressions.Count > 0)
            {
                QueryExpressionString = query.ToString().TrimEnd(_operators);
            }
        }

        private void RemoveQueryExpression(int? index)
        {
            // A null index is ignored. Removing the only row adds a fresh one, which
            // AddQueryExpression renumbers, so an expression keeps at least one row.
            if (index.HasValue)
            {
                var i = index.Value;
                QueryExpressions.RemoveAt(i);
                if (QueryExpressions.Count > 0)
                {
                    UpdateQueryExpressionIndexes();
                }
                else
                {
                    AddQueryExpression(null);
                }
                EvaluateQueryExpressionString();
            }
        }

        #region Mathematical Expression Evaluator
        public void CalculateExpression()
        {
            if (QueryExpressions != null)
            {
                // The result is shown in fixed-point form with four decimals, so 2.5 becomes
                // "2.5000".
                var evaluatedExpression = CustomExpressionEvaluationProcess.QuickEvaluateExpression(QueryExpressions, QueryExpressionString);
                CalculatedValue = evaluatedExpression.ToString("F4");
            }
        }
        #endregion
        /// <summary>
        /// Checks stop at the first failure, and its message is left in ErrorStatus. The name must
        /// be non-empty and letters or digits only, and unless it is the edited tag's own name it must not be taken already.
        /// </summary>
        private bool ValidateAddUserDataItem()
        {
            // Stays false on every early return. Checks stop at the first failure.
            bool isValid = false;
            if (string.IsNullOrEmpty(Name))
            {
                ErrorStatus = StringResources.UserData_Name_cannot_be_empty;
                return isValid;
            }
            else if (Name.Contains(' '))
            {
                ErrorStatus = StringResources.UserData_Name_cannot_have_space;
                return isValid;
            }
            else if (Name.Any(ch => !char.IsLetterOrDigit(ch)))
            {
                ErrorStatus = StringResources.UserData_Name_cannot_have_special_chars;
                return isValid;
            }
            if (SelectedTagType == TypeOfTag.Number)
            {
                // Parsed with invariant culture and NumberStyles.Any, so "1,234.5" and "1.5e3"
                // pass.
                if (!IsNumeric(QueryExpressionString))
                {
                    ErrorStatus = StringResources.UserData_Not_A_Number;
                    return isValid;
                }
            }
            else if (SelectedTagType == TypeOfTag.Bool)
            {
                // The chosen True or False text becomes the stored value string. No evaluation
                // runs, because the type is not Expression.
                QueryExpressionString = SelectedBoolType;
            }
            else if (SelectedTagType == TypeOfTag.Expression)
            {
                // Order: balanced brackets, then a non-empty string, then a tag selected on every
                // row.
                if (!ValidateBrackets())
                {
                    ErrorStatus = StringResources.UserData_Equation_Incorrect;
                    return isValid;
                }
                if(string.IsNullOrEmpty(QueryExpressionString))
                {
                    ErrorStatus = StringResources.UserData_Value_cannot_be_empty;
                    return isValid;
                }
                foreach (var _queryExpression in QueryExpressions)
                {
                    if (string.IsNullOrWhiteSpace(_queryExpression.SelectedTag))
                    {
                        ErrorStatus = StringResources.UserData_Tag_cannot_be_empty;
                        return isValid;
                    }
                }
            }
            // The duplicate check is skipped only when editing and the name is unchanged.
            if ((!_isEditUserDataTag || Name != _originalName) && _customTagService.CheckForDuplicateName(Name))
            {
                ErrorStatus = StringResources.UserData_Value_Duplicate;
                return isValid;
            }
            isValid = true;
            ErrorStatus = "";
            return isValid;
        }
        public static bool IsNumeric(string Expression)
        {
            double retNum;
            // Returns false for null or empty input.
            return double.TryParse(Expression, System.Globalization.NumberStyles.Any, NumberFormatInfo.InvariantInfo, out retNum);
        }
        /// <summary>
        /// Only '(' is ever pushed, so a ')' fails exactly when nothing is open. ")(" fails at the
        /// first character, and "(a)(b" fails at the end because one '(' is left.
        /// </summary>
        private bool ValidateBrackets()
        {
            var stack = new Stack<char>();
            int length = QueryExpressionString.Length;
            for (int i = 0; i < length; ++i)
            {
                if (QueryExpressionString[i] == '(')
                {
                    stack.Push(QueryExpressionString[i]);
                }
                else if (QueryExpressionString[i] == ')')
                {
                    if (stack.Count == 0 || stack.Pop() != '(')
                    {
                        return false;
                    }
                }
            }
            return stack.Count == 0;
        }
        private void StartTimer()
        {
            // Reuses an existing timer. The interval is one second with AutoReset, and Elapsed is
            // raised on a thread-pool thread because no SynchronizingObject is set.
            if (_timerQueryExpressionString == null)
            {
                _timerQueryExpressionString = new Timer(1000); // Interval is 1 sec
                _timerQueryExpressionString.Elapsed += OnTimedEvent;
                _timerQueryExpressionString.AutoReset = true;
            }
            _timerQueryExpressionString.Start();
        }
        /// <summary>
        /// Nulling the field makes the next StartTimer build a new timer.
        /// </summary>
        internal void StopTimer()
        {
            if (_timerQueryExpressionString != null)
            {
                _timerQueryExpressionString.Stop();
                _timerQueryExpressionString.Dispose();
                _timerQueryExpressionString = null;
            }
        }

        private void OnTimedEvent(Object? source, ElapsedEventArgs e)
        {
            EvaluateQueryExpressionString();
        }
        /// <summary>
        /// Keeps each row's Index equal to its position after inserts and removals.
        /// </summary>
        private void UpdateQueryExpressionIndexes()
        {
            for (int i = 0; i < QueryExpressions.Count; i++)
            {
                QueryExpressions[i].Index = i;
            }
        }
        /// <summary>
        /// Detaches the timer and row handlers before base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (_timerQueryExpressionString != null)
            {
                _timerQueryExpressionString.Elapsed -= OnTimedEvent;
            }
            foreach (var queryExpression in QueryExpressions)
            {
                queryExpression.PropertyChanged -= QueryExpression_PropertyChanged;
            }
            base.Dispose();
        }
    }
}
