/*
 * Window listing the zone and alarm entries that the view model holds as one string. On Loaded
 * that string is parsed into a collection, and the collection's default view is filtered to
 * visible entries; OK writes the collection back as a string, while Cancel leaves the string
 * untouched. Add creates an entry and opens the wizard modally on the same view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using System.Windows.Data;
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// Interaction logic for DALTATOZonesAndAlarmsConfiguration.xaml
    /// </summary>
    public partial class DALTATOZonesAndAlarmsConfiguration : RadWindow
    {
        private DALTATOLsphdDisplayControlViewModel _viewModel;

        public DALTATOZonesAndAlarmsConfiguration()
        {
            this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            InitializeComponent();
        }

        public DALTATOLsphdDisplayControlViewModel ViewModel
        {
            get { return this._viewModel; }
            set { this._viewModel = value; this.DataContext = _viewModel; }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var wizard = new DALTATOZonesAndAlarmsConfigWizard();
            // The entry is created and the view model assigned before ShowDialog, which blocks
            // until the wizard closes.
            _viewModel.CreateZonesAndAlarmsConfiguration();
            wizard.ViewModel = _viewModel;
            wizard.ShowDialog();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.RemoveZonesAndAlarmsConfiguration();
            _viewModel.ZonesAndAlarmCollectionView.Refresh();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ZonesAndAlarmsConfiguration = ((ZoneAndAlarmConfigurationList)(object)_viewModel.ZonesAndAlarmsConfigCollection).ToString();
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.ZonesAndAlarmsConfigCollection = ZoneAndAlarmConfigurationList.FromString(_viewModel.ZonesAndAlarmsConfiguration);
            // GetDefaultView returns the view shared for this collection, so the wizard's Refresh
            // acts on this same filtered view.
            _viewModel.ZonesAndAlarmCollectionView = CollectionViewSource.GetDefaultView(_viewModel.ZonesAndAlarmsConfigCollection);
            // Every item must be a DALTATOZonesAndAlarmsConfig; entries with IsVisible false stay
            // in the collection but are hidden.
            _viewModel.ZonesAndAlarmCollectionView.Filter = ex => (ex as DALTATOZonesAndAlarmsConfig).IsVisible;
        }
    }
}
