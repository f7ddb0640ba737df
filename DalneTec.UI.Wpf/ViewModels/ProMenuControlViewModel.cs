using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.UI.Wpf.ViewModels.Glass;
using DalneTec.UI.Wpf.ViewModels.OPC;
using DalneTec.UI.Wpf.ViewModels.SlagDetection;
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
        HelpCommand = new DelegateCommand(() => HelpOpened?.Invoke(this, EventArgs.Empty));
        LayoutWizardCommand = new DelegateCommand(OpenLayoutWizardWindow);
        ConfigureViewsCommand = new DelegateCommand(OpenConfigureViewsWindow);
        ChangeUserCommand = new DelegateCommand(OpenChangeUserWindow);

        // Windows that build their own view model are shown without one. Browse devices applies its changes while it is
        // open and closes without a result, so the configuration has changed once it closes.
        BrowseDevicesCommand = Command(() => { BrowseDevicesWindowDialog.ShowNewDialog(); return true; }, () => ConfigurationChanged?.Invoke());
        ConfigureModulesCommand = Command(() => ConfigureModulesWindowDialog.ShowNewDialog());
        ConfigureModbusCommand = Command(() => ConfigureModbusWindowDialog.ShowNewDialog());
        ConfigurePairsCommand = Command(() => ConfigurePairsWindowDialog.ShowNewDialog());
        PasswordsCommand = Command(() => PasswordConfigurationWindowDialog.ShowNewDialog());
        DataLoggingCommand = Command(() => DataloggingWindowDialog.ShowNewDialog());
        LicenseManagerCommand = Command(() => LicenseManagerWindowDialog.ShowNewDialog());
        AboutCommand = Command(() => AboutWindowDialog.ShowNewDialog());
        BackgroundRecordingCommand = Command(() => BackgroundRecordingDialog.ShowNewDialog());
        UserDataCommand = Command(() => UserDataConfigurationWindowDialog.ShowNewDialog());

        // The others take the view model their window reads from its DataContext.
        DisplaySettingsCommand = Command(() => DisplaySettingsWindowDialog.ShowNewDialog(new DisplaySettingsViewModel()));
        TriggersCommand = Command(() => TriggerWindowDialog.ShowNewDialog(new TriggerConfigurationViewModel()));
        DataExportCommand = Command(() => DataExportWizardDialog.ShowNewDialog(new DataExportWizardViewModel()));
        DataManagementCommand = Command(() => DatabaseManagementWindowDialog.ShowNewDialog(new DataManagementWindowViewModel()));
        MediaStreamCommand = Command(() => MediaStreamSettingsDialog.ShowNewDialog(new MediaStreamSettingsViewModel { ExceptionWindowDialog = ExceptionWindowDialog }));
        GlassFurnaceCommand = Command(() => GlassFurnaceSettingsDialog.ShowNewDialog(new GlassFurnaceConfigurationWindowViewModel { ExceptionWindowDialog = ExceptionWindowDialog }));
        SDSSettingsCommand = Command(() => SDSSettingsDialog.ShowNewDialog(
            new SlagSettingsWindowViewModel(SlagSettings.FromString(ru.ApplicationSettings.GetSetting(SlagSettings.SettingsName).Value), isLiveMode: true)));
        ReportManagementCommand = Command(() => ReportManagementWindowDialog.ShowNewDialog(new ReportManagementWindowViewModel()));
        OnlineServerCommand = Command(() => OnlineServerConfigurationWindowDialog.ShowNewDialog(new OnlineServerConfigurationViewModel()));
        TCPSettingsCommand = Command(() => TCPSettingsWindowDialog.ShowNewDialog(new TCPSettingsViewModel()));
        OpcUASettingsCommand = Command(() => OpcUASettingsWindowDialog.ShowNewDialog(new OpcUASettingsViewModel()));
        ImportOldImageProSettingsCommand = Command(() => ImportOldImageProSettingsDialog.ShowNewDialog(new ImportOldImageProSettingsViewModel()));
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

    /// <summary>
    /// One item for each view the product and its licence offer, opened through ViewsMenuCommand.
    /// </summary>
    public IEnumerable<DisplayViewMenuItem> ViewsMenuItems => ServiceLocator.Current.GetInstance<ViewService>().GetAvailableViews()
        .Select(view => new DisplayViewMenuItem(view.ToLocalisedString(), ViewConfiguration.GetSystemViewID(view), view, ViewsMenuCommand))
        .ToList();

    public ICommand HelpCommand { get; }
    public ICommand LayoutWizardCommand { get; }
    public ICommand ConfigureViewsCommand { get; }
    public ICommand ChangeUserCommand { get; }
    public ICommand BrowseDevicesCommand { get; }
    public ICommand ConfigureModulesCommand { get; }
    public ICommand ConfigureModbusCommand { get; }
    public ICommand ConfigurePairsCommand { get; }
    public ICommand PasswordsCommand { get; }
    public ICommand DataLoggingCommand { get; }
    public ICommand TriggersCommand { get; }
    public ICommand LicenseManagerCommand { get; }
    public ICommand AboutCommand { get; }
    public ICommand BackgroundRecordingCommand { get; }
    public ICommand UserDataCommand { get; }
    public ICommand DisplaySettingsCommand { get; }
    public ICommand DataExportCommand { get; }
    public ICommand DataManagementCommand { get; }
    public ICommand MediaStreamCommand { get; }
    public ICommand GlassFurnaceCommand { get; }
    public ICommand SDSSettingsCommand { get; }
    public ICommand ReportManagementCommand { get; }
    public ICommand OnlineServerCommand { get; }
    public ICommand TCPSettingsCommand { get; }
    public ICommand OpcUASettingsCommand { get; }
    public ICommand ImportOldImageProSettingsCommand { get; }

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

    private DelegateCommand Command(Func<bool?> showDialog, Action accepted = null)
    {
        return new DelegateCommand(() => Show(showDialog, accepted));
    }

    /// <summary>
    /// Shows a dialog, runs accepted when it returns true, and logs and shows any error. Dialogs
    /// are shown in a new window each time, as their windows dispose their view models on closing.
    /// </summary>
    private void Show(Func<bool?> showDialog, Action accepted = null)
    {
        try
        {
            if (showDialog() == true)
            {
                accepted?.Invoke();
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error while opening a menu window", ex, nameof(Show));
            ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
        }
    }

    /// <summary>
    /// Saved views replace the custom views of the view service.
    /// </summary>
    private void OpenConfigureViewsWindow()
    {
        var viewModel = default(ConfigureViewsViewModel);
        Show(() => ConfigureViewsWindowDialog.ShowNewDialog(viewModel = new ConfigureViewsViewModel()), () =>
        {
            ServiceLocator.Current.GetInstance<ViewService>().UpdateCustomViews(viewModel.ConfiguredViews.ToList());
            ConfigurationChanged?.Invoke();
        });
    }

    /// <summary>
    /// An accepted password makes the chosen role the current user.
    /// </summary>
    private void OpenChangeUserWindow()
    {
        var viewModel = default(ChangeUserWindowViewModel);
        Show(() => ChangeUserWindowDialog.ShowNewDialog(viewModel = new ChangeUserWindowViewModel()),
            () => ru.CurrentUser = viewModel.SelectedUser);
    }

    /// <summary>
    /// Runs the layout configuration wizard; a finished wizard changes the configuration.
    /// </summary>
    public void OpenLayoutWizardWindow()
    {
        Show(() => LayoutConfigurationWizardDialog.ShowDialog(new LayoutConfigurationWizardViewModel()), () => ConfigurationChanged?.Invoke());
    }
}
