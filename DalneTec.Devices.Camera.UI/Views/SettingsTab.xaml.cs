/*
 * Code-behind for the settings tab, which creates a SettingsTabViewModel as data context and
 * exposes it only within this assembly.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.Devices.Camera.UI.ViewModels;

namespace DalneTec.Devices.Camera.UI.Views
{
    public partial class SettingsTab : UserControl
    {
        public SettingsTab()
        {
            InitializeComponent();
            DataContext = new SettingsTabViewModel();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        internal SettingsTabViewModel ViewModel
        {
            // Returns null if DataContext no longer holds a SettingsTabViewModel, so callers must
            // check before use.
            get { return DataContext as SettingsTabViewModel; }
        }
    }
}
