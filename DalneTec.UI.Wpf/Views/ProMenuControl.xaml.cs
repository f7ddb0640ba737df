/*
 * Hosts the pro menu and, once a view model is assigned, makes it the data context and hands it
 * one dialog service for each settings, configuration and information window the menu can reach.
 * Which service a menu action uses is decided in the view model. The view model is not created
 * here, so ViewModel must be set before the menu can open any of these windows.
 */
using System.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.Views.SlagDetection;

namespace DalneTec.UI.Wpf.Views;
/// <summary>
/// Interaction logic for ProMenuControl.xaml
/// </summary>
public partial class ProMenuControl : UserControl
{
    /// <summary>
    /// Null until ViewModel is first set; neither constructor creates one.
    /// </summary>
    ProMenuControlViewModel _viewModel;

    public ProMenuControl()
    {
        InitializeComponent();

        // Setting the WPF language from the current culture makes bindings in the XAML format
        // numbers and dates with the user's regional settings instead of the default en-US.
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }


    /// <summary>
    /// The setter dereferences the value to attach the services, so it must not be given null. Each
    /// set creates new service instances, replacing any the view model already held.
    /// </summary>
    public ProMenuControlViewModel ViewModel
    {
        get => _viewModel;
        set
        {
            _viewModel = value;
            DataContext = _viewModel;
            // One service per window, typed by the window class it handles.
            _viewModel.BrowseDevicesWindowDialog = new DialogService<BrowseDevicesWindow>();
            _viewModel.ConfigureModulesWindowDialog = new DialogService<IOManager.ConfigureModulesWindow>();
            _viewModel.ConfigureModbusWindowDialog = new DialogService<IOManager.ConfigureModbusWindow>();
            _viewModel.ConfigurePairsWindowDialog = new DialogService<IOManager.ConfigurePairsWindow>();
            _viewModel.ConfigureViewsWindowDialog = new DialogService<ConfigureViewsWindow>();
            _viewModel.LayoutConfigurationWizardDialog = new DialogService<LayoutConfigurationWizard>();
            _viewModel.PasswordConfigurationWindowDialog = new DialogService<PasswordManagementWindow>();
            _viewModel.DisplaySettingsWindowDialog = new DialogService<DisplaySettingsWindow>();
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            _viewModel.DataloggingWindowDialog = new DialogService<LogConfigurationWindow>();
            _viewModel.TriggerWindowDialog = new DialogService<TriggerConfigurationWindow>();
            _viewModel.LicenseManagerWindowDialog = new DialogService<LicenseManagerWindow>();
            _viewModel.AboutWindowDialog = new DialogService<AboutWindow>();
            _viewModel.DataExportWizardDialog = new DialogService<DataExportWizard>();
            _viewModel.ChangeUserWindowDialog = new DialogService<ChangeUserWindow>();
            _viewModel.DatabaseManagementWindowDialog = new DialogService<DataManagementWindow>();
            _viewModel.MediaStreamSettingsDialog = new DialogService<MediaStreamSettingsWindow>();
            _viewModel.GlassFurnaceSettingsDialog = new DialogService<Glass.GlassFurnaceConfigurationWindow>();
            _viewModel.SDSSettingsDialog = new DialogService<SlagSettingsWindowView>();
            _viewModel.BackgroundRecordingDialog = new DialogService<VideoRecordingConfigurationWindow>();
            _viewModel.ProgressWindowDialog = new DialogService<ProgressReportingWindow>();
            _viewModel.ReportManagementWindowDialog = new DialogService<ReportManagementWindow>();
            _viewModel.UserDataConfigurationWindowDialog = new DialogService<UserDataConfiguration>();
            _viewModel.OnlineServerConfigurationWindowDialog = new DialogService<OnlineServerConfigurationWindow>();
            _viewModel.TCPSettingsWindowDialog = new DialogService<TCPSettingsWindow>();
            _viewModel.OpcUASettingsWindowDialog = new DialogService<OPC.OpcUASettingsWindow>();
            _viewModel.ImportOldImageProSettingsDialog = new DialogService<ImportOldImageProSettings>();
        }
    } 
}
