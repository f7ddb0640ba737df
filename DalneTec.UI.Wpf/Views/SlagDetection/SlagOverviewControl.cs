using System.Windows.Controls;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Processors.Applications.SlagDetection;
using DalneTec.UI.Wpf.ViewModels.SlagDetection;

namespace DalneTec.UI.Wpf.Views.SlagDetection
{
    /// <summary>
    /// The slag detection view of one device (the player "SDSPlayer" or a live camera): its overview view model
    /// shows the results of a slag detection processor made for the device.
    /// </summary>
    public class SlagOverviewControl : UserControl, IConfigurableView
    {
        private readonly SlagDetectionProcessorNew _slagProcessor;
        private readonly SlagOverviewControlViewModel _viewModel;

        public SlagOverviewControl(ViewConfiguration viewConfiguration, bool isPlayer)
        {
            ViewConfiguration = viewConfiguration;
            _slagProcessor = new SlagDetectionProcessorNew(viewConfiguration.DeviceName);
            _viewModel = new SlagOverviewControlViewModel(viewConfiguration, _slagProcessor);
            DataContext = _viewModel;
        }

        public ViewConfiguration ViewConfiguration { get; set; }

        public void UpdateControlSetting()
        {
            _viewModel.UpdateControlSetting();
        }

        public void Dispose()
        {
            _viewModel.Dispose();
            _slagProcessor.Dispose();
        }
    }
}
