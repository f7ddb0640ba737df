namespace DalneTec.Devices.Eber.UI.ViewModels;

/// <summary>
/// The camera settings view model, under the name the Eber settings view creates.
/// </summary>
public class SettingsViewModel : DalneTec.Devices.Camera.UI.ViewModels.SettingsViewModel
{
}
