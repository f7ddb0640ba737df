/*
 * Code-behind for the ROI settings dialog. It builds the XAML-defined window and applies the
 * current culture for formatting. Once loaded, it lets its view model close the window.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.Common;
using DalneTec.Processors;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for RoiSettingsWindow.xaml
/// </summary>
public partial class RoiSettingsWindow
{
   public RoiSettingsWindow()
   {
      this.InitializeComponent();
      this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
   }

   private void RadWindow_Loaded(object sender, RoutedEventArgs e)
   {
      if (this.DataContext is RoiSettingsWindowViewModel viewModel)
      {
         // The subscription happens only if the DataContext is a RoiSettingsWindowViewModel when
         // the window loads; otherwise the view model has no way to close it.
         viewModel.CloseRequest += (obj, eventArgs) =>
         {
            this.DialogResult = eventArgs;
            this.Close();
         };
      }
   }
}
