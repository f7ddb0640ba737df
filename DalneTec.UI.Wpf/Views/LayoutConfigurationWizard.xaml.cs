/*
 * Dialog driven by the view model it finds in DataContext once loaded. The view model's
 * CloseRequest sets the dialog result and closes the window, and the window supplies a dialog
 * service for exception windows.
 */
using System.CodeDom.Compiler;
using System.Globalization;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LayoutConfigurationWizard.xaml
    /// </summary>
    public partial class LayoutConfigurationWizard
    {
        private LayoutConfigurationWizardViewModel _viewModel;
        public LayoutConfigurationWizard()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private void RadWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                // The cast throws if DataContext holds any other type.
                this._viewModel = (LayoutConfigurationWizardViewModel)this.DataContext;
                this._viewModel.CloseRequest += (sender, eventArgs) =>
                {
                    // The event argument itself becomes the dialog result, set before Close.
                    DialogResult= eventArgs;
                    this.Close();
                };
                this._viewModel.ExceptionWindowDialog=new DialogService<ExceptionWindow>();
            }
        }
    }
}
