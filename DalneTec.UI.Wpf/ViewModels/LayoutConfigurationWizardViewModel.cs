/*
 * Runs a four-page setup wizard whose WizardPage index, from 0 to 3, is moved by the Previous and
 * Next commands and ends through Cancel or Finish. The constructor reads the license first,
 * because the start-up page view model is built from the resulting license info. On page 2, Next
 * runs password validation and stays put when it finds an error. Finish writes any new supervisor
 * and administrator passwords before closing. Each command catches its own exceptions, logs them
 * and shows them through ExceptionWindowDialog.
 */
using System;
using System.Windows.Input;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Devices.IOModules;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels;
public class LayoutConfigurationWizardViewModel : MessageViewModel
{
    #region Fields

    private LicenseInfo _licenseInfo;
    private readonly StartUpPageViewModel _startUpViewModel;
    private readonly BrowseDevicesViewModel _browseDevicesViewModel;
    private readonly PasswordManagementControlViewModel _passwordManagementControlVM;
    /// <summary>
    /// Current page index, kept between 0 and 3 by Previous and Next; the password page is index 2.
    /// </summary>
    private int _wizardPage;

    #endregion

    #region Constructor
    public LayoutConfigurationWizardViewModel()
    {
        // Must run before the start-up page view model is created, since that constructor receives
        // _licenseInfo; if the license fails to unpack, the field stays null.
        ReadLicense();

        _startUpViewModel = new StartUpPageViewModel(_licenseInfo);
        _browseDevicesViewModel = new BrowseDevicesViewModel(true);
        _passwordManagementControlVM = new PasswordManagementControlViewModel(false);
        
        CancelCommand = new DelegateCommand(Cancel);
        PreviousCommand = new DelegateCommand(Previous);
        NextCommand = new DelegateCommand(Next);
        FinishCommand = new DelegateCommand(Finish);


    }
    #endregion

    #region Properties

    public StartUpPageViewModel StartUpViewModel => _startUpViewModel;

    public BrowseDevicesViewModel BrowseDevicesViewModel => _browseDevicesViewModel;

    public PasswordManagementControlViewModel PasswordConfigurationViewModel => _passwordManagementControlVM;

    public int WizardPage
    { 
        get=>_wizardPage;
        set
        {
            _wizardPage = value;
            RaisePropertyChanged(nameof(WizardPage));
        }
    }

    /// <summary>
    /// Assigned from outside; every command's catch block calls it, so it must be set before the
    /// commands are used.
    /// </summary>
    public IDialogService ExceptionWindowDialog { get; set; }

    #endregion

    #region Commands
    public ICommand CancelCommand { get; private set; }
    public ICommand PreviousCommand { get; private set; }
    public ICommand NextCommand { get; private set; }
    public ICommand FinishCommand { get; private set; }

    #endregion

    #region Methods

