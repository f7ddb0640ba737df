/*
 * Hosts the view for one actuator: the constructor creates the view model for the configured
 * device and view id, gives it dialog services for settings and errors, and subscribes it to the
 * shared tag store so it receives tag updates. Double-clicking the scan chart turns the click into
 * a requested position, and disposal releases the subscription and then the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels;
using CommonServiceLocator;
using Telerik.Windows.Controls.ChartView;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ActuatorControl.xaml
    /// </summary>
    public partial class ActuatorControl : UserControl, IConfigurableView, IDisposable
    {
        private ActuatorControlViewModel _viewModel;
        private IDisposable _unsubscriber;
        private bool _disposed;
        public ActuatorControl(ViewConfiguration viewConfig)
        {
            this.Language =
                System.Windows.Markup.XmlLanguage.GetLanguage(
                    System.Globalization.CultureInfo.CurrentCulture.Name);
            InitializeComponent();

            this._viewModel = new ActuatorControlViewModel(viewConfig.DeviceName, viewConfig.ViewId);
            _viewModel.ActuatorSettingsDialog = new DialogService<ActuatorSettingsWindow>();
            _viewModel.ExceptionDialog = new DialogService<ExceptionWindow>();
            var tagStore = ServiceLocator.Current.GetInstance<Tags.TagStore>();
            _unsubscriber = tagStore.Subscribe(_viewModel);

            this.DataContext = _viewModel;
            this.ViewConfiguration = viewConfig;
        }

        public void ChangeDeviceName(string actuatorName)
        {
            // Only a real change is applied, keeping the stored configuration and the view model's
            // device name in step.
            if (actuatorName != this.ViewConfiguration.DeviceName)
            {
                this.ViewConfiguration.DeviceName = actuatorName;
                _viewModel.DeviceName = actuatorName;
            }
        }

        /// <summary>
        /// Reads the DataContext, so it returns null if that is no longer an
        /// ActuatorControlViewModel.
        /// </summary>
        internal ActuatorControlViewModel ViewModel { get => this.DataContext as ActuatorControlViewModel; }

        public ViewConfiguration ViewConfiguration { get; set; }

        private void CartesianChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this.ScanGraph);
            var point = this.ScanGraph.ConvertPointToData(p);
            if (point?.FirstValue is double)
            {
                // The pixel position is mapped into chart data units and its x value rounded to
                // one decimal, so a click at 12.347 requests 12.3; clicks that yield no numeric x
                // are ignored.
                var xvalue = Math.Round((double)point.FirstValue, 1);
                ViewModel.RequestedPosition = xvalue;
            }
        }

        public void UpdateControlSetting()
        {
            if (_viewModel != null)
            {
                _viewModel.UpdateControlSetting();
            }
        }

        public void Dispose()
        {
            // The flag makes repeated calls harmless; after disposal UpdateControlSetting does
            // nothing because the view model reference is cleared.
            if (!_disposed)
            {
                _disposed = true;
                if (_unsubscriber != null)
                {
                    _unsubscriber.Dispose();
                    _unsubscriber = null;
                }
                if (this._viewModel != null)
                {
                    this._viewModel.Dispose();
                    this._viewModel = null;
                }
            }
        }
    }
}
