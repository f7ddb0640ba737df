/*
 * Code-behind for a user control that only loads its XAML and sets its display language from the
 * current culture.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    /// <summary>
    /// Interaction logic for ConfigurePairsControl.xaml
    /// </summary>
    public partial class ConfigurePairsControl : UserControl
    {
        public ConfigurePairsControl()
        {
            InitializeComponent();

            // Makes bindings in this control format values with the user's culture.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }
    }
}
