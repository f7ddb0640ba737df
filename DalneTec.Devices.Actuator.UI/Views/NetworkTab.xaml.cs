/*
 * Loads the XAML and sets Language to the current culture so that bindings format by it. It then
 * makes a new NetworkTabViewModel, given an exception dialog, the DataContext. ViewModel returns
 * null if DataContext is later replaced.
 */
using System.Globalization;
using System.Windows.Markup;
using DalneTec.Devices.Actuator.UI.ViewModels;
using DalneTec.UI.Wpf.Views;

namespace DalneTec.Devices.Actuator.UI.Views
{
    public partial class NetworkTab
    {
        public NetworkTab()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);

            var viewModel = new NetworkTabViewModel();
            viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            DataContext = viewModel;
        }

        public NetworkTabViewModel ViewModel
        {
            get { return DataContext as NetworkTabViewModel; }
        }
    }
}
