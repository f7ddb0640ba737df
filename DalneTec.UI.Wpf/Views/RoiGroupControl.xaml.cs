/*
 * Code-behind for the ROI group user control: it builds the XAML-defined UI and applies the user's
 * current culture.
 */
using DalneTec.Processors;
using DalneTec.UI.Wpf.ViewModels;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for RoiGroupControl.xaml
/// </summary>
public partial class RoiGroupControl : UserControl
{
   public RoiGroupControl()
   {
      this.InitializeComponent();
      // Bindings in this control format numbers and dates by the current culture rather than WPF's
      // default language.
      this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
   }
}
