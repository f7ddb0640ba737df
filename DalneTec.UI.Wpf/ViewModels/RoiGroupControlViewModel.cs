/*
 * Provides the add, edit and delete commands for ROI groups and applies them through one shared
 * RoiGroupWindowViewModel. Add and edit set that view model's IsEdit flag first, show it in a
 * dialog, and apply the change only when the dialog returns true. Delete applies to whatever group
 * is currently selected on the shared view model, with no dialog. Any exception in a command is
 * logged as fatal and then shown in an exception dialog instead of reaching the caller.
 */
using DalneTec.Common;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using DelegateCommand = Prism.Commands.DelegateCommand;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class RoiGroupControlViewModel : BindableBase
    {
        #region Private Fields

        /// <summary>
        /// One instance serves every add and edit dialog, so the selection, group name and checkbox
        /// states left by one dialog are still there when the next dialog opens.
        /// </summary>
        private RoiGroupWindowViewModel _roiGroupWindowVM;

        #endregion Private Fields

        #region Constructors

        public RoiGroupControlViewModel(DeviceConfiguration deviceConfiguration)
        {
            _roiGroupWindowVM = new RoiGroupWindowViewModel(deviceConfiguration);
            Initialize();
        }

        /// <summary>
        /// Both constructors build the inner view model before Initialize runs, so the commands
        /// never act on a null window view model.
        /// </summary>
        public RoiGroupControlViewModel(RoiGroupSettings roiGroupSettings, RoiConfiguration roiConfiguration, RoiConfiguration disabledRoiConfiguration)
        {
            _roiGroupWindowVM = new RoiGroupWindowViewModel(roiGroupSettings, roiConfiguration, disabledRoiConfiguration);
            Initialize();
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// The commands read the backing field each time they run, so replacing the instance here
        /// redirects every later command to the new view model.
        /// </summary>
        public RoiGroupWindowViewModel RoiGroupWindowVW
        {
            get
            {
                return _roiGroupWindowVM;
            }
            set
            {
                _roiGroupWindowVM = value;
                RaisePropertyChanged("RoiGroupWindowVW");
            }
        }

        /// <summary>
        /// Gets or sets the RoiGroupDialog
        /// </summary>
        public IDialogService RoiGroupWindowDialog { get; set; }

        /// <summary>
        /// Gets or sets the ExceptionWindowDialog
        /// </summary>
        public IDialogService ExceptionWindowDialog { get; set; }

        public ICommand AddRoiGroupCommand { get; private set; }

        public ICommand EditRoiGroupCommand { get; private set; }

        public ICommand DeleteRoiGroupCommand { get; private set; }

        #endregion Public Properties

        #region Methods

        public void DeleteAllRoiGroups()
        {
            _roiGroupWindowVM.DeleteAllRoiGroups();
        }

        /// <summary>
        /// Runs after the window view model exists. It creates the default dialog services, which
        /// callers may replace later because their setters are public.
        /// </summary>
        private void Initialize()
        {
            AddRoiGroupCommand = new DelegateCommand(OnAddRoiGroup);
            EditRoiGroupCommand = new DelegateCommand(OnEditRoiGroup);
            DeleteRoiGroupCommand = new DelegateCommand(OnDeleteRoiGroup);

            RoiGroupWindowDialog = new DialogService<RoiGroupWindow>();
            ExceptionWindowDialog = new DialogService<ExceptionWindow>();

        }

        private void OnAddRoiGroup()
        {
            try
            {
                // IsEdit must be set before the dialog opens, because the dialog's view model uses
                // it to decide which ROIs appear checked and disabled.
                _roiGroupWindowVM.IsEdit = false;
                // Only a true dialog result applies the change. Any other result leaves the group
                // settings untouched, though checkbox states may already have changed.
                if (RoiGroupWindowDialog.ShowNewDialog(_roiGroupWindowVM) == true)
                {
                    _roiGroupWindowVM.AddRoiGroup();
                }
            }
            catch (Exception exc)
            {
                // The exception dialog reuses ExceptionWindowDialog, so a failure inside it is not
                // caught here.
                ErrorLogService.Fatal(GetType(), "Unable to open the window", exc, "OnAddRoiGroup");
                var exceptionVM = new ExceptionWindowViewModel(exc);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        private void OnEditRoiGroup()
        {
            try
            {
                // Edit mode keeps the selected group's own ROIs selectable and treats its name as
                // free in the duplicate-name check.
                _roiGroupWindowVM.IsEdit = true;
                if (RoiGroupWindowDialog.ShowNewDialog(_roiGroupWindowVM) == true)
                {
                    _roiGroupWindowVM.EditRoiGroup();
                }
            }
            catch (Exception exc)
            {
                DalneTec.Common.ErrorLogService.Fatal(GetType(), "Unable to edit ROI group", exc, "OnEditRoiGroup");
                var exceptionVM = new ExceptionWindowViewModel(exc);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        /// <summary>
        /// This acts on the shared view model's SelectedRoiGroup. With nothing selected,
        /// DeleteRoiGroup returns false and the call has no effect.
        /// </summary>
        private void OnDeleteRoiGroup()
        {
            try
            {
                _roiGroupWindowVM.DeleteRoiGroup();
            }
            catch (Exception exc)
            {
                ErrorLogService.Fatal(GetType(), "Unable to delete ROI group", exc, "OnDeleteRoiGroup");
                var exceptionVM = new ExceptionWindowViewModel(exc);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }
        #endregion Methods
    }
}
