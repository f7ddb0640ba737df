/*
 * Telerik dialog that closes with DialogResult true on OK and false on Cancel, so the caller can
 * tell which button closed it.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// Interaction logic for PlayBackSettingsView.xaml
    /// </summary>
    public partial class PlayBackSettingsView : RadWindow
    {
        public PlayBackSettingsView()
        {
            InitializeComponent();
            // Without this, WPF formats bound values as en-US; the current culture makes decimals
            // follow the user's locale.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
