/*
 * Offers tags from the shared tag store as device-grouped tree nodes so the user can pick one tag
 * or check several. The constructor resolves the store through the service locator and fills
 * AvailableTags at once. FilterUserDataTags and TagsFromSourceExcept later replace or narrow that
 * list. Closing the selection panel re-announces the derived selection properties and raises
 * SelectedTagChanged, so listeners read the result after close. SetSelectedTag and SetCheckedTags
 * restore an earlier choice, but only among tags currently in AvailableTags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalneTec.Common;
using DalneTec.Common.Licensing;
using DalneTec.Tags;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class SelectDataTagControlViewModel : BindableBase
    {
        #region Data Members

        TagStore _tagStore;
        bool _isLogging;

        #endregion

        public SelectDataTagControlViewModel(bool isMultiSelect, bool isLogging)
        {
            IsMultiSelect = isMultiSelect;
            _isLogging = isLogging;
            CloseTagSelectionCommand = new DelegateCommand(() => ShowTagSelection = false);
            // The store and the empty AvailableTags list must both exist before
            // RefreshTagsFromStore runs, because it reads the store and clears the list.
            var tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();

            _tagStore = tagStore;
            AvailableTags = new List<TreeViewDataSource>();
            RefreshTagsFromStore();
        }

        private void RefreshTagsFromStore()
        {
            // A tag qualifies if it is logging-visible and convertible to double or int, or is a
            // bool that is selectable on the UI, or is convertible to DateTime whatever its flags;
            // only the keys are kept.
            var filteredTags = from x in _tagStore.TagList where
                ((x.Value.LoggingVisible && x.Value.CanConvert<double>()) ||
                 (x.Value.LoggingVisible && x.Value.CanConvert<int>()) ||
                 (x.Value.CanConvert<bool>() && x.Value.IsSelectableOnUI) ||
                 x.Value.CanConvert<DateTime>())
                select x.Key;
            // Only for the IVisionProbe product: in logging mode every tag whose name contains
            // "ROI" is dropped, otherwise the list stays whole but CanChangeTags is set to false.
            if (CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>().ProductCode ==
                ProductCode.IVisionProbe)
            {
                if (_isLogging)
                {
                    filteredTags = filteredTags.Where(x => !x.TagName.Contains("ROI"));
                }
                else
                {
                    CanChangeTags = false;
                }
            }
            // One tree node per device name, with devices and the tags inside each device sorted
            // by AlphaNumericComparer.
            var filteredTagsBy = filteredTags.GroupBy(z => z.DeviceName)
                .OrderBy(a => a.Key, new AlphaNumericComparer());

            AvailableTags.Clear();
            foreach (var tagGroup in filteredTagsBy)
            {
                AvailableTags.Add(new TreeViewDataSource(IsMultiSelect, tagGroup.Key,
                    tagGroup.OrderBy(x => x.TagName, new AlphaNumericComparer())));
            }

            // The list was changed in place, so bindings need an explicit change notice to pick up
            // the new contents.
            RaisePropertyChanged(nameof(AvailableTags));
        }

        internal void TagsFromSourceExcept(string sourceName)
        {
            // Builds a new list without any node whose Name equals sourceName; an unmatched name
            // leaves the contents as they were.
            AvailableTags = AvailableTags.Where(item => item.Name != sourceName).ToList();
            RaisePropertyChanged(nameof(AvailableTags));
        }

        /// <summary>
        /// Replaces the current contents with tags from devices whose name contains "UserData",
        /// skipping expression tags and keeping those convertible to double, int or string; unlike
        /// RefreshTagsFromStore it has no product check and leaves CanChangeTags alone.
        /// </summary>
        internal void FilterUserDataTags()
        {
            var filteredTags = from x in _tagStore.TagList where
                (x.Key.DeviceName.Contains("UserData") && !x.Value.IsExpressionTag &&
                 (x.Value.CanConvert<double>() || x.Value.CanConvert<int>() || x.Value.CanConvert<string>()))
                select x.Key;

            var filteredTagsBy = filteredTags.GroupBy(z => z.DeviceName)
                .OrderBy(a => a.Key, new AlphaNumericComparer());

            AvailableTags.Clear();
            foreach (var tagGroup in filteredTagsBy)
            {
                AvailableTags.Add(new TreeViewDataSource(IsMultiSelect, tagGroup.Key,
                    tagGroup.OrderBy(x => x.TagName, new AlphaNumericComparer())));
            }

            RaisePropertyChanged(nameof(AvailableTags));
        }

        #region Properties

        public bool CanChangeTags { get; private set; } = true;
        public event EventHandler<EventArgs> SelectedTagChanged;

        /// <summary>
        /// Equivalent to single-select, non-logging mode.
        /// </summary>
        public SelectDataTagControlViewModel() : this(false, false)
        {
        }

        public System.Windows.Input.ICommand CloseTagSelectionCommand { get; }

        bool _showTagSelection;

        public bool ShowTagSelection
        {
            get => _showTagSelection;

            // Notifies even when the value is unchanged; setting true raises only its own change,
            // while setting false also refreshes the dependent properties and fires
            // SelectedTagChanged.
            set
            {
                _showTagSelection = value;
                RaisePropertyChanged();
                if (!_showTagSelection)
                {
                    RaisePropertyChanged(nameof(SelectedTagText));
                    RaisePropertyChanged(nameof(CheckedTagsText));
                    RaisePropertyChanged(nameof(CanRoundDigitsBeModified));
                    RaisePropertyChanged(nameof(CheckedTags));
                    SelectedTagChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public bool IsMultiSelect { get; private set; }

        public string SelectedTagText => SelectedTag != null ? SelectedTag.ToString() : "";

        public bool CanRoundDigitsBeModified
        {
            // True only when a tag is selected, the store still finds it, its raw value is not a
            // TimedDouble and its data type is not DateTime.
            get
            {
                if (SelectedTag != null)
                {
                    var tag = _tagStore.GetTag(SelectedTag);
                    return tag != null && !(tag.GetUnconvertedValue() is TimedDouble) &&
                           tag.DataType != typeof(DateTime);
                }

                return false;
            }
        }

        public IEnumerable<string> CheckedTagsText => CheckedTags.Select(x => x.ToString());

        public List<TreeViewDataSource> AvailableTags { get; private set; }

        TreeViewTagData _selectedTreeDataTag;

        public TreeViewTagData SelectedTreeDataTag
        {
            get => _selectedTreeDataTag;
            // Assigning null clears the tree selection but keeps the previous SelectedTag.
            set
            {
                _selectedTreeDataTag = value;
                RaisePropertyChanged();
                if (SelectedTreeDataTag != null)
                {
                    SelectedTag = SelectedTreeDataTag.TagId;
                }
            }
        }

        public TagId SelectedTag { get; private set; }

        /// <summary>
        /// Flattens every node's tags; an IsChecked of null counts as unchecked, and each read
        /// builds a new list.
        /// </summary>
        public List<TagId> CheckedTags =>
            AvailableTags.SelectMany(x => x.TagIds).Where(y => y.IsChecked.GetValueOrDefault()).Select(z => z.TagId)
                .ToList();

        /// <summary>
        /// Selects the first tree entry whose TagId matches; if none matches, the selection stays
        /// unchanged.
        /// </summary>
        public void SetSelectedTag(TagId tagId)
        {
            foreach (var tagSource in AvailableTags)
            {
                foreach (var tagDisplay in tagSource.TagIds)
                {
                    if (tagDisplay.TagId == tagId)
                    {
                        SelectedTreeDataTag = tagDisplay;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Every tag in AvailableTags is set, true when listed and false otherwise, so tags not
        /// passed in are unchecked; the set ignores duplicates, and ids not present in the tree
        /// have no effect.
        /// </summary>
        public void SetCheckedTags(List<TagId> tagId)
        {
            var checkedTags = new HashSet<TagId>(tagId);
            foreach (var tagSource in AvailableTags)
            {
                foreach (var tag in tagSource.TagIds)
                {
                    tag.IsChecked = checkedTags.Contains(tag.TagId);
                }
            }
        }

        #endregion
    }
}
