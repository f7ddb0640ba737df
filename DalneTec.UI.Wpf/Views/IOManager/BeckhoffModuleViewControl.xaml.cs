/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout; it holds no
 * other logic.
 */
using System.Windows;
using System.Windows.Controls;
using DalneTec.Devices.IOModules;
using DalneTec.UI.Wpf.ViewModels.IOManager;

namespace DalneTec.UI.Wpf.Views.IOManager;

public partial class BeckhoffModuleViewControl : UserControl
{
    #region Constructors

    public BeckhoffModuleViewControl()
    {
        InitializeComponent();
    }
    #endregion
}
