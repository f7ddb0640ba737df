/*
 * Lets the user choose a role to switch to and checks whether that switch is allowed. The
 * constructor starts from the current role and lists three roles with their localised names.
 * CheckforErrors lets Guest through, and lets a Supervisor or Administrator stay in the same role,
 * without a password. Any other choice is checked against the user settings, and an
 * InvalidPasswordException becomes an error message.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using System.Collections.Generic;


namespace DalneTec.UI.Wpf.ViewModels
{
    public class ChangeUserWindowViewModel : MessageViewModel
    {
        #region members and constructors

        private DalneTec.Common.Settings.UserSettings _userSettings;
        private UserRole _selectedUser;
        private string _userPassword;
        private bool _isError;
        private string _errorMsg = string.Empty;

        public ChangeUserWindowViewModel()
        {
            _userSettings = ru.UserSettings;
            SelectedUser = ru.CurrentUser;
            AddAvailableRoles();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Picking another role clears any typed password and error, so a password never carries
        /// over to a different role.
        /// </summary>
        public UserRole SelectedUser
        {
            get => _selectedUser;
            set
            {
                _selectedUser = value;
                RaisePropertyChanged("SelectedUser");
                ErrorMsg = string.Empty;
                UserPassword = string.Empty;
            }
        }

        public List<System.Tuple<UserRole, string>> AvailableRoles { get; private set; }

        public string UserPassword
        {
            get => _userPassword;
            set { _userPassword = value; RaisePropertyChanged("UserPassword"); }
        }

        public bool IsError
        {
            get => _isError;
            set { _isError = value; RaisePropertyChanged("IsError");}
        }

        public string ErrorMsg
        {
            get => _errorMsg;
            set { _errorMsg = value; RaisePropertyChanged("ErrorMsg"); }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns IsError, so true means the password was rejected. Exceptions other than
        /// InvalidPasswordException are not caught here and pass to the caller.
        /// </summary>
        public bool CheckforErrors()
        {
            if (SelectedUser == UserRole.Guest)
            {
                ErrorMsg = string.Empty;
                IsError = false;
                return IsError;
            }
            if (SelectedUser == UserRole.Supervisor && ru.CurrentUser == UserRole.Supervisor)
            {
                ErrorMsg = string.Empty;
                IsError = false;
                return IsError;
            }
            else if (SelectedUser == UserRole.Administrator && ru.CurrentUser == UserRole.Administrator)
            {
                ErrorMsg = string.Empty;
                IsError = false;
                return IsError;
            }

            try
            {
                _userSettings.ValidatePassword(SelectedUser, UserPassword, false);
            }
            catch (InvalidPasswordException)
            {
                ErrorMsg = DalneTec.UI.Wpf.Resources.StringResources.Error_CurrentPassword;
                IsError = true;
                return IsError;
            }


            ErrorMsg = string.Empty;
            IsError = false;
            return IsError;
        }

        /// <summary>
        /// The roles are listed as Guest, Supervisor and Administrator, each paired with its
        /// localised name.
        /// </summary>
        private void AddAvailableRoles()
        {
            AvailableRoles = new List<System.Tuple<UserRole, string>>();
            AvailableRoles.Add(new System.Tuple<UserRole, string>(UserRole.Guest, UserRole.Guest.ToLocalisedString()));
            AvailableRoles.Add(new System.Tuple<UserRole, string>(UserRole.Supervisor, UserRole.Supervisor.ToLocalisedString()));
            AvailableRoles.Add(new System.Tuple<UserRole, string>(UserRole.Administrator, UserRole.Administrator.ToLocalisedString()));
        }
        #endregion
    }
}
