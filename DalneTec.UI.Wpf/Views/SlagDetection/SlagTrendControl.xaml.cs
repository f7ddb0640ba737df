/*
 * Shows the slag trend chart and captures it as an image when a tap stops. The constructor picks a
 * SciChart theme matching the application's light or dark theme, creates a
 * SlagTrendControlViewModel as DataContext and subscribes to its TapStoppedEvent. That event's
 * handler renders TrendChart to a bitmap on the UI thread and passes it, with the event's tuple
 * unchanged, to SaveSnapShotOfGraph.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalneTec.Common.Settings;


using System.Windows.Resources;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels.SlagDetection;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Chart;
using SciChart.Charting.Visuals.Annotations;
using DalneTec.UI.Wpf.Themes;

namespace DalneTec.UI.Wpf.Views.SlagDetection
{
    /// <summary>
    /// Interaction logic for SlagTrendControl.xaml
    /// </summary>
    public partial class SlagTrendControl : UserControl
    {

        #region private variable

        /// <summary>
        /// view model is backbone of the view
        /// </summary>
        private SlagTrendControlViewModel _viewModel;

        #endregion

        public SlagTrendControl(ViewConfiguration viewConfiguration)
        {
            InitializeComponent();
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

            // theme setup
            if (DalneTec.UI.Wpf.Themes.ThemeController.CurrentTheme == DalneTec.DALTATO.Common.ThemeStyle.Light)
            {
                SciChart.Charting.ThemeManager.SetTheme(TrendChart, "BrightSpark");
            }
            else
            {
                // Every theme other than Light gets the dark chart theme.
                SciChart.Charting.ThemeManager.SetTheme(TrendChart, "SciChartv4Dark");
            }


            _viewModel = new SlagTrendControlViewModel();
            _viewModel.TapStoppedEvent += _viewModel_TapStoppedEvent;
            this.DataContext = _viewModel;
        }



        private void _viewModel_TapStoppedEvent(object sender, System.Tuple<double, double, DateTime> e)
        {
            // Invoke runs the export on the control's dispatcher thread, which owns TrendChart,
            // and blocks the caller until the snapshot has been saved.
            Dispatcher.Invoke(() =>
            {
                // Any exception from exporting or saving is caught and discarded, so a failed
                // snapshot is neither reported nor rethrown to the event's raiser.
                try
                {
                    // make a snapshot of the chart and hand it to the view model
                    var bitmapSource = TrendChart.ExportToBitmapSource();
                    _viewModel.SaveSnapShotOfGraph(bitmapSource,e);
                }
                catch (Exception)
                {
                }
            });
        }

        #region public properties

        public SlagTrendControlViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }


        #endregion


        private void TrendChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
