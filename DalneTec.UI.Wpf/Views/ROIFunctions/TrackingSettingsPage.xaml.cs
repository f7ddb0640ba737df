/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout; it adds no
 * event handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DalneTec.UI.Wpf.ViewModels.ROIFunctions;


namespace DalneTec.UI.Wpf.Views.ROIFunctions;

public partial class TrackingSettingsPage : UserControl
{
    public TrackingSettingsPage()
    {
        InitializeComponent();
    }
}
