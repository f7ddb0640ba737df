/*
 * Shows one historic image entry and marks its view model as viewed whenever the item is visible,
 * whether it has just become visible or has received a new data context while shown. A
 * double-click opens the entry's file if it exists. IMGX files are loaded into an active image
 * player view. If no player is active, a system image player view is created and added, and then
 * the load is tried again. Any other file is passed to the shell so that its associated
 * application opens it.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.ViewModels.Glass;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.Views.Glass
{
    /// <summary>
    /// Interaction logic for HistoricImageItem.xaml
    /// </summary>
    public partial class HistoricImageItem : UserControl
    {

        #region Constructor

        public HistoricImageItem()
        {
            // Handlers are attached before InitializeComponent, so data context or visibility
            // changes raised while the XAML loads are also seen.
            DataContextChanged += new DependencyPropertyChangedEventHandler(HistoricImageItem_DataContextChanged);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(HistoricImageItem_IsVisibleChanged);
            MouseDoubleClick += new MouseButtonEventHandler(HistoricImageItem_MouseDoubleClick);
            InitializeComponent();
            (DataContext as HistoricImageItemViewModel)?.Viewed();
        }

        #endregion

        #region Event Handlers

        private void HistoricImageItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The path comes from the view model's FileName, and a file that no longer exists
            // makes the double-click do nothing.
            var fileLocation = (DataContext as HistoricImageItemViewModel).FileName;

            if (!File.Exists(fileLocation))
                return;
            // For "shot.imgx" the extension ".imgx" becomes "IMGX" and matches the enum name, so
            // it goes to the image player. "shot.png" does not match and falls through to the
            // shell.
            if (Path.GetExtension(fileLocation).TrimStart('.').ToUpper().Equals(ImageType.IMGX.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                OpenImgxImages(fileLocation);
                return;
            }

            OpenPngImages(fileLocation);
        }

        #endregion

        #region Private Methods
        private void OpenPngImages(string fileLocation)
        {
            // Shell execution with the open verb lets the operating system pick the application
            // registered for the file type.
            var processInfo = new ProcessStartInfo(fileLocation)
            {
                UseShellExecute = true,
                Verb = "OPEN"
            };
            Process.Start(processInfo);
        }
        private void OpenImgxImages(string fileLocation)
        {
            var service = ServiceLocator.Current.GetInstance<ViewService>();
            var historicImageItemViewModel = (DataContext as HistoricImageItemViewModel);
            var settings = historicImageItemViewModel.Settings;
            bool isOpen = LoadHistoricImageInImagePlayer(fileLocation, service);
            // No active image player, so a system configuration for that view is built from its
            // system view id and added before loading again.
            if (!isOpen)
            {
                var displayView = DisplayView.ImagerPlayer;
                var proMenuControlViewModel = ServiceLocator.Current.GetInstance<ProMenuControlViewModel>();
                DisplayViewMenuItem menuItem = new DisplayViewMenuItem(displayView.ToLocalisedString(), ViewConfiguration.GetSystemViewID(displayView), displayView, proMenuControlViewModel.ViewsMenuCommand);
                ViewConfiguration config = ViewConfiguration.CreateSystemFromViewId(menuItem.ViewId.ToString());
                // If no configuration can be made for the view id, the file is not opened.
                if (config == default)
                    return;
                service.AddView(config);
                // The result of this second attempt is not checked.
                LoadHistoricImageInImagePlayer(fileLocation, service);
            }
        }
        private bool LoadHistoricImageInImagePlayer(string fileLocation, ViewService service)
        {
            var activeViews = service.ActiveViews;
            // Only the first active image player view is used.
            var imagePlaybackView = service.GetActiveViewsByType(DisplayView.ImagerPlayer).FirstOrDefault();
            if (imagePlaybackView == null)
                return false;
            // The player view is cast to VideoPlayBackControl and its view model's recording list
            // opens the file. The pane is then shown so the image is brought into view.
            var vm = ((imagePlaybackView as VideoPlayBackControl).DataContext as VideoPlayBackControlViewModel).DBRecordingListVM;
            vm.OpenFromHistoricView(fileLocation);
            service.ShowPane(imagePlaybackView.ViewConfiguration.ViewId);
            return true;
        }
        #endregion

        #region Event Handlers

        private void HistoricImageItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible) return;

            (DataContext as HistoricImageItemViewModel)?.Viewed();
        }

        private void HistoricImageItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The same visibility guard as above, so a context set while hidden is not marked
            // viewed until the item becomes visible.
            if (!IsVisible) return;

            (DataContext as HistoricImageItemViewModel)?.Viewed();
        }

        #endregion
    }
}
