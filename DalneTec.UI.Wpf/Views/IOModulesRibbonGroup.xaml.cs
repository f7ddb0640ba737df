/*
 * The view model is assigned from outside. The ViewModel setter makes it the data context and
 * gives it a new dialog service for the module configuration window, so the assigned value must
 * not be null.
 */
using System.Windows;
using System.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for IOModulesRibbonGroup.xaml
    /// </summary>
    public partial class IOModulesRibbonGroup : Telerik.Windows.Controls.RadRibbonGroup
    {
        public IOModulesRibbonGroupViewModel _viewModel;
        public IOModulesRibbonGroupViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
                _viewModel.ConfigureModulesWindowDialog = new DialogService<IOManager.ConfigureModulesWindow>();
            }
        }
        public IOModulesRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
