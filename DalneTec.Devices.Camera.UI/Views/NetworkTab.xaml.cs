/*
 * Code-behind for the network tab, which builds a NetworkTabViewModel as its data context and sets
 * its display language from the current culture.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.Devices.Camera.UI.ViewModels;

namespace DalneTec.Devices.Camera.UI.Views
{
    public partial class NetworkTab : UserControl
    {
        public NetworkTab()
        {
            InitializeComponent();
            DataContext = new NetworkTabViewModel();
            // The language is set after InitializeComponent so that elements created from the XAML
            // inherit it for formatting.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        public NetworkTabViewModel ViewModel
        {
            get { return DataContext as NetworkTabViewModel; }
        }
    }
}
