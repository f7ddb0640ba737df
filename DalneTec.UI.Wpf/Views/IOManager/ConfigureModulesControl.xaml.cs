/*
 * Code-behind for a user control that only loads its XAML layout and then sets its display
 * language.
 */
using System.Windows;
using System.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels.IOManager;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    /// <summary>
    /// Interaction logic for ConfigureModulesControl.xaml
    /// </summary>
    public partial class ConfigureModulesControl : UserControl
    {
        public ConfigureModulesControl()
        {
            InitializeComponent();

            // Uses the current culture's name so bindings format numbers and dates for that
            // culture rather than the WPF default.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }
    }
}
