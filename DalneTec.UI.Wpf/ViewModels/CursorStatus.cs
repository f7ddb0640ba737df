/*
 * Holds cursor position and temperature text for display binding.
 */
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels
{
  public sealed class CursorStatus : BindableBase
  {
    public string X { get; set; }
    
    public string Y { get; set; }
    public string Temperature { get; set; }

    /// <summary>
    /// Plain setters notify nothing, so assign all three values and then call this once.
    /// </summary>
    public void RaisePropertyChanged()
    {
      RaisePropertyChanged(nameof(X));
      RaisePropertyChanged(nameof(Y));
      RaisePropertyChanged(nameof(Temperature));
    }
  }
}
