/*
 * Runs the password change dialog around an owned control view model. That model is created with
 * true, so its current password field is always shown. CheckforErrors checks the current password,
 * then applies any supervisor change and then any administrator change. It stops at the first
 * problem, leaving ErrorMsg and IsError set for the view. Dispose releases the owned control view
 * model before the base.
 */
using DalneTec.Common.Enumerations;
using DalneTec.UI.Wpf.Resources;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class PasswordManagementWindowViewModel : MessageViewModel
    {
        private bool _isError;
        private string _errorMsg = string.Empty;
        private readonly PasswordManagementControlViewModel _passwordManagementControlVM;
        public PasswordManagementWindowViewModel()
        {
            _passwordManagementControlVM = new PasswordManagementControlViewModel(true);
        }

        public bool IsError
        {
            get { return _isError; }
            set { _isError = value; RaisePropertyChanged(nameof(IsError)); }
        }

        public string ErrorMsg
        {
            get { return _errorMsg; }
            set { _errorMsg = value; RaisePropertyChanged(nameof(ErrorMsg)); }
        }

        public PasswordManagementControlViewModel PasswordControlVM => _passwordManagementControlVM;

        /// <summary>
        /// Returns true on failure and false on success. On success, any requested new passwords
        /// have already been stored through ru.UserSettings.SetPassword. Each failing step returns
        /// at once, so a supervisor password set earlier stays set even if the administrator step
        /// then fails.
        /// </summary>
        public bool CheckforErrors()
        {
            // A blank current password is rejected here only when a new password was entered.
            // Otherwise the code still goes on to ValidatePassword below.
            if (string.IsNullOrEmpty(_passwordManagementControlVM.CurrentPassword))
            {
                if (!string.IsNullOrWhiteSpace(_passwordManagementControlVM.NewAdminPassword) || !string.IsNullOrWhiteSpace(_passwordManagementControlVM.NewSuperPassword))
                {
                    ErrorMsg = StringResources.Error_CurrentPassword;
                    IsError = true;
                    return IsError;
                }
            }

            try
            {
                // The role checked is User from the base class. Only InvalidPasswordException
                // becomes an error message; any other exception propagates to the caller.
                ru.UserSettings.ValidatePassword(User, _passwordManagementControlVM.CurrentPassword, false);
            }
            catch (Common.InvalidPasswordException)
            {
                ErrorMsg = StringResources.Error_InvalidPassword;
                IsError = true;
                return IsError;
            }

            // Administrators and supervisors may change the supervisor password, but only
            // administrators reach the administrator block below. A blank or whitespace new
            // password means no change was asked for, so the confirm field is then ignored.
            if (User == UserRole.Administrator || User == UserRole.Supervisor)
            {
                if (!string.IsNullOrWhiteSpace(_passwordManagementControlVM.NewSuperPassword))
                {
                    if (_passwordManagementControlVM.NewSuperPassword != _passwordManagementControlVM.ConfirmSuperPassword)
                    {
                        ErrorMsg = StringResources.Error_SuperMismatchPassword;
                        IsError = true;
                        return IsError;
                    }

                    if (!IsValidPassword(_passwordManagementControlVM.NewSuperPassword))
                    {
                        ErrorMsg = StringResources.Error_InvalidSupervisorPassword;
                        IsError = true;
                        return IsError;
                    }

                    try
                    {
                        ru.UserSettings.SetPassword(UserRole.Supervisor, _passwordManagementControlVM.CurrentPassword, _passwordManagementControlVM.NewSuperPassword);
                    }
                    catch (Common.InvalidPasswordException)
                    {
                        ErrorMsg = StringResources.Error_InvalidPassword;
                        IsError = true;
                        return IsError;
                    }
                }
            }

            if (User == UserRole.Administrator && !string.IsNullOrWhiteSpace(_passwordManagementControlVM.NewAdminPassword))
            {
                if (_passwordManagementControlVM.NewAdminPassword != _passwordManagementControlVM.ConfirmAdminPassword)
                {
                    ErrorMsg = StringResources.Error_AdminMismatchPassword;
                    IsError = true;
                    return IsError;
                }

                if (!IsValidPassword(_passwordManagementControlVM.NewAdminPassword))
                {
                    ErrorMsg = StringResources.Error_InvalidAdminPassword;
                    IsError = true;
                    return IsError;
                }

                try
                {
                    ru.UserSettings.SetPassword(UserRole.Administrator, _passwordManagementControlVM.CurrentPassword, _passwordManagementControlVM.NewAdminPassword);
                }
                catch (Common.InvalidPasswordException)
                {
                    ErrorMsg = StringResources.Error_InvalidPassword;
                    IsError = true;
                    return IsError;
                }
            }
            
            ErrorMsg = string.Empty;
            IsError = false;
            return IsError;
        }

        /// <summary>
        /// Needs at least 8 characters, with at least one uppercase letter, one lowercase letter
        /// and one digit by char's Unicode rules. For example, "Passw0rd" has 8 characters, an
        /// uppercase P and the digit 0, so it passes, while "password1" has no uppercase letter and
        /// fails. Callers have already ruled out null and whitespace.
        /// </summary>
        private bool IsValidPassword(string password)
        {
            int length = password.Length;
            int upperCount = password.Count(char.IsUpper);
            int lowerCount = password.Count(char.IsLower);
            int digitCount = password.Count(char.IsDigit);

            if(length < 8 || upperCount == 0 || lowerCount == 0 || digitCount == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The control view model is created by this window model, so it is disposed here before
        /// the base class cleans up.
        /// </summary>
        public override void Dispose()
        {
            _passwordManagementControlVM.Dispose();
            base.Dispose();
        }
    }
}
