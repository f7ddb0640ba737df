/*
 * The view model is assigned from outside. The ViewModel setter makes it the data context and
 * gives it a dialog service for the pair configuration window, so the value must not be null.
 */
using System.Windows;
using System.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for IOPairRibbonGroup.xaml
    /// </summary>
    public partial class IOPairRibbonGroup : Telerik.Windows.Controls.RadRibbonGroup
    {
        public IOPairRibbonGroupViewModel _viewModel;
        public IOPairRibbonGroupViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            // Each assignment creates a new dialog service, so a window kept by an earlier service
            // is not reused.
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
                _viewModel.ConfigurePairsWindowDialog = new DialogService<IOManager.ConfigurePairsWindow>();
            }
        }

        public IOPairRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
