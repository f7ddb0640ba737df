/*
 * Hosts the settings screen for System5 devices, exported through MEF as an IDeviceSettingsUI and
 * tagged with device-type metadata so a host can select it for that device type. The host passes a
 * device in through the write-only Device property, and the control stores it on its own view
 * model. It then hands the device to whichever tabs are currently visible, and repeats this
 * whenever a tab's visibility changes. Calibration buttons open modal RadWindow dialogs owned by
 * the enclosing window, and Dispose releases the view models of the analysis and settings tabs.
 */
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.System5.Api;
using DalneTec.Devices.System5.UI.Resources;
using DalneTec.Devices.System5.UI.ViewModels;
using DalneTec.Common.Enumerations;
using DalneTec.UI.Wpf.Enums;
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using System5Api = DalneTec.Devices.System5.Api.System5;

namespace DalneTec.Devices.System5.UI.Views
{
    [Export(typeof(IDeviceSettingsUI))]
    [DeviceMetaData(DeviceType = "System5")]
    public partial class Settings : UserControl, IDeviceSettingsUI, IDisposable
    {
        /// <summary>
        /// The view model is assigned before InitializeComponent, so bindings created while the
        /// XAML loads already have their data context. Language is then taken from the current
        /// culture, so bound numbers and dates use its formatting.
        /// </summary>
        public Settings()
        {
            this.DataContext = new SettingsViewModel();
            InitializeComponent();
            this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private SettingsViewModel ViewModel
        {
            get { return DataContext as SettingsViewModel; }
        }

        public Device Device
        {
            set
            {
                // The as cast leaves the view model's device null when the value is not a System5
                // device, and the visible tabs then receive that null too.
                ViewModel.Device = value as System5Api;
                RefreshVisibleTab();
            }
        }

        public string DeviceType
        {
            get { return "System5"; }

        }

        public string WindowTitle
        {
            // The title is the device name, a space, then the localized word for Settings.
            get { return ViewModel.DeviceName + " " + System5Resources.Settings; }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            window.Close();
        }

        private void btnFieldCal_Click(object sender, RoutedEventArgs e)
        {
            StartCalibration(System5CalibrationActions.FieldCalibration, CalibrationEnum.FieldCalibration);
        }

        private void btnLabCal_Click(object sender, RoutedEventArgs e)
        {
            StartCalibration(System5CalibrationActions.LaboratoryCalibration, CalibrationEnum.LaboraroryCalibration);
        }

        private void btnMaterialCal_Click(object sender, RoutedEventArgs e)
        {
            // The device is read into a local, so the background task uses the device that was
            // current when the button was clicked. The start action runs on a thread-pool task
            // that is not awaited, so the dialog opens without waiting for it.
            var device5 = ViewModel.Device;
            Task.Run(() => device5.CalibrationAction((short)System5CalibrationActions.MaterialCalibrationStarted));
            // Disposal happens once ShowDialog returns, after the dialog has closed. CanClose
            // false stops the user closing the dialog from its header, so it has to end from
            // within its content.
            using (var uc = new MaterialCalibrationControl(ViewModel.Device))
            {
                RadWindow dlg = new RadWindow();
                dlg.Content = uc;
                dlg.Owner = Window.GetWindow(this);
                dlg.ResizeMode = ResizeMode.NoResize;
                dlg.CanClose = false;
                dlg.Header = System5Resources.Calibration_MaterialCalibration;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dlg.ShowDialog();
            }
        }

        private void StartCalibration(System5CalibrationActions calibrationAction, CalibrationEnum calibrationType)
        {
            using (var uc = new CalibrationWindow(ViewModel.Device, calibrationAction, calibrationType))
            {
                RadWindow dlg = new RadWindow();
                dlg.Content = uc;
                dlg.Owner = Window.GetWindow(this);
                dlg.ResizeMode = ResizeMode.NoResize;
                dlg.CanClose = false;
                // Any calibration type other than laboratory gets the field calibration header.
                dlg.Header = calibrationType == CalibrationEnum.LaboraroryCalibration ? System5Resources.CalibrationEnum_LaboratoryCalibration : System5Resources.CalibrationEnum_FieldCalibration;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Fires when a tab is shown or hidden, so a tab that becomes visible picks up the current
        /// device here.
        /// </summary>
        private void Tab_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshVisibleTab();
        }

        /// <summary>
        /// Only visible tabs receive the current device. Hidden tabs keep whatever device they last
        /// had until they are shown again.
        /// </summary>
        private void RefreshVisibleTab()
        {
            if (InfoTab.IsVisible)
            {
                InfoTab.ViewModel.Device = ViewModel.Device;
            }

            if (SettingsTab.IsVisible)
            {
                SettingsTab.ViewModel.Device = ViewModel.Device;
            }

            if (InOutTab.IsVisible)
            {
                InOutTab.ViewModel.Device = ViewModel.Device;
            }

            if (NetworkTab.IsVisible)
            {
                NetworkTab.ViewModel.Device = ViewModel.Device;
            }

            if (FocusTab.IsVisible)
            {
                FocusTab.ViewModel.Device = ViewModel.Device;
            }

            if (AlarmsTab.IsVisible)
            {
                AlarmsTab.ViewModel.Device = ViewModel.Device;
            }

            if (TimeTab.IsVisible)
            {
                TimeTab.ViewModel.Device = ViewModel.Device;
            }

            if (AdvancedTab.IsVisible)
            {
                AdvancedTab.ViewModel.Device = ViewModel.Device;
            }

            if (AnalysisTab.IsVisible)
            {
                AnalysisTab.ViewModel.Device = ViewModel.Device;
            }
        }

        /// <summary>
        /// Only the analysis and settings tab view models are disposed. The null checks cover a
        /// call made before the tabs or their view models exist.
        /// </summary>
        public void Dispose()
        {
            if (AnalysisTab != null && AnalysisTab.ViewModel != null)
            {
                AnalysisTab.ViewModel.Dispose();
            }

            if (SettingsTab != null && SettingsTab.ViewModel != null)
            {
                SettingsTab.ViewModel.Dispose();
            }
        }
    }
}
