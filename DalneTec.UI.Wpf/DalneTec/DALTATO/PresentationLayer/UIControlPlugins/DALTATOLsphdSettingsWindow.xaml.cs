/*
 * Hosts the settings UI bound to a view model; the ViewModel setter must run before Send or a tab
 * load, because those handlers use it directly.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    public partial class DALTATOLsphdSettingsWindow : RadWindow
    {
        private DALTATOLsphdDisplayControlViewModel _viewModel;
        public DALTATOLsphdDisplayControlViewModel ViewModel
        {
            set
            {
                _viewModel = value;
                // Assigning DataContext here makes the XAML bindings follow whichever view model
                // is set.
                this.DataContext = _viewModel;
            }
            get
            {
                return _viewModel;
            }
        }

        public DALTATOLsphdSettingsWindow()
        {
            // Formats bound values with the current culture rather than the WPF default language.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if(!string.IsNullOrWhiteSpace(_viewModel.Command))
            {
                // The key is the device id plus "_Command"; device "7" gives "7_Command".
                _viewModel.SetValues(
                    string.Format("{0}_Command", _viewModel.DeviceId),
                    _viewModel.Command);
            }
        }

        private void RadTabItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears the command and its response each time a tab item loads.
            _viewModel.Command = null;
            _viewModel.CommandResponse = null;
        }
    }
}
