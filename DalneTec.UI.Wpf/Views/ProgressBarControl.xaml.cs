/*
 * Configurable view that shows a slag progress bar bound to a view model created for the
 * configured view id. The control owns that view model and disposes it.
 */
using System.Windows.Controls;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels.SlagDetection;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for ProgressBarControl.xaml
/// </summary>
public partial class ProgressBarControl : UserControl, IConfigurableView, IDisposable
{
    private bool _disposed = false;
    private SlagProgressBarControlViewModel _viewModel;

    public ViewConfiguration? ViewConfiguration { get; set; }

    /// <summary>
    /// Leaves the view model and ViewConfiguration null, so there is no data context and Dispose
    /// has nothing to release.
    /// </summary>
    public ProgressBarControl()
    {
        InitializeComponent();
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }

    public ProgressBarControl(ViewConfiguration viewConfig)
    {
        InitializeComponent();
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        _viewModel = new SlagProgressBarControlViewModel(viewConfig.ViewId);
        DataContext = _viewModel;
        this.ViewConfiguration = viewConfig;
    }


    public void UpdateControlSetting()
    {
        // Nothing to do here
    }

    public void Dispose()
    {
        // The flag turns repeated Dispose calls into no-ops, and the null check covers controls
        // built with the parameterless constructor.
        if (!_disposed)
        {
            _disposed = true;
            if (_viewModel != null)
            {
                _viewModel.Dispose();
                _viewModel = null;
            }
        }
    }
}
