/*
 * Code-behind for the information tab, which creates an InformationTabViewModel as data context
 * and formats bound text by the user's culture.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.Devices.Camera.UI.ViewModels;

namespace DalneTec.Devices.Camera.UI.Views
{
    public partial class InformationTab : UserControl
    {
        public InformationTab()
        {
            InitializeComponent();
            DataContext = new InformationTabViewModel();
            // Child elements inherit Language, so the whole tab picks up the current culture's
            // number and date formats.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        public InformationTabViewModel ViewModel
        {
            get { return DataContext as InformationTabViewModel; }
        }
    }
}
