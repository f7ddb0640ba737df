/*
 * Dialog whose ROIFunctionConfigurationItem is supplied as its DataContext from outside. The
 * item's close request is subscribed on Loaded and unsubscribed on Unloaded through the stored
 * reference, so the same instance is detached even if the DataContext changed in between.
 */
using System.Windows;
using DalneTec.UI.Wpf.ViewModels.ROIFunctions;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.ROIFunctions;

public partial class ROIFunctionItemsConfiguration
{
    /// <summary>
    /// Null until Loaded finds an item in the DataContext, and null again after Unloaded.
    /// </summary>
    private ROIFunctionConfigurationItem? _rOIFunctionConfigurationItem;
    public ROIFunctionItemsConfiguration()
    {
        InitializeComponent();
    }

    #region === Events ===
    
    private void OnCloseRequest(object sender, bool e)
    {
        this.DialogResult = e;
        this.Close();
    }

    private void RadWindow_Loaded(object sender, RoutedEventArgs e)
    {
        _rOIFunctionConfigurationItem = DataContext as ROIFunctionConfigurationItem;
        if (_rOIFunctionConfigurationItem != null)
        {
            _rOIFunctionConfigurationItem.CloseRequest += OnCloseRequest;
        }
    }

    private void RadWindow_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_rOIFunctionConfigurationItem != null)
        {
            _rOIFunctionConfigurationItem.CloseRequest -= OnCloseRequest;
            _rOIFunctionConfigurationItem = null;
        }
    }
    
    #endregion
}
