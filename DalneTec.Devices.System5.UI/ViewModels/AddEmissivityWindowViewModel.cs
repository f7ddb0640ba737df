/*
 * Holds what the user enters in the add-emissivity dialog: a material name, a material type and
 * two emissivity numbers. Each setter stores its value and then raises a change notification under
 * its own property name, so bound controls refresh. SettingsTab reads these values once the dialog
 * has closed.
 */
namespace DalneTec.Devices.System5.UI.ViewModels
{
  using Prism.Mvvm;

  /// <summary>
  /// Define class AddEmissivityWindowViewModel.
  /// </summary>
  internal class AddEmissivityWindowViewModel : BindableBase
  {
    private string _materialName;
    private string _materialType;
    private double _emissivity1Value;
    private double _emissivity2Value;

    public string MaterialName
    {
      get
      {
        return _materialName;
      }

      set
      {
        _materialName = value;
        RaisePropertyChanged("MaterialName");
      }
    }

    public string MaterialType
    {
      get
      {
        return _materialType;
      }

      set
      {
        _materialType = value;
        RaisePropertyChanged("MaterialType");
      }
    }

    public double Emissivity1Value
    {
      get
      {
        return _emissivity1Value;
      }

      set
      {
        _emissivity1Value = value;
        RaisePropertyChanged("Emissivity1Value");
      }
    }

    public double Emissivity2Value
    {
      get
      {
        return _emissivity2Value;
      }

      set
      {
        _emissivity2Value = value;
        RaisePropertyChanged("Emissivity2Value");
      }
    }

    /// <summary>
    /// Raises no change notification. While it stays false, its default, SettingsTab discards the
    /// entered values.
    /// </summary>
    public bool DialogResult { get; set; }
  }
}
