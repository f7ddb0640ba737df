/*
 * Start page that applies the current culture to its content and loads its XAML.
 */
using DalneTec.Common;
using Prism.Commands;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for StartUpPage.xaml
    /// </summary>
    public partial class StartUpPage : UserControl
    {
        #region Constructor

        public StartUpPage()
        {
            // Language is set before InitializeComponent, so the XAML loads with the culture
            // already in place.
            this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            InitializeComponent();
        }

        #endregion
    }
}
