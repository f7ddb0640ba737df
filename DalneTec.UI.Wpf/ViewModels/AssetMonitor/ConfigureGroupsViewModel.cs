/*
 * Backs a window for adding, editing, removing and reordering asset-monitor groups. The
 * constructor takes ru.AssetManagerSettings and wraps each of its groups in a GroupViewListItem
 * for Groups. Every change is applied to both lists and clears IsDatabaseSynced. Add and edit open
 * an EditGroupViewModel through EditGroupWindowDialog. Save assigns the working settings back to
 * ru.AssetManagerSettings and requests close with true. The Edit, Remove and Move commands are
 * enabled according to SelectedGroup and its position, and are re-queried through RefreshToolbar.
 */
using CommonServiceLocator;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using DalneTec.Common;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.DALTATO.Common;
using IDialogService = DalneTec.DALTATO.Common.IDialogService;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class ConfigureGroupsViewModel : MessageViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Working settings whose Groups list must keep the same order as Groups, because
        /// SwapGroups swaps both by the same indexes.
        /// </summary>
        private AssetManagerSettings _assetSettings;
        private GroupViewListItem _selectedGroup;
        private string _removeTooltip;

        public ConfigureGroupsViewModel() : base(true)
        {
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            _assetSettings = ru.AssetManagerSettings;

            AddCommand = new DelegateCommand(OnAdd);
            // Commands with a Can predicate are re-queried only when RefreshToolbar raises
            // CanExecuteChanged, which happens on every SelectedGroup assignment.
            EditCommand = new DelegateCommand(OnEdit, CanEdit);
            RemoveCommand = new DelegateCommand(OnRemove, CanRemove);
            MoveUpCommand = new DelegateCommand(OnMoveUp, CanMoveUp);
            MoveDownCommand = new DelegateCommand(OnMoveDown, CanMoveDown);
            SaveCommand = new DelegateCommand(OnSave);

            Initialise();
        }

        public DelegateCommand AddCommand { get; }
        public DelegateCommand EditCommand { get; }
        public DelegateCommand RemoveCommand { get; }
        public DelegateCommand MoveUpCommand { get; }
        public DelegateCommand MoveDownCommand { get; }
        public DelegateCommand SaveCommand { get; }
        
        /// <summary>
        /// Must be assigned by the view before AddCommand or EditCommand executes, since both call
        /// it directly.
        /// </summary>
        public IDialogService EditGroupWindowDialog { get; set; }
        /// <summary>
        /// Error handlers call this with ?., so if it is null the exception is logged but no window
        /// is shown.
        /// </summary>
        public IDialogService ExceptionWindowDialog { get; set; }

        public ObservableCollection<GroupViewListItem> Groups { get; private set; }

        public GroupViewListItem SelectedGroup
        {
            get => _selectedGroup;

            set
            {
                _selectedGroup = value;
                RaisePropertyChanged();
                // Re-evaluates Edit, Remove and Move enablement for the new selection.
                RefreshToolbar();
            }
        }

        public string RemoveTooltip
        {
            get => _removeTooltip;
            set
            {
                _removeTooltip = value;
                RaisePropertyChanged();
            }
        }

        private void Initialise()
        {
            // Builds one wrapper per settings group in the same order, which gives the index
            // alignment SwapGroups depends on.
            Groups = new ObservableCollection<GroupViewListItem>(_assetSettings.Groups.ConvertAll(c => new GroupViewListItem(c)));
        }

        private void OnAdd()
        {
            try
            {
                // A fresh GroupSettings with isNew true gives the dialog the add title; nothing is
                // stored unless the dialog result is exactly true.
                var newGroup = new EditGroupViewModel(new GroupSettings(), true);
                var result = EditGroupWindowDialog.ShowDialog(newGroup);
                if (result == true)
                {
                    // AsSettings fills the new GroupSettings with the dialog's name and ticked
                    // cameras. It is appended to both lists, so their indexes stay aligned.
                    var settings = newGroup.AsSettings();
                    _assetSettings.Groups.Add(settings);
                    _assetSettings.IsDatabaseSynced = false;
                    Groups.Add(new GroupViewListItem(settings));
                }
            }
            catch (Exception exc)
            {
                ErrorLogService.Fatal(GetType(), "Error adding new group", exc, nameof(OnAdd));
                var exceptionWindowViewModel = new ExceptionWindowViewModel(exc);
                ExceptionWindowDialog?.ShowDialog(exceptionWindowViewModel);
            }
        }

        private void OnEdit()
        {
            try
            {
                // EditCommand is enabled only while a group is selected; the dialog starts from
                // the selected item's GroupSettings.
                var editGroup = new EditGroupViewModel(SelectedGroup.Settings, false);
                var result = EditGroupWindowDialog.ShowDialog(editGroup);
                if (result == true)
                {
                    // AsSettings writes the name and ticked camera names into the GroupSettings
                    // the dialog was given; the return value is not used here.
                    editGroup.AsSettings();
                    _assetSettings.IsDatabaseSynced = false;
                    // Re-raises GroupName and Cameras so the list row re-reads them from its
                    // settings.
                    SelectedGroup.UpdateFromSettings();
                }
            }
            catch (Exception exc)
            {
                ErrorLogService.Fatal(GetType(), "Error editing group", exc, nameof(OnEdit));
                var exceptionWindowViewModel = new ExceptionWindowViewModel(exc);
                ExceptionWindowDialog?.ShowDialog(exceptionWindowViewModel);
            }
        }

        private bool CanEdit() => _selectedGroup != null;

        private void OnRemove()
        {
            try
            {
                // SelectedGroup is read by both removals, so it must not be cleared before these
                // two lines; the settings entry is removed by reference, not by index.
                _assetSettings.Groups.Remove(SelectedGroup.Settings);
                Groups.Remove(SelectedGroup);
                _assetSettings.IsDatabaseSynced = false;

                // The setter already calls RefreshToolbar, so the next line raises the same
                // notifications again.
                SelectedGroup = null;
                RefreshToolbar();
            }
            catch (Exception exc)
            {
                ErrorLogService.Fatal(GetType(), "Error removing group", exc, nameof(OnRemove));
                var exceptionWindowViewModel = new ExceptionWindowViewModel(exc);
                ExceptionWindowDialog?.ShowDialog(exceptionWindowViewModel);
            }
        }

        private bool CanRemove() => _selectedGroup != null;

        private void OnMoveUp()
        {
            try
            {
                // Example: with three groups and the second selected, index is 1 and items 1 and 0
                // swap. At index 0 CanMoveUp disables this, and SwapGroups ignores a target of -1
                // anyway.
                var index = Groups.IndexOf(SelectedGroup);
                SwapGroups(index, index - 1);
                _assetSettings.IsDatabaseSynced = false;
                
                // The selection stays the same but its position changed, so Move Up and Move Down
                // enablement must be re-evaluated.
                RefreshToolbar();
            }
            catch (Exception exc)
            {
                ErrorLogService.Fatal(GetType(), "Error moving group up", exc, nameof(OnMoveUp));
                var exceptionWindowViewModel = new ExceptionWindowViewModel(exc);
                ExceptionWindowDialog?.ShowDialog(exceptionWindowViewModel);
            }
        }

        private bool CanMoveUp()
        {
            // IndexOf returns -1 for an item not in Groups, which also fails the > 0 test.
            return _selectedGroup != null && Groups.IndexOf(SelectedGroup) > 0;
        }

        private void OnMoveDown()
        {
            try
            {
                var index = Groups.IndexOf(SelectedGroup);
                SwapGroups(index, index + 1);
                _assetSettings.IsDatabaseSynced = false;

                RefreshToolbar();
            }
            catch (Exception exc)
            {
                ErrorLogService.Fatal(GetType(), "Error moving group down", exc, nameof(OnMoveDown));
                var exceptionWindowViewModel = new ExceptionWindowViewModel(exc);
                ExceptionWindowDialog?.ShowDialog(exceptionWindowViewModel);
            }
        }

        private bool CanMoveDown()
        {
            // With three groups the last index is 2, so the item at 2 cannot move down. A
            // selection not in Groups gives -1 and passes this test, but SwapGroups then returns
            // early and nothing moves.
            return _selectedGroup != null && Groups.IndexOf(SelectedGroup) < Groups.Count - 1;
        }

        private void OnSave()
        {
            try
            {
                // Close is requested only after this assignment; if the assignment throws, the
                // window stays open and the error is shown.
                ru.AssetManagerSettings = _assetSettings;
                OnCloseRequest(true);
            }
            catch (Exception exc)
            {
                ErrorLogService.Fatal(GetType(), "Error saving group configuration", exc, nameof(OnSave));
                var exceptionWindowViewModel = new ExceptionWindowViewModel(exc);
                ExceptionWindowDialog?.ShowDialog(exceptionWindowViewModel);
            }
        }

        private void RefreshToolbar()
        {
            // AddCommand has no predicate, so raising its event leaves it enabled.
            AddCommand.RaiseCanExecuteChanged();
            EditCommand.RaiseCanExecuteChanged();
            RemoveCommand.RaiseCanExecuteChanged();
            MoveUpCommand.RaiseCanExecuteChanged();
            MoveDownCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Swaps two positions in Groups and in the settings list together. Equal or out-of-range
        /// indexes return without touching either list, so the two lists keep the same order.
        /// </summary>
        private void SwapGroups(int index1, int index2)
        {
            if (index1 == index2)
                return;
            if (index1 < 0 || index1 >= Groups.Count)
                return;
            if (index2 < 0 || index2 >= Groups.Count)
                return;

            var preItem = Groups[index1];
            var postItem = Groups[index2];
            Groups[index1] = postItem;
            Groups[index2] = preItem;

            // Reuses the Groups indexes on the settings list, which assumes both lists have the
            // same count and order.
            var preSetting = _assetSettings.Groups[index1];
            var postSetting = _assetSettings.Groups[index2];
            _assetSettings.Groups[index1] = postSetting;
            _assetSettings.Groups[index2] = preSetting;
        }
    }
}
