using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels.Glass;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views.Glass
{
  /// <summary>
  /// Interaction logic for WallMeasurementChartControl.xaml
  /// </summary>
  public partial class WallMeasurementChartControl : UserControl, IConfigurableView, IDisposable
  {
    private WallMeasurementChartControlViewModel _viewModel = null;
    private bool _disposed = false;
    private bool _initialised = false;

    /// <summary>
    /// Default Constructor
    /// </summary>
    /// <param name="viewConfiguration">Current view configuration</param>
    public WallMeasurementChartControl (ViewConfiguration viewConfiguration)
    {
      InitializeComponent();
      ViewConfiguration = viewConfiguration;
      Loaded += WallMeasurementChartControl_Loaded;
    }

    /// <summary>
    /// The handler can run on every load; the view model is created only once, on the first load
    /// with a non-zero width, and later loads only notify it.
    /// </summary>
    private void WallMeasurementChartControl_Loaded (object sender, RoutedEventArgs e)
    {
      /*
         * We need to delay initialisation of the view model until here so that
         * it can be informed of the actual width of the chart
         */
      if (ActualWidth <= 0)
      {
        // A load before layout has sized the control is ignored, so initialisation waits for a
        // later Loaded event with a real width.
        return;
      }

      if (!_initialised)
      {
        _viewModel = new WallMeasurementChartControlViewModel (ViewConfiguration.ViewId);
        DataContext = _viewModel;
        _initialised = true;
      }

      _viewModel.OnViewLoaded();
    }

    /// <summary>
    /// Gets the View model
    /// </summary>
    public WallMeasurementChartControlViewModel ViewModel
    {
      get
      {
        return _viewModel;
      }
    }

    /// <summary>
    /// Gets or sets the current view configuration
    /// </summary>
    public ViewConfiguration ViewConfiguration
    { get; set; }

    /// <summary>
    /// Updates the View control settings on the current view
    /// </summary>
    public void UpdateControlSetting()
    {
      // Does nothing until the control has been loaded with a non-zero width.
      _viewModel?.UpdateControlSetting();
    }

    /// <summary>
    /// Only the first call does work; the Loaded handler is unhooked only when a view model had
    /// been created.
    /// </summary>
    public void Dispose()
    {
      if (!_disposed)
      {
        _disposed = true;
        if (_viewModel != null)
        {
          _viewModel.Dispose();
          _viewModel = null;
          Loaded -= WallMeasurementChartControl_Loaded;
        }
      }
    }
  }
}
