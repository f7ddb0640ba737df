using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

using DalneTec.UI.Wpf.ViewModels;

using Telerik.Windows.Controls;

using MessageBox = Telerik.Windows.Controls.RadWindow;
using Label = Telerik.Windows.Controls.Label;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ChangeUserWindow.xaml
    /// </summary>
    public partial class ChangeUserWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeUserWindow"/> class.
        /// </summary>
        public ChangeUserWindow()
        {
            InitializeComponent();
            // Bindings format with the current culture rather than WPF's default en-US.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// Gets the ViewModel of this window with type-casting
        /// </summary>
        public ChangeUserWindowViewModel ViewModel => DataContext as ChangeUserWindowViewModel;

        /// <summary>
        /// Handles the Click event of the OKButton control.
        /// First checks if user has entered a valid password, before closing.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // CheckforErrors returning false means the password passed; only then does the dialog
            // close with true, otherwise it stays open.
            if (!ViewModel.CheckforErrors())
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Handles the Click event of the CancelButton control.
        /// Closes this window with a dialog result of false.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // A false result tells the caller the user switch was abandoned.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Handles the KeyUp event of the password box.
        /// Passes the entered password to the ViewModel.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void passwordUser_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // PasswordBox.Password cannot be bound, so the view model gets a copy after every key
            // release; a password changed without a key, such as by pasting with the mouse, is not
            // passed on.
            ViewModel.UserPassword = passwordUser.Password;
        }
    }
}
