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
    /// Interaction logic for ConfigureViewsControl.xaml
    /// </summary>
    public partial class ConfigureViewsControl
    {
        private ConfigureViewsViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureViewsControl"/> class.
        /// </summary>
        public ConfigureViewsControl()
        {
            InitializeComponent();
            // Bindings format with the current culture rather than WPF's default en-US.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// Registers the DialogServices in the ViewModel.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                // The cast throws if the DataContext is some other type; a null DataContext leaves
                // the view model without dialog services.
                _viewModel = (ConfigureViewsViewModel)DataContext;
                // The view model opens its add-view and exception dialogs through these services,
                // so they must be set before any command that shows one runs.
                _viewModel.AddViewWindowDialog = new DialogService<AddViewWindow>();
                _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            }
        }
    }
}
