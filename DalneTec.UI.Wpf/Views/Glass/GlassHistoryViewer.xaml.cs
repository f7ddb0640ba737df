/*
 * Hosts a glass history view: it keeps the configuration it is given and creates its own
 * GlassHistoryViewerViewModel as DataContext, which it disposes when the control is disposed.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels.Glass;
using System;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.Glass
{
    public partial class GlassHistoryViewer : UserControl, IConfigurableView, IDisposable
    {
        public GlassHistoryViewer(ViewConfiguration viewConfiguration)
        {
            InitializeComponent();


            ViewConfiguration = viewConfiguration;

            DataContext = new GlassHistoryViewerViewModel();
        }

        public ViewConfiguration ViewConfiguration { get; set; }

        /// <summary>
        /// Relies on DataContext still being the view model set in the constructor.
        /// </summary>
        public void Dispose()
        {
            (DataContext as GlassHistoryViewerViewModel).Dispose();
        }

        public void UpdateControlSetting()
        {
        }
    }
}
