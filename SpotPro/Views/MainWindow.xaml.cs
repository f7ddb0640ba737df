/*
 * Main shell window. The constructor binds the view model and hooks window messages once a handle
 * exists. ServicesRegistered, called by the bootstrapper before Show, wires up settings, the menu,
 * help and the docking layout. The current user role sets the title, resizing, panes and whether
 * closing is allowed, and is reapplied when the CurrentUser setting changes. On load the window
 * restores its placement, silences help script errors and builds a layout when none is saved; on
 * close it saves its placement, settings and layout.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.Views;
using Unity;
using Prism.Regions;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using System.Windows.Interop;
using UserRole = DalneTec.Common.Enumerations.UserRole;

namespace SpotPro.Views
{
    public partial class MainWindow : Window
    {
        IUnityContainer _container;
        IRegionManager _regionManager;
        MainWindowViewModel _viewModel = new MainWindowViewModel();
        /// <summary>
        /// Null until ServicesRegistered runs, so the handlers that read it assume that call came
        /// first.
        /// </summary>
        SettingsBase _settings;

        public MainWindow(IUnityContainer container, IRegionManager regionManager)
        {
            InitializeComponent();
            _container = container;
            _regionManager = regionManager;
            // The window handle only exists from SourceInitialized onward, so the hook is added
            // there.
            SourceInitialized += new EventHandler(win_SourceInitialized);
            DataContext = _viewModel;
            // Uses the culture App set at startup, so values in this window format to match it.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private void SettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Only a change to the CurrentUser setting reapplies the role rules; other setting
            // changes are ignored.
            if(e.SettingName == "CurrentUser")
            {
                LoadCurrentUserSettings();
            }
        }


        private void win_SourceInitialized(object sender, System.EventArgs e)
        {
            System.IntPtr handle = (new WindowInteropHelper(this)).Handle;
            // Every window message for this window passes through MonitorInfForWindow.WindowProc.
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(MonitorInfForWindow.WindowProc));
        }

        private void _viewModel_HelpOpened(object sender, System.EventArgs e)
        {
            HelpPane.IsHidden = false;
        }

        internal void ServicesRegistered()
        {
            // Resolves the container's Settings(true) instance, not the one App keeps.
            _settings = _container.Resolve<SettingsBase>();
            _viewModel.Settings = _settings;

            MenuControl.ViewModel = new ProMenuControlViewModel();
            MenuControl.ViewModel.MessageBoxRequest += (s, e) =>
            {
                ShowMessageBox(e);
            };
            MenuControl.ViewModel.HelpOpened += _viewModel_HelpOpened;
            MenuControl.ViewModel.ConfigurationChanged += ViewModel_ConfigurationChanged;
            HelpBrowser.Source = new Uri(MenuControl.ViewModel.HelpPath);

            SettingChangedEventManager.AddHandler(_settings, SettingChanged);

            // The layout is loaded before the role is applied, so DisablePanes acts on the panes
            // that were loaded.
            DockingControl.LoadLayout();
            LoadCurrentUserSettings();
        }

        private void LoadCurrentUserSettings()
        {
            Title = _settings.ProductCode.ToFriendlyString() + " (" + _settings.CurrentUser.ToLocalisedString() + ")";

            // Engineer: CloseWindow is set, the size is fixed and panes are disabled, and
            // OnClosing refuses to close; other roles reverse all three.
            if (_settings.CurrentUser == UserRole.Engineer)
            {
                _viewModel.CloseWindow = true;
                ResizeMode = ResizeMode.NoResize;
                DockingControl.DisablePanes();
            }
            else
            {
                _viewModel.CloseWindow = false;
                ResizeMode = ResizeMode.CanResize;
                DockingControl.EnablePanes();
            }

        }

        private void ViewModel_ConfigurationChanged()
        {
            // The layout and placement are saved before the device settings update is forced.
            SaveSystemConfigurationLayout();

            _settings.DeviceSettings = _settings.DeviceSettings; //Force a device settings update
        }

        private void SaveSystemConfigurationLayout()
        {
            // Captures this window's current placement for saving.
            _settings.DisplaySettings.WindowPlacement = new DalneTec.Common.WindowPlacement(this);

            if (_settings != null)
            {
                _settings.DisplaySettings = _settings.DisplaySettings; //Force a write to the registry
                _settings.DataManagementSettings = _settings.DataManagementSettings; //Force a write to the registry
                _settings.WriteDatabaseSettingsToRegistry();
            }

            // The docking layout is saved after the settings writes.
            DockingControl.SaveLayout();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // For an Engineer, closing is cancelled and nothing is saved.
            if (_settings.CurrentUser == UserRole.Engineer)
            {
                e.Cancel = true;
                return;
            }

            SaveSystemConfigurationLayout();

            // Runs after the layout is saved and closes any alerts the view service has open.
            _container.Resolve<ViewService>().CloseAllAlerts();
        }


        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Null when no placement is saved, and the window then keeps its XAML position.
            _settings.DisplaySettings.WindowPlacement?.SetWindowLocation(this);

            //Disable script errors the ugly way
            var activeX = HelpBrowser.GetType().InvokeMember("ActiveXInstance",
                             System.Reflection.BindingFlags.Instance |
                             System.Reflection.BindingFlags.NonPublic |
                             System.Reflection.BindingFlags.GetProperty, null, HelpBrowser, new object[] { });
            // Setting Silent on the browser's ActiveX object, reached by reflection on a
            // non-public property, suppresses script error dialogs in the help pane.
            activeX.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, activeX, new object[] { true }); 

            // An empty saved layout leads to an automatic layout built from the discovered
            // devices.
            if (string.IsNullOrEmpty(_settings.ViewSettings.LayoutConfiguration))
            {
                await AutoLayout();
            }

        }

        private async Task AutoLayout()
        {
            SetupBusyIndicator.IsBusy = true;
            // The await resumes on the UI thread because Window_Loaded started there, so the
            // Invoke below runs directly.
            var views = await SetupManager.RunLayout();

            ViewService viewService = _container.Resolve<ViewService>();
            this.Dispatcher.Invoke(() =>
            {
                try
                {

                    // RunLayout returns an empty list both when no devices are found and on error,
                    // and either case opens the wizard.
                    if (views.Any())
                    {
                        viewService.UpdateViews(views);
                    }
                    else
                    {
                        MenuControl.ViewModel.OpenLayoutWizardWindow();
                    }

                    // Runs in both branches, and the finally always clears the busy indicator.
                    DockingControl.ShowFirstPane();
                }
                catch (Exception e)
                {
                    ErrorLogService.Error(this.GetType(), "Error setting up views", e, "AutoLayout");
                }
                finally
                {
                    SetupBusyIndicator.IsBusy = false;
                }


            }                                       );
        }

        private void ShowMessageBox(string message)
        {
            RadMessageBox messageBox = new RadMessageBox();
            messageBox.Owner = this;
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Only the OK button is shown.
            messageBox.CancelButtonVisibility = System.Windows.Visibility.Collapsed;
            messageBox.DisplayDialog(message);
        }
    }
}
