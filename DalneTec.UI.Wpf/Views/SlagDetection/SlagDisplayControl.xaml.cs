/*
 * Hosts the slag display view: the constructor builds a SlagDisplayControlViewModel for the given
 * device name and live flag and makes it the DataContext, so XAML bindings resolve against it,
 * while ChangeDeviceName forwards device switches to that same view model.
 */
using DalneTec.UI.Wpf.ViewModels.SlagDetection;
using System.Windows;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.SlagDetection
{
    /// <summary>
    /// Interaction logic for SlagDisplayControl.xaml
    /// </summary>
    public partial class SlagDisplayControl : UserControl
    {

        #region private variable

        /// <summary>
        /// view model is backbone of the view
        /// </summary>
        private SlagDisplayControlViewModel _viewModel;

        #endregion

        #region constructor

        public SlagDisplayControl(string deviceName, bool isLive)
        {
            InitializeComponent();
            // Formats bound numbers and dates with the current culture instead of the WPF default
            // of en-US.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

            _viewModel = new SlagDisplayControlViewModel(deviceName, isLive);

            this.DataContext = _viewModel;
        }

        #endregion

        #region public properties

        public SlagDisplayControlViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }
        #endregion



        #region public method

        public void ChangeDeviceName(string deviceName)
        {
            // Passing the current name again is ignored, so UpdateDevice runs only on an actual
            // change.
            if (deviceName != _viewModel.DeviceName)
            {
                _viewModel.UpdateDevice(deviceName);
            }
        }

        #endregion


    }
}
