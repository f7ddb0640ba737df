/*
 * Code-behind for the ROI group dialog. On load, it lets the view model close the window and loads
 * the available ROIs. The OK and Cancel buttons set the dialog result and close it.
 */
using DalneTec.UI.Wpf.ViewModels;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for RoiGroupWindow.xaml
/// </summary>
public partial class RoiGroupWindow
{
   public RoiGroupWindow()
   {
      this.InitializeComponent();
      this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
   }

   private void RadWindow_Loaded(object sender, RoutedEventArgs e)
   {
      if (this.DataContext is RoiGroupWindowViewModel viewModel)
      {
         // The view model's close request passes its argument straight through as the dialog
         // result, so callers see the value it chose.
         viewModel.CloseRequest += (obj, eventArgs) =>
         {
            this.DialogResult = eventArgs;
            this.Close();
         };
         viewModel.LoadAvailableRois();
      }
   }

   private void OkButton_Click(object sender, RoutedEventArgs e)
   {
      // The dialog closes with a true result only when CheckForErrors reports nothing, so the user
      // can correct any input while the window stays open.
      if (this.DataContext is RoiGroupWindowViewModel viewModel && !viewModel.CheckForErrors())
      {
         this.DialogResult = true;
         this.Close();
      }
   }

   private void CancelButton_Click(object sender, RoutedEventArgs e)
   {
      // Cancel closes with a false result and does not check for errors.
      this.DialogResult = false;
      this.Close();
   }
}
