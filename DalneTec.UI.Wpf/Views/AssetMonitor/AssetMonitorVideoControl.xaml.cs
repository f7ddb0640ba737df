/*
 * Loads the control's XAML and then gives it the current culture's language, so bound values are
 * formatted for the user's culture.
 */
using DalneTec.UI.Wpf.ViewModels.AssetMonitor;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.Globalization;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views.AssetMonitor
{
    /// <summary>
    /// Interaction logic for AssetMonitorVideoControl.xaml
    /// </summary>
    public partial class AssetMonitorVideoControl : UserControl
    {
        public AssetMonitorVideoControl()
        {
            InitializeComponent();
            // Language is inherited by child elements, so setting it after InitializeComponent
            // covers everything the XAML built.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }
    }
}
