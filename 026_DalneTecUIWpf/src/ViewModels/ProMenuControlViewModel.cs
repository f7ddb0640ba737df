using System;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Settings;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels;

/// <summary>
/// Main menu of the program: holds the dialog services of the configuration windows that the menu
/// opens and the path of the product's help pages.
/// </summary>
public class ProMenuControlViewModel : MessageViewModel
{
    public ProMenuControlViewModel()
    {
        ViewsMenuCommand = new DelegateCommand<DisplayViewMenuItem>(OnViewsMenu);
    }

    public event EventHandler HelpOpened;

    /// <summary>
    /// Raised when the device or view configuration was changed through the menu.
    /// </summary>
    public event Action ConfigurationChanged;

    /// <summary>
    /// The product's help folder, under Help next to the entry assembly.
    /// </summary>
    public string HelpPath => Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Help", ru.ProductCode.ToFriendlyString());

    /// <summary>
    /// Opens the system view of the chosen views menu item.
    /// </summary>
    public ICommand ViewsMenuCommand { get; }

    public IDialogService BrowseDevicesWindowDialog { get; set; }
    public IDialogService ConfigureModulesWindowDialog { get; set; }
    public IDialogService ConfigureModbusWindowDialog { get; set; }
    public IDialogService ConfigurePairsWindowDialog { get; set; }
    public IDialogService ConfigureViewsWindowDialog { get; set; }
    public IDialogService LayoutConfigurationWizardDialog { get; set; }
    public IDialogService PasswordConfigurationWindowDialog { get; set; }
    public IDialogService DisplaySettingsWindowDialog { get; set; }
    public IDialogService ExceptionWindowDialog { get; set; }
    public IDialogService DataloggingWindowDialog { get; set; }
    public IDialogService TriggerWindowDialog { get; set; }
    public IDialogService LicenseManagerWindowDialog { get; set; }
    public IDialogService AboutWindowDialog { get; set; }
    public IDialogService DataExportWizardDialog { get; set; }
    public IDialogService ChangeUserWindowDialog { get; set; }
    public IDialogService DatabaseManagementWindowDialog { get; set; }
    public IDialogService MediaStreamSettingsDialog { get; set; }
    public IDialogService GlassFurnaceSettingsDialog { get; set; }
    public IDialogService SDSSettingsDialog { get; set; }
    public IDialogService BackgroundRecordingDialog { get; set; }
    public IDialogService ProgressWindowDialog { get; set; }
    public IDialogService ReportManagementWindowDialog { get; set; }
    public IDialogService UserDataConfigurationWindowDialog { get; set; }
    public IDialogService OnlineServerConfigurationWindowDialog { get; set; }
    public IDialogService TCPSettingsWindowDialog { get; set; }
    public IDialogService OpcUASettingsWindowDialog { get; set; }
    public IDialogService ImportOldImageProSettingsDialog { get; set; }

    private void OnViewsMenu(DisplayViewMenuItem menuItem)
    {
        var config = ViewConfiguration.CreateSystemFromViewId(menuItem.ViewId);
        if (config != default)
        {
            ServiceLocator.Current.GetInstance<ViewService>().AddView(config);
        }
    }

    /// <summary>
    /// Runs the layout configuration wizard; a finished wizard changes the configuration.
    /// </summary>
    public void OpenLayoutWizardWindow()
    {
        try
        {
            if (LayoutConfigurationWizardDialog.ShowDialog(new LayoutConfigurationWizardViewModel()) == true)
            {
                ConfigurationChanged?.Invoke();
            }
        }
        catch (Exception ex)
        {
            ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
        }
    }
}
