/*
 * Shows a map display for the device named in the view configuration, through a view model created
 * from that device name and used as the data context. Dispose runs once, guarded by a flag,
 * releasing the stored unsubscriber if one is set and then the view model, clearing each
 * reference. UpdateControlSetting does nothing.
 */
using System;
using System.Windows.Controls;

using DalneTec.UI.Wpf.ViewModels.WCA;

using DalneTec.Common;
using DalneTec.Common.Settings;

namespace DalneTec.UI.Wpf.Views.WCA;

public partial class MapDisplayControl : UserControl, IConfigurableView, IDisposable
{
    private IDisposable _unsubscriber;
    private bool _disposed;
    private MapDisplayControlViewModel _viewModel;
        
    public MapDisplayControl(ViewConfiguration viewConfig)
    {
        InitializeComponent();

        ViewConfiguration = viewConfig;

        _viewModel = new(viewConfig.DeviceName);
        base.DataContext = _viewModel;
    }

    #region Implementation of IConfigurableView
    public ViewConfiguration ViewConfiguration { get; set; }
    #endregion Implementation of IConfigurableView

    #region Implementation of IDisposable
    public void Dispose()
    {
        if (!_disposed)
        {
            // Set before releasing anything so a repeated call does no further work.
            _disposed = true;

            if (_unsubscriber != null)
            {
                _unsubscriber.Dispose();
                _unsubscriber = null;
            }

            if (_viewModel != null)
            {
                _viewModel.Dispose();
                _viewModel = null;
            }
        }
    }
    #endregion Implementation of IDisposable

    #region Implementation of IView
    public void UpdateControlSetting()
    {
    }
    #endregion Implementation of IView
}
