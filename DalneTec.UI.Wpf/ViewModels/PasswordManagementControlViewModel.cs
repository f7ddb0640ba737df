/*
 * Holds the bound fields of a form for changing the administrator and supervisor passwords, along
 * with its error text. At construction it decides whether the current password field is shown.
 * Each setter stores the value and raises a change notification, so two-way bindings keep these
 * fields in step with the form.
 */
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class PasswordManagementControlViewModel : MessageViewModel
    {
        private readonly bool _isDefaultUser;
        private string _currentPassword;
        private string _newAdminPassword;
        private string _confirmAdminPassword;
        private string _newSuperPassword;
        private string _confirmSuperPassword;
        private string _userPageErrorMsg;
        private bool _isUserPageError;

        /// <summary>
        /// ShowCurrentPassword starts true. Only when showCurrentPassword is false, ru.CurrentUser
        /// is Administrator and the Administrator password is reported as default does it become
        /// false and IsDefaultUser become true. For example, an Administrator with a changed
        /// password returns at the second check with the field still shown.
        /// </summary>
        public PasswordManagementControlViewModel(bool showCurrentPassword)
        {
            ShowCurrentPassword = true;

            if (!showCurrentPassword)
            {
                if (ru.CurrentUser != UserRole.Administrator)
                    return;

                // The CurrentUser test always holds here, because every other role has already
                // returned above.
                if(!ru.UserSettings.IsDefaultPassword(UserRole.Administrator) && ru.CurrentUser == UserRole.Administrator)
                {
                    ShowCurrentPassword = true;
                    return;
                }
                _isDefaultUser = true;
                ShowCurrentPassword = false;
            }
        }

        public bool ShowCurrentPassword { get; }
        public bool IsDefaultUser => _isDefaultUser;

        public string CurrentPassword
        {
            get { return _currentPassword; }
            set { _currentPassword = value; RaisePropertyChanged(nameof(CurrentPassword)); }
        }

        public string NewAdminPassword
        {
            get { return _newAdminPassword; }
            set { _newAdminPassword = value; RaisePropertyChanged(nameof(NewAdminPassword)); }
        }

        public string ConfirmAdminPassword
        {
            get { return _confirmAdminPassword; }
            set { _confirmAdminPassword = value; RaisePropertyChanged(nameof(ConfirmAdminPassword)); }
        }

        public string NewSuperPassword
        {
            get { return _newSuperPassword; }
            set { _newSuperPassword = value; RaisePropertyChanged(nameof(NewSuperPassword)); }
        }

        public string ConfirmSuperPassword
        {
            get { return _confirmSuperPassword; }
            set { _confirmSuperPassword = value; RaisePropertyChanged(nameof(ConfirmSuperPassword)); }
        }

        public string UserPageErrorMsg
        {
            get { return _userPageErrorMsg; }
            set { _userPageErrorMsg = value; RaisePropertyChanged(nameof(UserPageErrorMsg)); }
        }

        public bool IsUserPageError
        {
            get { return _isUserPageError; }
            set { _isUserPageError = value; RaisePropertyChanged(nameof(IsUserPageError)); }
        }
    }
}
