/*
 * Code-behind for a WPF tab that makes a fresh AdvancedTabViewModel its data context and exposes
 * it typed, so bound values format in the user's culture.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.Devices.Camera.UI.ViewModels;

namespace DalneTec.Devices.Camera.UI.Views
{
    public partial class AdvancedTab : UserControl
    {
        public AdvancedTab()
        {
            InitializeComponent();
            DataContext = new AdvancedTabViewModel();
            // Without this, WPF formats bound numbers and dates as en-US and ignores the user's
            // regional settings.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        public AdvancedTabViewModel ViewModel
        {
            get { return DataContext as AdvancedTabViewModel; }
        }
    }
}
