/*
 * The view model is supplied from outside through the ViewModel setter, which binds it, loads
 * device configurations and attaches an add-device dialog service. The combo box and disconnect
 * handlers copy the sender's DeviceInformation data context into SelectedDevice before the view
 * model acts on it.
 */
using System.Windows.Controls;
using DalneTec.Common.DeviceInformation;
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.ViewModels;
using RadComboBox = Telerik.Windows.Controls.RadComboBox;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for DevicesRibbonGroup.xaml
    /// </summary>
    public partial class DevicesRibbonGroup
    {

        BrowseDevicesViewModel _viewModel;
        public BrowseDevicesViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            // Needs a non-null value, since it calls LoadDeviceConfigurations on it at once. Each
            // assignment rebinds the data context, reloads configurations and creates a fresh
            // dialog service.
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
                _viewModel.LoadDeviceConfigurations();
                _viewModel.AddDeviceWindowDialog = new DialogService<AddDeviceWindow>();
            }
        }
        public DevicesRibbonGroup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assumes the sender is a RadComboBox whose data context is a DeviceInformation; the cast
        /// below throws for any other data context type.
        /// </summary>
        private void SpotExtrusionDevice_Selected(object sender, SelectionChangedEventArgs e)
        {
            // The device is recorded even when the selection was cleared; the null check below
            // gates only the connect step.
            _viewModel.SelectedDevice = (DeviceInformation)(sender as RadComboBox).DataContext;

            // Only proceed if an actual device has selected
            if (sender is RadComboBox && (sender as RadComboBox).SelectedItem != null)
            {
                // The chosen entry is stored as its ToString text before
                // ConnectDiscoveredRibbonDevice is called, so the view model already holds the new
                // selection.
                _viewModel.SelectedRibbonDevice = (sender as RadComboBox).SelectedItem.ToString();
                _viewModel.ConnectDiscoveredRibbonDevice();
            }
        }           

        /// <summary>
        /// Sets SelectedDevice from the button's data context, which must be a DeviceInformation.
        /// </summary>
        private void RadRibbonDeviceDisconnectButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.SelectedDevice = (DeviceInformation)(sender as Button).DataContext;
        }
    }
}
