/*
 * WPF user control whose XAML binds to a view model built from the view configuration passed to
 * its constructor, which the control also keeps.
 */
using System;
using System.Windows.Controls;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels.SpotPlus;
using DalneTec.Common;

namespace DalneTec.UI.Wpf.Views.SpotPlus;

/// <summary>
/// Interaction logic for SpotPlusImageControl.xaml
/// </summary>
public partial class SpotPlusImageControl : UserControl, IConfigurableView
{
    public SpotPlusImageControl(ViewConfiguration config)
    {
        InitializeComponent();

        ViewConfiguration = config;
        
        DataContext = new SpotPlusImageControlVm(config);
    }
    
    public ViewConfiguration ViewConfiguration { get; set; }
    
    /// <summary>
    /// Disposes the data context only when it implements IDisposable; otherwise nothing happens.
    /// </summary>
    public void Dispose()
    {
        (DataContext as IDisposable)?.Dispose();

    }

    public void UpdateControlSetting()
    {
    }
}
