/*
 * Tag services are resolved through the service locator when the view model is constructed. It
 * then builds a row for each configured item, and non-expression items show the current value read
 * from the tag store. Add and edit both open the add-tag dialog, and only an explicit true result
 * continues. The new UserDataItem is then passed to AddUserData, which updates the configuration,
 * the tag store and the rows in that order. Edit works as a delete followed by an add. The dialog
 * services are properties set from outside, so they must be assigned before any command runs.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Processors.CustomTag;
using DalneTec.Tags;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// View model for the user data tag list; it keeps ru.UserDataConfiguration, the tag store and
    /// the visible rows in step on add, edit and delete.
    /// </summary>
    public class UserDataConfigurationViewModel : MessageViewModel
    {

        /// <summary>
        /// ServiceLocator.Current must be configured before construction, because both services are
        /// resolved in the constructor.
        /// </summary>
        private readonly CustomTagService _customTagService;
        private readonly TagStore _tagStore;
        private ObservableCollection<UserDataConfigurationItem> _userDataConfigurationItems;

        #region Commands
        public ICommand AddUserDataCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// The same dialog service is used for both adding and editing.
        /// </summary>
        public IDialogService AddUserDataWindowDialog { get; set; }

        public IDialogService EditUserDataWindowDialog { get; set; }

        public IDialogService ExceptionWindowDialog { get; set; }
        #endregion

        public ObservableCollection<UserDataConfigurationItem> UserDataConfigurationItems
        {
            get => _userDataConfigurationItems;
            set
            {
                _userDataConfigurationItems = value;
                RaisePropertyChanged(nameof(UserDataConfigurationItems));
            }
        }

        public UserDataConfigurationViewModel()
        {
            _customTagService = CommonServiceLocator.ServiceLocator.Current.GetInstance<CustomTagService>();
            _tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();
            AddUserDataCommand = new DelegateCommand(AddNewUserData);
            CloseCommand = new DelegateCommand(CloseAndExit);

            //Re-construct user data items
            UserDataConfigurationItems = new ObservableCollection<UserDataConfigurationItem>();
            foreach (var item in ru.UserDataConfiguration.UserDataItems)
            {
                // Expression tags keep their stored text. Other tags have QueryExpressionString
                // overwritten on the shared configuration item with the tag's current value.
                if (item.TagType != Common.Enumerations.TypeOfTag.Expression)
                {
                    var value = _tagStore.ReadTagValue<object>(item.TagId);
                    item.QueryExpressionString = value.ToString();
                }
                UserDataConfigurationItems.Add(new UserDataConfigurationItem(item, EditUserData, DeleteUserData));
            }
        }

        private void AddNewUserData()
        {
            var viewModel = new AddUserDataTagWindowViewModel();
            // Only a result of exactly true proceeds; any other result leaves everything
            // unchanged.
            if (AddUserDataWindowDialog.ShowNewDialog(viewModel) == true)
            {
                var item = new UserDataItem
                {
                    Name = viewModel.Name,
                    TagType = viewModel.SelectedTagType,
                };
                if (viewModel.SelectedTagType == Common.Enumerations.TypeOfTag.Bool)
                {
                    item.SelectedBoolType = viewModel.SelectedBoolType;
                }

                item.QueryExpressionString = viewModel.QueryExpressionString;
                // Query expressions are copied only for Expression tags.
                if (viewModel.SelectedTagType == Common.Enumerations.TypeOfTag.Expression)
                {
                    item.QueryExpressions = new ObservableCollection<QueryExpression>(viewModel.QueryExpressions);
                }
                AddUserData(item);
            }
        }

        private void AddUserData(UserDataItem userDataItem)
        {
            // The configuration is written first, then the tag store (with true as the second
            // argument), and the visible row is added last.
            ru.UserDataConfiguration.AddUserDataItem(userDataItem);
            _customTagService.AddTagToTagStore(userDataItem, true);
            UserDataConfigurationItems.Add(new UserDataConfigurationItem(userDataItem, EditUserData, DeleteUserData));
        }

        private void EditUserData(UserDataConfigurationItem userDataConfigurationItem)
        {
            // The dialog is pre-filled from the existing item.
            var viewModel = new AddUserDataTagWindowViewModel(userDataConfigurationItem.UserDataItem);
            if (AddUserDataWindowDialog.ShowNewDialog(viewModel) == true)
            {
                // The old row and its store tag are removed only after the dialog is confirmed; a
                // cancel keeps everything as it was.
                DeleteUserData(userDataConfigurationItem);
                // The dialog does not edit units or the temperature flag, so they carry over.
                var item = new UserDataItem
                {
                    Name = viewModel.Name,
                    TagType = viewModel.SelectedTagType,
                    Units = userDataConfigurationItem.UserDataItem.Units,
                    TemperatureTag = userDataConfigurationItem.UserDataItem.TemperatureTag,
                };
                if (item.TagType == Common.Enumerations.TypeOfTag.Bool)
                {
                    item.SelectedBoolType = viewModel.SelectedBoolType;
                }

                item.QueryExpressionString = viewModel.QueryExpressionString;
                // Unlike the add path, expressions are copied here for every tag type.
                item.QueryExpressions = new ObservableCollection<QueryExpression>(viewModel.QueryExpressions);
                _customTagService.RemoveTagFromTagStore(userDataConfigurationItem.UserDataItem);
                AddUserData(item);
            }
        }

        private void DeleteUserData(UserDataConfigurationItem userDataConfigurationItem)
        {
            // Deleting a row that is no longer in the list does nothing, so a repeated delete or a
            // delete of a replaced row is ignored.
            if (!UserDataConfigurationItems.Contains(userDataConfigurationItem))
            {
                return;
            }

            UserDataConfigurationItems.Remove(userDataConfigurationItem);
            // Only the row and the store tag are removed here; ru.UserDataConfiguration is not
            // touched.
            _customTagService.RemoveTagFromTagStore(userDataConfigurationItem.UserDataItem);
        }

        private void CloseAndExit()
        {
            try
            {
                // Any exception thrown while closing is logged and shown in the exception dialog
                // instead of propagating.
                OnCloseRequest(false);
            }
            catch (Exception exception)
            {
                ErrorLogService.Error(GetType(), "Error while closing", exception, $"{nameof(CloseAndExit)}");
                var viewModel = new ExceptionWindowViewModel(exception);
                ExceptionWindowDialog.ShowDialog(viewModel);
            }
        }


    }
}
