/*
 * Settings dialog that binds to a new ActuatorSettingsWindowViewModel; OK and Cancel set
 * DialogResult to true or false before closing, so the code that shows the window can tell whether
 * the user confirmed.
 */
using Telerik.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ActuatorSettingsWindow.xaml
    /// </summary>
    public partial class ActuatorSettingsWindow : RadWindow
    {
        public ActuatorSettingsWindow()
        {
            this.Language =
                System.Windows.Markup.XmlLanguage.GetLanguage(
                    System.Globalization.CultureInfo.CurrentCulture.Name);
            InitializeComponent();
            this.DataContext = new ActuatorSettingsWindowViewModel();
        }

        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
