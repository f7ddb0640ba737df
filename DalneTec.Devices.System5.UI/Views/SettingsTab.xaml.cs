/*
 * Code-behind for the settings tab, which lets the user work with a list of emissivity entries. It
 * creates its view model with an exception dialog service, and handlers read that view model
 * through ViewModel. Choosing an entry copies its emissivity values into the view model, with the
 * source field picked by instrument type and detector count. The buttons open an add dialog or XML
 * file dialogs, then hand the result to the view model to add, export, import or delete entries.
 */
namespace DalneTec.Devices.System5.UI.Views
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using DalneTec.Common;
  using DalneTec.Common.Enumerations;
  using DalneTec.Devices.System5.UI.Resources;
  using DalneTec.Devices.System5.UI.ViewModels;
  using DalneTec.UI.Wpf;
  using DalneTec.UI.Wpf.Views;
  using Microsoft.Win32;
  using Telerik.Windows.Controls;

  /// <summary>
  /// Interaction logic for SettingsTab.xaml
  /// </summary>
  public partial class SettingsTab : UserControl
  {
    public SettingsTab()
    {
      // Assigned before InitializeComponent, so the bindings created while the XAML loads already
      // find the view model.
      this.DataContext = new SettingsTabViewModel
                           {
                             ExceptionWindowDialog = new DalneTec.UI.Wpf.DialogService<ExceptionWindow>()
                           };

      InitializeComponent();
      // Binding conversions format numbers in the user's current culture rather than the default
      // en-US.
      Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }

    /// <summary>
    /// The handlers below dereference this without a null check, so the DataContext must still be a
    /// SettingsTabViewModel.
    /// </summary>
    internal SettingsTabViewModel ViewModel => DataContext as SettingsTabViewModel;

    private void radLbxFilteredEmissivityEntries_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // When the selection is cleared, only the delete button changes. The view model keeps the
      // emissivities it last received.
      if (this.radLbxFilteredEmissivityEntries.SelectedValue != null)
      {
        this.deleteEmissivityButton.IsEnabled = true;
        Emissivity selectedEmissivity = this.radLbxFilteredEmissivityEntries.SelectedValue as Emissivity;

        // InstrumentType must name a SpotInstruments member exactly, because Enum.Parse throws on
        // any other text.
        var selectedInstrument = (SpotInstruments)Enum.Parse(typeof(SpotInstruments), ViewModel.InstrumentType);

        // Multi-detector devices set two values. ThermaSpotTwinFMLT and ThermaSpotTwinFMS take the
        // second value from Emissivity3, and the other listed models take it from Emissivity2. An
        // instrument that is not listed leaves both values unchanged.
        if (ViewModel.IsMultiDetectorDevice)
        {
          switch (selectedInstrument)
          {
            case SpotInstruments.ThermaSpot:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity1;
              ViewModel.Emissivity2 = selectedEmissivity.Emissivity2;
              break;
            case SpotInstruments.ThermaSpotTwinFMHT:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity1;
              ViewModel.Emissivity2 = selectedEmissivity.Emissivity2;
              break;
            case SpotInstruments.ThermaSpotTwinFMLT:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity1;
              ViewModel.Emissivity2 = selectedEmissivity.Emissivity3;
              break;
            case SpotInstruments.ThermaSpotTwinFMS:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity1;
              ViewModel.Emissivity2 = selectedEmissivity.Emissivity3;
              break;
            case SpotInstruments.ThermaSpotMHTLT:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity1;
              ViewModel.Emissivity2 = selectedEmissivity.Emissivity2;
              break;
            case SpotInstruments.ThermaSpotMHTS:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity1;
              ViewModel.Emissivity2 = selectedEmissivity.Emissivity2;
              break;
          }
        }
        else
        {
          // Single-detector devices set only Emissivity1. The 1000 models read Emissivity3, while
          // the 100 models and ThermaSpotFMT read Emissivity1.
          switch (selectedInstrument)
          {
            case SpotInstruments.ThermaSpotS100:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity1;
              break;
            case SpotInstruments.ThermaSpotL100:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity1;
              break;
            case SpotInstruments.ThermaSpotM100:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity1;
              break;
            case SpotInstruments.ThermaSpotS1000:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity3;
              break;
            case SpotInstruments.ThermaSpotL1000:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity3;
              break;
            case SpotInstruments.ThermaSpotM1000:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity3;
              break;
            case SpotInstruments.ThermaSpotFMT:
              ViewModel.Emissivity1 = selectedEmissivity.Emissivity1;
              break;
          }
        }
      }
      else
      {
        this.deleteEmissivityButton.IsEnabled = false;
      }
    }

    private void NewEmissivityButton_Click(object sender, RoutedEventArgs e)
    {
      // ShowDialog blocks until the window closes, so the dialog's view model is read only after
      // the user has finished.
      RadWindow window = new RadWindow();
      AddEmissivityWindow windowContent = new AddEmissivityWindow();
      window.Content = windowContent;
      window.Header = System5Resources.EmissivityAddition;
      window.Height = 270;
      window.ResizeMode = ResizeMode.NoResize;
      window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
      window.Owner = this;
      window.ShowDialog();

      AddEmissivityWindowViewModel viewModel = windowContent.ViewModel;
      // Values are added only when the dialog's view model reports DialogResult true.
      if (viewModel.DialogResult)
      {
        ViewModel.AddNewEmissivity(viewModel.MaterialType, viewModel.Emissivity1Value, viewModel.Emissivity2Value, viewModel.MaterialName);
      }
    }

    private void ExportEmissivityButton_Click(object sender, RoutedEventArgs e)
    {
      SaveFileDialog save = new SaveFileDialog();
      save.FileName = string.Empty;
      save.DefaultExt = ".xml";
      save.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
      save.Filter = "XML documents (.xml)|*.xml";

      // A nullable result that is null or false means the user cancelled, and nothing is exported.
      bool? result = save.ShowDialog();
      if (result == true)
      {
        ViewModel.ExportEmissivityEntries(save.FileName);
      }
    }

    private void ImportEmissivityButton_Click(object sender, RoutedEventArgs e)
    {
      OpenFileDialog open = new OpenFileDialog();
      open.FileName = string.Empty;
      open.DefaultExt = ".xml";
      open.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
      open.Filter = "XML documents (.xml)|*.xml";
      bool? result = open.ShowDialog();

      if (result == true)
      {
        // Import failures are logged and shown in a message box with its cancel button hidden, so
        // they do not propagate out of the handler.
        try
        {
          ViewModel.ImportEmissivityEntries(open.FileName);
        }
        catch (Exception ex)
        {
          ErrorLogService.Error(GetType(), "Error importing emissivity", ex, nameof(ImportEmissivityButton_Click));
          RadMessageBox rdmBox = new RadMessageBox();
          rdmBox.Owner = this;
          rdmBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
          rdmBox.CancelButtonVisibility = Visibility.Collapsed;
          rdmBox.DisplayDialog("XML  " + System5Resources.Error);
        }
      }
    }

    private void DeleteEmissivityButton_Click(object sender, RoutedEventArgs e)
    {
      // Nothing happens when no entry is selected.
      if (this.radLbxFilteredEmissivityEntries.SelectedValue != null)
      {
        Emissivity selectedEmissivity = this.radLbxFilteredEmissivityEntries.SelectedValue as Emissivity;
        ViewModel.DeleteEmissivity(selectedEmissivity);
      }
    }
  }
}
