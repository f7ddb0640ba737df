/*
 * Provides the camera settings view, exported through MEF as IDeviceSettingsUI. The assigned
 * device is held on the view's SettingsViewModel and passed only to the tab that is currently
 * visible, again whenever a tab's visibility changes.
 */
using System.ComponentModel.Composition;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.Devices.Camera.UI.ViewModels;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.Devices.Camera.UI.Views
{
    [DeviceMetaData(DeviceType = "CameraSettings")]
    [Export(typeof(IDeviceSettingsUI))]
    public partial class Settings : IDeviceSettingsUI
    {
        public Settings()
        {
            InitializeComponent();

            DataContext = new SettingsViewModel();
            // WPF bindings format values as en-US unless Language is set, so this applies the
            // current culture to displayed numbers and dates.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        #region Properties
        public Device Device
        {
            set
            {
                // Any device that is not a CameraBase is stored as null.
                ViewModel.Device = value as CameraBase;
                RefreshVisibleTab();
            }
        }
        public string DeviceType
        {
            // Requires a camera device to have been assigned first.
            get { return ViewModel.Device.GetDeviceType();}
        }
        public string WindowTitle
        {
            get { return $"{ViewModel.DeviceName} {StringResources.Settings}"; }
        }

        private SettingsViewModel ViewModel => DataContext as SettingsViewModel;
        #endregion Properties

        #region Methods

        public void Dispose()
        {
            InfoTab?.ViewModel?.Dispose();
        }

        #endregion Methods

        #region Event Handlers
        private void Tab_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshVisibleTab();
        }

        private void RefreshVisibleTab()
        {
            // Tabs are tested in this order and the first visible one wins; when none of the first
            // four is visible, the Advanced tab receives the device.
            if (InfoTab.IsVisible)
                InfoTab.ViewModel.Device = ViewModel.Device;
            else if(SettingsTab.IsVisible)
                SettingsTab.ViewModel.Device = ViewModel.Device;
            else if(NetworkTab.IsVisible)
                NetworkTab.ViewModel.Device = ViewModel.Device;
            else if(AlarmsTab.IsVisible)
                AlarmsTab.ViewModel.Device = ViewModel.Device;
            else AdvancedTab.ViewModel.Device = ViewModel.Device;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window hosting this view.
            Window.GetWindow(this).Close();
        }

        #endregion Event Handlers
    }
}
