/*
 * Window that creates its own LogConfigurationViewModel as DataContext, caps its height at 90% of
 * the primary screen, and disposes that view model when the close button is pressed.
 */
using System.CodeDom.Compiler;
using System.Globalization;
using System.Runtime.Intrinsics.Arm;
using System.Windows;
using System.Windows.Markup;
using DalneTec.Common;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LogConfigurationWindow.xaml
    /// </summary>
    public partial class LogConfigurationWindow : RadWindow
    {
        LogConfigurationViewModel logConfigurationViewModel;

        public LogConfigurationWindow()
        {
            InitializeComponent();
            // This window creates the view model, so it also disposes it.
            logConfigurationViewModel = new LogConfigurationViewModel();
            this.DataContext=logConfigurationViewModel;
            // With a primary screen 1080 units high, the cap is 972.
            this.MaxHeight = SystemParameters.PrimaryScreenHeight*(.90);
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            logConfigurationViewModel?.Dispose();
            this.Close();
        }

    }
}
