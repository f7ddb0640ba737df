namespace DalneTec.Devices.System5.UI.Views
{
  using System.Windows;
  using System.Windows.Controls;
  using DalneTec.Devices.System5.UI.ViewModels;

  /// <summary>
  /// Interaction logic for AddEmissivityWindow.xaml
  /// </summary>
  public partial class AddEmissivityWindow : UserControl
  {
    public AddEmissivityWindow()
    {
      this.DataContext = new AddEmissivityWindowViewModel();

      InitializeComponent();
      // The emissivities are typed in the current culture's number format, as on the settings tab.
      Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }

    internal AddEmissivityWindowViewModel ViewModel => DataContext as AddEmissivityWindowViewModel;

    /// <summary>
    /// Accepts the entry and closes the dialog; the settings tab adds it once ShowDialog returns.
    /// </summary>
    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
      ViewModel.DialogResult = true;
      Window.GetWindow(this).Close();
    }
  }
}
