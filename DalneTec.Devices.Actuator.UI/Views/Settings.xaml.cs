/*
 * Exported through MEF as the IDeviceSettingsUI for Actuator devices. It hosts the information,
 * network, scan and spot tabs and hands each one the actuator held by its SettingsViewModel.
 * Setting Device stores the actuator and pushes it to whichever tabs are visible. Each tab's
 * Device setter then reads its values, so only the tabs being shown query the device.
 */
using System.ComponentModel.Composition;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.Devices.Actuator.UI.ViewModels;
using DalneTec.Devices.Api.Level1;

namespace DalneTec.Devices.Actuator.UI.Views
{
    [Export(typeof(IDeviceSettingsUI))]
    [DeviceMetaData(DeviceType = "Actuator")]
    public partial class Settings : IDeviceSettingsUI, IDisposable
    {
        public Settings()
        {
            // DataContext is set before InitializeComponent so that XAML bindings find the view
            // model when the markup loads.
            DataContext = new SettingsViewModel();
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private SettingsViewModel ViewModel
        {
            get { return DataContext as SettingsViewModel; }
        }

        public Device Device
        {
            set
            {
                // A device that is not an Actuator becomes null here, and every tab treats null as
                // nothing to read.
                ViewModel.Device = value as DalneTec.Devices.Actuator.Api.Actuator;
                RefreshVisibleTab();
            }
        }

        public string DeviceType
        {
            get { return "Actuator"; }
        }

        public string WindowTitle
        {
            // The title is the view model's device name, a space, and then the localized Settings
            // string.
            get { return ViewModel.DeviceName + " " + DalneTec.Devices.Actuator.UI.Resources.StringResources.Settings; }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void Tab_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshVisibleTab();
        }

        private void RefreshVisibleTab()
        {
            if (InfoTab.IsVisible)
            {
                InfoTab.ViewModel.Device = ViewModel.Device;
            }
            if (this.NetworkTab.IsVisible)
            {
                this.NetworkTab.ViewModel.Device = ViewModel.Device;
            }
            if (this.ScanTab.IsVisible)
            {
                this.ScanTab.ViewModel.Device = ViewModel.Device;
            }
            if (this.SpotTab.IsVisible)
            {
                this.SpotTab.ViewModel.Device = ViewModel.Device;
            }
        }

        public void Dispose()
        {
        }
    }
}
