/*
 * Holds the editable list of custom view configurations for a configuration window, along with the
 * current selection and error text. Its commands open an add/edit dialog through
 * AddViewWindowDialog and change ConfiguredViews in place. Save checks the player-view limit and
 * then asks to close with true, while Cancel closes with false. Every command body runs through
 * ExecuteSafely, so an exception is logged and shown in ExceptionWindowDialog instead of reaching
 * the binding.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class ConfigureViewsViewModel : MessageViewModel
    {
        #region Members
        /// <summary>
        /// The limit applies only to views of type ImagerPlayer. It is checked both when adding a
        /// view and when saving.
        /// </summary>
        private const int MaximumPlayerViewsToAdd = 4;
        private readonly ViewService _viewService;
        private ObservableCollection<ViewConfiguration> _configuredViews;
        private ViewConfiguration _selectedView;
        private DisplayView? _selectedViewType;
        private string _errorStatus;
        private bool _isValidViewInformation;
        #endregion

        #region Constructor
        public ConfigureViewsViewModel()
        {
            var viewSettings = ru.ViewSettings;
            _viewService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ViewService>();
            // System views are filtered out here, so they are never listed, edited or removed by
            // this window. The new collection is separate from viewSettings.Views, so adding and
            // removing entries does not change that list.
            _configuredViews = new ObservableCollection<ViewConfiguration>(viewSettings.Views.Where(x => !x.IsSystemView));
            AddViewCommand = new DelegateCommand(AddView);
            RemoveViewCommand = new DelegateCommand(RemoveView);
            UpdateViewCommand = new DelegateCommand(EditView);
            SaveCommand = new DelegateCommand(SaveWindow);
            CancelCommand = new DelegateCommand(CancelWindow);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Built again on each read from the view service, with the multi-module and pulse
        /// inhalation types left out.
        /// </summary>
        public IEnumerable<DisplayView> AvailableViews
        {
            get
            {
                var mmiView = DisplayView.MultiModuleInstrument;
                var pulseView = DisplayView.PulseInhalationModuleView;
                return _viewService.GetAvailableViews().Where(view => view != mmiView && view != pulseView);
            }
        }
        public ObservableCollection<ViewConfiguration> ConfiguredViews
        {
            get => _configuredViews;
            set
            {
                _configuredViews = value;
                RaisePropertyChanged(nameof(ConfiguredViews));
            }
        }
        /// <summary>
        /// CanEdit and CanDelete are computed from this value, so the setter raises change notices
        /// for them too.
        /// </summary>
        public ViewConfiguration SelectedView
        {
            get => _selectedView;
            set
            {
                _selectedView = value;
                RaisePropertyChanged(nameof(SelectedView));
                RaisePropertyChanged(nameof(CanEdit));
                RaisePropertyChanged(nameof(CanDelete));
            }
        }
        public DisplayView? SelectedViewType
        {
            get => _selectedViewType;
            set
            {
                _selectedViewType = value;
                RaisePropertyChanged(nameof(SelectedViewType));
            }
        }
        public bool CanEdit => _selectedView != null;
        public bool CanDelete => _selectedView != null;
        public IDialogService AddViewWindowDialog { get; set; }
        public IDialogService ExceptionWindowDialog { get; set; }

        public string ErrorStatus
        {
            get => _errorStatus;
            set
            {
                _errorStatus = value;
                RaisePropertyChanged(nameof(ErrorStatus));
            }
        }

        public bool IsValidViewInformation
        {
            get => _isValidViewInformation;
            set
            {
                _isValidViewInformation = value;
                RaisePropertyChanged(nameof(IsValidViewInformation));
            }
        }
        #endregion

        #region Commands
        public ICommand AddViewCommand { get; }
        public ICommand RemoveViewCommand { get; }
        public ICommand UpdateViewCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }
        #endregion

        #region Command methods
        private void AddView()
        {
            ExecuteSafely(() =>
            {
                // If no type is selected, SelectedViewType.Value throws. ExecuteSafely then
                // catches it and shows the exception window instead of the dialog.
                var viewModel = new AddViewWindowViewModel(SelectedViewType.Value)
                {
                    ConfiguredViews = _viewService.ActiveViews.Keys.ToList()
                };
                // Replaces the name the dialog model proposes with one not already used in
                // ConfiguredViews.
                viewModel.ViewName = GenerateUniqueViewName(viewModel.ViewName, SelectedViewType.Value);

                var returnValue = AddViewWindowDialog.ShowNewDialog(viewModel);
                if (returnValue == true)
                {
                    // Adding is blocked when ConfiguredViews already holds the maximum, four
                    // player views. The error text is set and nothing is added.
                    if (viewModel.ViewType == DisplayView.ImagerPlayer && HasReachedMaxPlayerViews(viewModel.ViewType))
                    {
                        ErrorStatus = string.Format(StringResources.AddView_Maxmum_Player_Views_Validation, MaximumPlayerViewsToAdd);
                        return;
                    }
                    ErrorStatus = string.Empty;
                    var viewConfiguration = ViewConfiguration.CreateCustom(viewModel.ViewName, viewModel.ViewType, viewModel.SelectedDevice);
                    ConfiguredViews.Add(viewConfiguration);
                    // Selecting the new entry raises CanEdit and CanDelete, so the edit and remove
                    // buttons become active for it.
                    SelectedView = viewConfiguration;
                }
            }, "Error adding a new view configuration");
        }
        private void RemoveView()
        {
            ExecuteSafely(() =>
            {
                if (SelectedView == null) return;
                // Every entry whose ViewId matches the selection is removed, not just the first.
                // The matches are copied to a list first so the collection is not changed while it
                // is being enumerated.
                var matchedList = _configuredViews.Where(item => item.ViewId == SelectedView.ViewId).ToList();
                foreach (var possibleView in matchedList)
                {
                    _configuredViews.Remove(possibleView);
                }
            }, "Error removing a view configuration");
        }
        private void EditView()
        {
            ExecuteSafely(() =>
            {
                var viewModel = new AddViewWindowViewModel(SelectedView)
                {
                    ConfiguredViews = _viewService.ActiveViews.Keys.ToList()
                };

                var showDialog = AddViewWindowDialog.ShowNewDialog(viewModel);
                if (showDialog == true)
                {
                    // The entry is found by ViewId and its fields are changed in place. If no
                    // match is found, SelectedView becomes null and the edit and remove buttons
                    // turn off.
                    ViewConfiguration viewConfiguration = ConfiguredViews.FirstOrDefault(s => s.ViewId == SelectedView.ViewId);
                    if (viewConfiguration != null)
                    {
                        viewConfiguration.ViewName = viewModel.ViewName;
                        viewConfiguration.ViewType = viewModel.ViewType;
                        viewConfiguration.DeviceName = viewModel.SelectedDevice;
                    }
                    SelectedView = viewConfiguration;
                }
            }, "Error while on updating a view configuration");
        }

        private void SaveWindow()
        {
            ExecuteSafely(() =>
            {
                // The assignment stores the check result in IsValidViewInformation so the view can
                // bind to it. The window is asked to close only when that result is true.
                if (IsValidViewInformation = CanSaveConfiguration())
                {
                    OnCloseRequest(true);
                }
            }, "Error closing view configuration window");
        }
        private void CancelWindow()
        {
            ExecuteSafely(() =>
            {
                OnCloseRequest(false);
            }, "Error closing view configuration window");
        }
        #endregion

        #region Supporting Methods

        /// <summary>
        /// Allows up to MaximumPlayerViewsToAdd player views. With four it returns true and clears
        /// ErrorStatus; with five it sets the error and returns false.
        /// </summary>
        private bool CanSaveConfiguration()
        {
            if (ConfiguredViews.Count(item => item.ViewType == DisplayView.ImagerPlayer) > MaximumPlayerViewsToAdd)
            {
                ErrorStatus = string.Format(StringResources.AddView_Maxmum_Player_Views_Validation, MaximumPlayerViewsToAdd);
                return false;
            }
            ErrorStatus = string.Empty;
            return true;
        }

        /// <summary>
        /// Uses &gt;= rather than the &gt; of CanSaveConfiguration because this check runs before
        /// an item is added. Four existing player views block a fifth.
        /// </summary>
        private bool HasReachedMaxPlayerViews(DisplayView viewType)
        {
            if (viewType == DisplayView.ImagerPlayer)
            {
                return ConfiguredViews.Count(item => item.ViewType == DisplayView.ImagerPlayer) >= MaximumPlayerViewsToAdd;
            }
            return false;
        }

        /// <summary>
        /// A numeric suffix starts at 1 if any active view already has this type. Each clash with a
        /// ConfiguredViews name raises the suffix and rescans from the start. Example: with base
        /// "Player", an active player view, and "Player1" and "Player2" already listed, the result
        /// is "Player3". Names are compared with ==, so the match is case-sensitive.
        /// </summary>
        private string GenerateUniqueViewName(string baseName, DisplayView viewType)
        {
            string newViewName = baseName;
            int i = 0;
            if (_viewService.ActiveViews != null && _viewService.ActiveViews.Any(item => item.Value.ViewConfiguration.ViewType == viewType))
            {
                i++;
                newViewName = baseName + i.ToString();
            }

            bool nameExists;
            do
            {
                nameExists = false;
                foreach (ViewConfiguration view in ConfiguredViews)
                {
                    if (view.ViewName == newViewName)
                    {
                        i++;
                        newViewName = baseName + i.ToString();
                        nameExists = true;
                        break;
                    }
                }
            }
            while (nameExists);

            return newViewName;
        }

        /// <summary>
        /// The exception is logged with errorMessage and shown, then swallowed, so the command
        /// returns normally and the view model stays in whatever state the action reached.
        /// </summary>
        private void ExecuteSafely(Action action, string errorMessage)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), errorMessage, e, nameof(ExecuteSafely));
                var viewModel = new ExceptionWindowViewModel(e);
                ExceptionWindowDialog.ShowDialog(viewModel);
            }
        }
        #endregion
    }
}