    private void Cancel()
    {
        try
        {
            // Resets the device configuration before closing with a false result, so the browse
            // page's choices are dropped on cancel.
            _browseDevicesViewModel.ResetConfiguration();
            OnCloseRequest(false);
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(),"Error while on Cancelling the layout configuration", ex, nameof(Cancel));
            var exceptionViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionViewModel);
        }
    }

    private void Previous()
    {
        try
        {
            if (WizardPage > 0)
            {
                WizardPage--;
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), $"Error while on Previous {WizardPage} the layout configuration", ex, nameof(Previous));
            var exceptionViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionViewModel);
        }
    }

    private void Next()
    {
        try
        {
           
            //Validating password
            if (WizardPage == 2 && ValidatePasswords())
            {
                // ValidatePasswords returns true when it found an error, so the wizard stays on
                // the password page with the error text set on the password view model.
                return;
            }
            
            // Caps the index at 3, so Next on the last page does nothing.
            if (WizardPage < 3)
            {
                WizardPage ++;
            }
                
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), $"Error while on Next {WizardPage} the layout configuration", ex, nameof(Next));
            var exceptionViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionViewModel);
        }
    }

    /// <summary>
    /// Returns true when it finds an error, after writing the message and error flag into the
    /// password view model. It returns false and clears both when every check passes. The checks
    /// run in order and stop at the first failure.
    /// </summary>
    private bool ValidatePasswords()
    {
        #region Validate

        // Without a current password, a user who is not the default user may not set any new
        // password; for example, a blank current password with only a new supervisor password
        // gives the current-password error.
        if (string.IsNullOrEmpty(_passwordManagementControlVM.CurrentPassword) &&
            !_passwordManagementControlVM.IsDefaultUser)
        {
            if (!string.IsNullOrWhiteSpace(_passwordManagementControlVM.NewAdminPassword) ||
                !string.IsNullOrWhiteSpace(_passwordManagementControlVM.NewSuperPassword))
            {
                _passwordManagementControlVM.UserPageErrorMsg = StringResources.Error_CurrentPassword;
                _passwordManagementControlVM.IsUserPageError = true;
                return _passwordManagementControlVM.IsUserPageError;
            }
        }

        try
        {
            // An empty current password where one is expected goes through the same catch as a
            // rejected password, so both show the invalid-password message; other exceptions from
            // validation reach Next's handler.
            if (_passwordManagementControlVM.ShowCurrentPassword &&
                string.IsNullOrEmpty(_passwordManagementControlVM.CurrentPassword))
            {
                throw new InvalidPasswordException();
            }

            // Validate
            ru.UserSettings.ValidatePassword(User, _passwordManagementControlVM.CurrentPassword, true);
        }
        catch (InvalidPasswordException)
        {
            _passwordManagementControlVM.UserPageErrorMsg = StringResources.Error_InvalidPassword;
            _passwordManagementControlVM.IsUserPageError = true;
            return _passwordManagementControlVM.IsUserPageError;
        }

        // The administrator pair is compared only for the administrator role; for example, new
        // "a1" with confirmation "a2" fails, while a blank new password skips the check.
        if (User == UserRole.Administrator && !string.IsNullOrWhiteSpace(_passwordManagementControlVM.NewAdminPassword) &&
            _passwordManagementControlVM.NewAdminPassword != _passwordManagementControlVM.ConfirmAdminPassword)
        {
            _passwordManagementControlVM.UserPageErrorMsg = StringResources.Error_AdminMismatchPassword;
            _passwordManagementControlVM.IsUserPageError = true;
            return _passwordManagementControlVM.IsUserPageError;
        }

        // The supervisor pair is compared for both the administrator and supervisor roles;
        // reaching the else branch means every check passed.
        if ((User == UserRole.Administrator || User == UserRole.Supervisor) &&
            !string.IsNullOrWhiteSpace(_passwordManagementControlVM.NewSuperPassword) &&
            _passwordManagementControlVM.NewSuperPassword != _passwordManagementControlVM.ConfirmSuperPassword)
        {
            _passwordManagementControlVM.UserPageErrorMsg = StringResources.Error_SuperMismatchPassword;
            _passwordManagementControlVM.IsUserPageError = true;
            return _passwordManagementControlVM.IsUserPageError;
        }
        else
        {
            _passwordManagementControlVM.UserPageErrorMsg = String.Empty;
            _passwordManagementControlVM.IsUserPageError = false;
            return _passwordManagementControlVM.IsUserPageError;
        }

        #endregion
       
    }

    private void Finish()
    {
        try
        {
            // Finish still closes with a true result when a password change is rejected, because
            // SetUserPasswords only logs that rejection.
            SetUserPasswords();
            OnCloseRequest(true); 
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error while finishing the layout configuration", ex, nameof(Finish));
            var exceptionViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionViewModel);
        }
       
    }

    private void SetUserPasswords()
    {
        try
        {
            // Sets the supervisor password first and then the administrator password, each only
            // when its new value is non-blank; both use the same current password.
            if (!string.IsNullOrWhiteSpace(_passwordManagementControlVM.NewSuperPassword))
                ru.UserSettings.SetPassword(UserRole.Supervisor, _passwordManagementControlVM.CurrentPassword,
                    _passwordManagementControlVM.NewSuperPassword);

            if (!string.IsNullOrWhiteSpace(_passwordManagementControlVM.NewAdminPassword))
                ru.UserSettings.SetPassword(UserRole.Administrator, _passwordManagementControlVM.CurrentPassword,
                    _passwordManagementControlVM.NewAdminPassword);

            // Force update of any listeners
            ru.UserSettings = ru.UserSettings;
        }
        catch (InvalidPasswordException ex)
        {
            // A rejected password is logged and swallowed here; any other exception propagates to
            // Finish's handler, which then skips the close request.
            ErrorLogService.Error(GetType(), "Password change failed", ex, nameof(SetUserPasswords));
        }
    }

    public void ReadLicense()
    {
        try
        {
            var unpacker = new Unpacker(ru.ProductCode);
            _licenseInfo = unpacker.Unpack(ru.MachineSettings.MachineKey, ru.LicenseSettings.LicenseKey);
        }
        catch (InvalidLicenseException)
        {
        }
    }

    public override void Dispose()
    {
        _startUpViewModel.Dispose();
        _browseDevicesViewModel.Dispose();
        _passwordManagementControlVM.Dispose();
        base.Dispose();
    }

    #endregion
}
