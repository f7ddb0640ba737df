/*
 * Provides the settings window content for devices registered as "EberCamera", exported through
 * MEF as a device settings UI. A SettingsViewModel set as DataContext holds the camera. Assigning
 * Device stores it there and passes it to the view model of the currently visible tab. Each tab
 * visibility change repeats that handoff.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Eber.UI.ViewModels;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.Devices.Eber.UI.Views;

[Export(typeof(IDeviceSettingsUI))]
[DeviceMetaData(DeviceType = "EberCamera")]
public partial class Settings : UserControl, IDeviceSettingsUI, IDisposable
{
    public Settings()
    {
        InitializeComponent();
        // The DataContext must exist before Device is assigned, because ViewModel reads it back by
        // casting.
        DataContext = new ViewModels.SettingsViewModel();
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    public Device Device
    {
        set
        {
            // The `as` cast stores null when the device is not an EberCamera.
            ViewModel.Device = value as Api.EberCamera;
            RefreshVisibleTab();
        }
    }

    public string DeviceType => ViewModel.Device.GetDeviceType();

    public string WindowTitle => $"{ViewModel.DeviceName} {StringResources.Settings}";

    private SettingsViewModel ViewModel => DataContext as SettingsViewModel;

    public void Dispose()
    {
        // Of the tabs, only the info tab's view model is disposed here.
        InfoTab?.ViewModel?.Dispose();
    }

    private void Tab_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        RefreshVisibleTab();
    }

    private void RefreshVisibleTab()
    {
        // The tabs are tested in this order, and only the first visible one receives the device.
        // When none is visible, the advanced tab receives it.
        if (InfoTab.IsVisible)
        {
            InfoTab.ViewModel.Device = ViewModel.Device;
        }
        else if (SettingsTab.IsVisible)
        {
            SettingsTab.ViewModel.Device = ViewModel.Device;
        }
        else if (NetworkTab.IsVisible)
        {
            NetworkTab.ViewModel.Device = ViewModel.Device;
        }
        else if (AlarmsTab.IsVisible)
        {
            AlarmsTab.ViewModel.Device = ViewModel.Device;
        }
        else
        {
            AdvancedTab.ViewModel.Device = ViewModel.Device;
        }
    }

    private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        System.Windows.Window.GetWindow(this).Close();
    }
}
