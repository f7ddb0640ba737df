/*
 * Code-behind for the alarms tab, which owns a new AlarmsTabViewModel as its binding source and
 * formats values by the current culture.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.Devices.Camera.UI.ViewModels;

namespace DalneTec.Devices.Camera.UI.Views
{
    public partial class AlarmsTab : UserControl
    {
        public AlarmsTab()
        {
            InitializeComponent();
            DataContext = new AlarmsTabViewModel();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        public AlarmsTabViewModel ViewModel
        {
            // The `as` cast gives null rather than throwing if DataContext is later replaced by
            // another type.
            get { return DataContext as AlarmsTabViewModel; }
        }
    }
}
