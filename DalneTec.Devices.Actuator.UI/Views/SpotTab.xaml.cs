/*
 * Loads the XAML and sets Language to the current culture for binding formats. It then makes a new
 * SpotTabViewModel, given an exception dialog, the DataContext. ViewModel returns null if
 * DataContext is later replaced.
 */
using System.Globalization;
using System.Windows.Markup;
using DalneTec.Devices.Actuator.UI.ViewModels;
using DalneTec.UI.Wpf.Views;

namespace DalneTec.Devices.Actuator.UI.Views
{
    public partial class SpotTab
    {
        public SpotTab()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);

            var viewModel = new SpotTabViewModel();
            viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            DataContext = viewModel;
        }

        public SpotTabViewModel ViewModel
        {
            get { return DataContext as SpotTabViewModel; }
        }
    }
}
