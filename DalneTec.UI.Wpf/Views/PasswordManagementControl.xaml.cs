/*
 * Copies each PasswordBox's contents into the matching PasswordManagementControlViewModel property
 * whenever a key is released there. A PasswordBox's Password is not a dependency property and
 * cannot be data-bound, so these handlers are how the view model gets the current, new and
 * confirmed admin and super passwords.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for PasswordManagementControl.xaml
/// </summary>
public partial class PasswordManagementControl : UserControl
{
    public PasswordManagementControl()
    {
        InitializeComponent();
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    /// <summary>
    /// Reads DataContext on every access, and gives null when it is not a
    /// PasswordManagementControlViewModel.
    /// </summary>
    public PasswordManagementControlViewModel ViewModel => DataContext as PasswordManagementControlViewModel;

    /// <summary>
    /// The whole current Password is copied on each key release, so the property follows every
    /// edit.
    /// </summary>
    private void passwordCurrent_KeyUp(object sender, KeyEventArgs e)
    {
        ViewModel.CurrentPassword = passwordCurrent.Password;
    }

    private void adminPasswordNew_KeyUp(object sender, KeyEventArgs e)
    {
        ViewModel.NewAdminPassword = adminPasswordNew.Password;
    }

    private void adminPasswordConfirm_KeyUp(object sender, KeyEventArgs e)
    {
        ViewModel.ConfirmAdminPassword = adminPasswordConfirm.Password;
    }

    private void superPasswordNew_KeyUp(object sender, KeyEventArgs e)
    {
        ViewModel.NewSuperPassword = superPasswordNew.Password;
    }

    private void superPasswordConfirm_KeyUp(object sender, KeyEventArgs e)
    {
        ViewModel.ConfirmSuperPassword = superPasswordConfirm.Password;
    }
}
