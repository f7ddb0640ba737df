/*
 * Hosts the System5 overview view. The constructor builds a System5OverviewControlViewModel from
 * the given ViewConfiguration and subscribes it to the TagStore resolved from the service locator.
 * It also gives the view model dialog services for the exception, image and settings windows and
 * makes it the DataContext. The other members pass device settings through to that view model, and
 * Dispose releases both the subscription and the view model.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using DalneTec.UI.Wpf.ViewModels;


namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for System5OverviewControl.xaml
    /// </summary>
    public partial class System5OverviewControl : UserControl, IConfigurableView, IDisposable
    {
        private System5OverviewControlViewModel _viewModel;
        private bool _disposed;
        private IDisposable _unsubscriber;
        public ViewConfiguration ViewConfiguration { get; set; }

        public System5OverviewControl(ViewConfiguration viewConfig)
        {
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            InitializeComponent();
            
            ViewConfiguration = viewConfig;
            _viewModel = new System5OverviewControlViewModel(viewConfig);

            // The returned IDisposable is kept so that Dispose can end the subscription.
            _unsubscriber = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>().Subscribe(_viewModel);

            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            _viewModel.System5ImageDialog = new DialogService<System5ImageWindow>();
            _viewModel.System5SettingsDialog = new DialogService<System5SettingsWindow>();
            DataContext = _viewModel;
        }

        public bool IsLmgDevice
        {
            get
            {
                return _viewModel.IsLmgDevice;
            }
            set { _viewModel.IsLmgDevice = value;
            }
        }

        public void ChangeDeviceName(string deviceName)
        {
            // The ViewConfiguration and the view model are updated together, and only when the
            // name actually changes, which keeps the two in step.
            if (deviceName != ViewConfiguration.DeviceName)
            {
                ViewConfiguration.DeviceName = deviceName;
                _viewModel.DeviceName = deviceName;
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                // The subscription ends before the view model is disposed, so the view model is
                // detached from the TagStore first. After Dispose, UpdateControlSetting does
                // nothing.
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

        public void UpdateControlSetting()
        {
            _viewModel?.UpdateControlSetting();
        }
    }
}
