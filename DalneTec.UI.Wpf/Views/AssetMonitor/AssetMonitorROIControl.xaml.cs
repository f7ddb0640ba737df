/*
 * Loads the control's XAML and then sets its Language from the current culture's name, so text
 * formatting inside the control follows that culture.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using DalneTec.UI.Wpf.ViewModels.AssetMonitor;
using System.Globalization;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views.AssetMonitor
{
    /// <summary>
    /// Interaction logic for AssetMonitorROIControl.xaml
    /// </summary>
    public partial class AssetMonitorROIControl : UserControl
    {
        public AssetMonitorROIControl()
        {
            InitializeComponent();
            // Language is inherited by child elements, so setting it here reaches every element
            // created by InitializeComponent.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }
    }
}
