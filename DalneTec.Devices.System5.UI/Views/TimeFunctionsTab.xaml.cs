namespace DalneTec.Devices.System5.UI.Views
{
  using System.Windows;
  using System.Windows.Controls;
  using DalneTec.Devices.System5.UI.Resources;
  using DalneTec.Devices.System5.UI.ViewModels;
  using DalneTec.UI.Wpf;
  using DalneTec.UI.Wpf.Views;
  using Telerik.Windows.Controls;

  /// <summary>
  /// Interaction logic for TimeFunctionsTab.xaml
  /// </summary>
  public partial class TimeFunctionsTab : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TimeFunctionsTab"/> class.
    /// </summary>
    public TimeFunctionsTab()
    {
      // Same setup as the settings tab: a fresh view model per instance with its exception dialog
      // service.
      this.DataContext = new TimeFunctionsTabViewModel
                           {
                             ExceptionWindowDialog = new DalneTec.UI.Wpf.DialogService<ExceptionWindow>()
                           };
      InitializeComponent();
      // Lets number bindings on this tab use the user's culture rather than the WPF en-US default.
      Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }

    /// <summary>
    /// Gets the view model.
    /// </summary>
    /// <value>The view model.</value>
    internal TimeFunctionsTabViewModel ViewModel => DataContext as TimeFunctionsTabViewModel;
  }
}
