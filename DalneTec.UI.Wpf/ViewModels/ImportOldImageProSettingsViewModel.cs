namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// View model of the window that imports the settings of an older ImagePro installation; the
    /// window closes with the result its CloseRequest gives.
    /// </summary>
    public class ImportOldImageProSettingsViewModel : MessageViewModel
    {
    }
}
