/*
 * Dialog that, once loaded, closes itself with the result from its
 * SlagSettingsOpenSaveWindowViewModel's close request; that view model must be the DataContext
 * before Loaded fires.
 */
using DalneTec.UI.Wpf.ViewModels.SlagDetection;
using System.Windows;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.SlagDetection;

public partial class SlagSettingsOpenSaveWindow
{
    public SlagSettingsOpenSaveWindow()
    {
        InitializeComponent();
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }

    private void RadWindow_Loaded(object sender, RoutedEventArgs e)
    {
        if(DataContext is SlagSettingsOpenSaveWindowViewModel viewModel)
        {
            viewModel.CloseRequest += (obj, eventArgs) =>
            {
                // DialogResult is set before Close so the caller reads this value.
                this.DialogResult = eventArgs;
                this.Close();
            };
        }
    }
}
