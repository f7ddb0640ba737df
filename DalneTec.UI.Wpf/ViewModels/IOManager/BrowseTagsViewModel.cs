/*
 * Builds the list of tags offered for pairing and links each tag to the pair assigned to it. When
 * the loaded command fires, tags are read from the service-located TagStore on a background task,
 * filtered, joined by a watchdog timer tag, sorted and published through Tags. AssignPairs then
 * links each tag to a pair from the collection given through Pairs. Any later change to that
 * collection reruns AssignPairs, so the links follow it. Both steps return early when their input
 * is missing, and they log exceptions instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Devices.Api.IO;
using DalneTec.Tags;
using Prism.Commands;
using Prism.Mvvm;
using CommonServiceLocator;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class BrowseTagsViewModel : BindableBase
    {
        #region Fields
        /// <summary>
        /// Created on first read of LoadedCommand, so every later read returns the same command
        /// instance.
        /// </summary>
        private DelegateCommand _loadedCommand;
        private ObservableCollection<PairViewModel> _pairs;
        #endregion

        #region Properties
        /// <summary>
        /// Null until BuildTagsFromTagStore finishes. The list is replaced as a whole and announced
        /// with RaisePropertyChanged, because a List raises no change events of its own.
        /// </summary>
        public List<TagViewModel> Tags { get; private set; }

        public ObservableCollection<PairViewModel> Pairs
        {
            // Moves the CollectionChanged subscription from the old collection to the new one, so
            // a replaced collection no longer triggers reassignment. The setter does not call
            // AssignPairs itself.
            set
            {
                if (_pairs != null)
                {
                    _pairs.CollectionChanged -= OnPairsChanged;
                }

                _pairs = value;

                if (_pairs != null)
                {
                    _pairs.CollectionChanged += OnPairsChanged;
                }
            }
        }

        public ICommand LoadedCommand => _loadedCommand ?? (_loadedCommand = new DelegateCommand(OnLoaded));
        #endregion

        #region Event Handlers
        /// <summary>
        /// The order matters: AssignPairs returns at once while Tags is null, so the tags must be
        /// built first.
        /// </summary>
        private async void OnLoaded()
        {
            await BuildTagsFromTagStore();
            await AssignPairs();
        }

        private async Task BuildTagsFromTagStore()
        {
            // Without a location provider there is no TagStore to read, so Tags stays null and the
            // later AssignPairs does nothing.
            if (ServiceLocator.IsLocationProviderSet == false)
            {
                return;
            }

            try
            {
                TagStore tagStore = ServiceLocator.Current.GetInstance<TagStore>();
                List<TagViewModel> tags = new List<TagViewModel>();

                await Task.Factory.StartNew(() =>
                {
                    foreach (KeyValuePair<TagId, Tag> item in tagStore.TagList)
                    {
                        // Keeps only tags that have an id, a tag name other than "0", a data type
                        // that is not string, and DataPairVisible set.
                        if ((item.Value != null) && (item.Value.Id != null) &&
                            (item.Value.Id.TagName != "0") && (item.Value.DataType != null) &&
                            (item.Value.DataType.FullName != "System.String") && item.Value.DataPairVisible)
                        {
                            tags.Add(new TagViewModel(item.Value));
                        }
                    }

                    // Added after the filter, so the watchdog tag is listed whatever the store
                    // holds.
                    Tag watchdogTag = IOServer.CreateWatchdogTimerTag();
                    tags.Add(new TagViewModel(watchdogTag));

                    // Orders the tags by the text of each id, compared through
                    // AlphaNumericComparer.CompareStrings.
                    tags.Sort((t1, t2) => AlphaNumericComparer.CompareStrings(t1.Id.ToString(), t2.Id.ToString()));
                });

                // Assigned only after the task completes, so bindings receive the fully built and
                // sorted list.
                Tags = tags;
                RaisePropertyChanged(nameof(Tags));
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error building tags", ex, "BuildTagsFromTagStore");
            }
        }

        private async void OnPairsChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            await AssignPairs();
        }

        private async Task AssignPairs()
        {
            if (Tags == null)
            {
                return;
            }

            if (_pairs == null)
            {
                return;
            }

            try
            {
                // Copies the collection before the background task, so the loop reads a snapshot
                // and not the live collection, which may change while the loop runs.
                List<PairViewModel> pairs = new List<PairViewModel>(_pairs);
                await Task.Factory.StartNew(() =>
                {
                    foreach (TagViewModel tag in Tags)
                    {
                        // Matches on TagId equality, and the first matching pair wins. A tag with
                        // no match gets null, which clears any earlier link.
                        tag.Pair = pairs.FirstOrDefault(p => p.TagId == tag.Id);
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error assigning pairs", ex, "AssignPairs");
            }
        }
        #endregion
    }
}
