using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

using DalneTec.UI.Wpf.ViewModels;

using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    using System.Globalization;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Interaction logic for DataExportWizard.xaml
    /// </summary>
    public partial class DataExportWizard
    {
        private DataExportWizardViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataExportWizard"/> class.
        /// </summary>
        public DataExportWizard()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// Handles the Loaded event of the RadWindow control.
        /// Registers the DialogServices in the ViewModel.
        /// Registers the ViewModel's CloseRequest event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                // The cast throws if the DataContext is some other type; with a null DataContext
                // the wizard never closes on request and has no exception dialog.
                _viewModel = (DataExportWizardViewModel)DataContext;
                // Each Loaded adds another handler, and the lambda cannot be removed, so a
                // reloaded window would close twice on one request.
                _viewModel.CloseRequest += (obj, eventArgs) =>
                {
                    // The wizard's own result becomes the dialog result the caller reads.
                    DialogResult = eventArgs;
                    Close();
                };
                // The exception dialog service is ready only after the window has loaded.
                _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            }
        }
    }
}
