/*
 * A dialog that, once loaded, handles requests from a TCPSettingsViewModel DataContext. Message
 * requests open a RadMessageBox over the main window with no cancel button. A close request sets
 * DialogResult to the supplied bool and closes the window.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.UI.Wpf.Resources;
using DalneTec.Devices.Api;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for TCPSettingsWindow.xaml
    /// </summary>
    public partial class TCPSettingsWindow
    {
        public TCPSettingsWindow()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as TCPSettingsViewModel;

            // If the DataContext is not a TCPSettingsViewModel, no handlers are attached, so the
            // view model can neither show messages nor close this window.
            if (vm != null)
            {
                vm.MessageBoxRequest += delegate (object obj, string arg) { new RadMessageBox
                {
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    CancelButtonVisibility = Visibility.Collapsed
                }.DisplayDialog(arg); };

                vm.CloseRequest += delegate (object o, bool b)
                {
                    DialogResult = b;
                    Close();
                };
            }
        }
    }
}
