/*
 * Tab-by-tab wizard window for one zone and alarm entry, bound to the shared display view model.
 * Only the current tab is kept enabled: Previous and Next disable it, move the index by one and
 * enable the new tab, while the buttons track whether the first or last tab is showing. Finish
 * saves through the view model, refreshes its filtered collection view and closes; Cancel just
 * closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// Interaction logic for DALTATOZonesAndAlarmsConfigWizard.xaml
    /// </summary>
    public partial class DALTATOZonesAndAlarmsConfigWizard : RadWindow
    {
        private DALTATOLsphdDisplayControlViewModel _viewModel;

        public DALTATOZonesAndAlarmsConfigWizard()
        {
            // Set before InitializeComponent so XAML bindings format text with the current culture
            // instead of the WPF default of en-US.
            this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            InitializeComponent();
        }

        public DALTATOLsphdDisplayControlViewModel ViewModel
        {
            get { return this._viewModel; }
            // Also sets DataContext, so it has to be assigned before the window is shown for the
            // bindings to resolve.
            set { this._viewModel = value; this.DataContext = ViewModel; }
        }

        /// <summary>
        /// Validate mandatory fields to move to the next tab
        /// </summary>
        private bool ValidateFields()
        {
            // Only the zone number is mandatory, and the check runs on Next only, never on
            // Previous.
            if (cmdZoneNumber.SelectedItem == null)
            {
                RadWindow.Alert(DALTATOLsphdDisplayControlStrings.SelectTheZoneNumber);
                return false;
            }

            return true;
        }

        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            btnPrevious.IsEnabled = false;
            btnFinish.IsEnabled = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            int tempIndex = tabControl.SelectedIndex;
            ((RadTabItem)tabControl.SelectedItem).IsEnabled = false;
            tabControl.SelectedIndex = tempIndex - 1;
            ((RadTabItem)tabControl.SelectedItem).IsEnabled = true;
            if (tabControl.SelectedIndex == 0)
            {
                btnPrevious.IsEnabled = false;
            }
            btnFinish.IsEnabled = false;
            btnNext.IsEnabled = true;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateFields())
            {
                btnPrevious.IsEnabled = true;
                int tempIndex = tabControl.SelectedIndex;
                ((RadTabItem)tabControl.SelectedItem).IsEnabled = false;
                tabControl.SelectedIndex = tempIndex + 1;
                ((RadTabItem)tabControl.SelectedItem).IsEnabled = true;
                int tabCount = tabControl.Items.Count;
                // With three tabs, Next from index 1 lands on 2, which equals 3 minus 1, so Finish
                // is enabled and Next disabled.
                if (tabControl.SelectedIndex == tabCount - 1)
                {
                    btnFinish.IsEnabled = true;
                    btnNext.IsEnabled = false;
                }
            }
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SaveZonesAndAlarmsConfiguration();
            ViewModel.ZonesAndAlarmCollectionView.Refresh();
            this.Close();
        }
    }
}
