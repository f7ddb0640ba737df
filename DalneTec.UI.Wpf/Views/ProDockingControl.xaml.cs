/*
 * Hosts a Telerik RadDocking layout whose panes show views supplied by a ViewService, which drives
 * adding, removing, retitling and showing panes through events subscribed in the constructor. Each
 * pane carries a serialization tag equal to its view id. Later service events use that tag to find
 * the pane again, and after a saved layout is restored, LoadViewsToPane uses it to resolve each
 * pane's view. The layout string is round-tripped through SettingsBase.ViewSettings. Pane groups
 * are registered for SizeChanged so their panes' content controls are resized to fit. Player views
 * also get a PropertyChanged handler, kept per view id, that rewrites the pane header when
 * playback info changes.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.VideoDisplay;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;

namespace DalneTec.UI.Wpf.Views
{
    public partial class ProDockingControl : UserControl, IDisposable
    {
        /// <summary>
        /// Source of the pane events handled below; it also resolves views by tag and is told which
        /// panes the user closed.
        /// </summary>
        private ViewService _viewService;
        /// <summary>
        /// Supplies the saved layout string, the device list used for live-view titles and the
        /// current user role.
        /// </summary>
        private SettingsBase _settings;
        private bool _disposed;

        /// <summary>
        /// Tracks PropertyChanged subscriptions per view so we can update PlaybackLogCellPane headers.
        /// Key = viewId, Value = (ViewModel, EventHandler).
        /// </summary>
        private readonly Dictionary<string, (VideoDisplayControlVM vm, PropertyChangedEventHandler handler)>
            _playbackHeaderSubscriptions = new();

        /// <summary>
        /// Settings and view service come from the service locator, so both must be registered
        /// before this control is created; the four service subscriptions made here are removed
        /// again in Dispose.
        /// </summary>
        public ProDockingControl()
        {
            InitializeComponent();
            // Sets the element language from the current culture so bound numbers and dates format
            // with it instead of the WPF default of en-US.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _viewService = ServiceLocator.Current.GetInstance<ViewService>();
            _viewService.AddViewsToPane += AddViewToPane;
            _viewService.RemoveViewFromPane += RemoveViewFromPane;
            _viewService.ChangedViewPane += ChangedViewPane;
            _viewService.ShowViewPane += ShowViewPane;
            // Pane groups created later, for example when panes are docked or floated, get the
            // same resize handler as the existing ones.
            Docking.PaneGroupCreated += Docking_PaneGroupCreated;
            Docking.PaneStateChange += Docking_PaneStateChange;
        }

        /// <summary>
        /// When a pane changes state, reruns the resize for the group that now holds it; passing
        /// null event args works because Pane_SizeChanged reads only the sender.
        /// </summary>
        private void Docking_PaneStateChange(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if ((e.Source as RadPane) is { } pane && pane.PaneGroup is { } paneGroup)
            {
                Pane_SizeChanged(paneGroup, null);
            }

        }

        /// <summary>
        /// Restores the saved layout, if there is one, and then fills the restored panes with their
        /// views; with no saved layout, only MainGroup's resize handler is set up.
        /// </summary>
        public void LoadLayout()
        {
            var layout = _settings.ViewSettings.LayoutConfiguration;

            if (!string.IsNullOrEmpty(layout))
            {
                // The layout is stored as text and turned back into UTF-8 bytes, matching how
                // SaveLayout reads it with a StreamReader.
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(layout)))
                {
                    Docking.LoadLayout(stream);
                }

                // Must come after Docking.LoadLayout, since it walks the panes the layout has just
                // created.
                LoadViewsToPane();
            }

            // The weak event manager attaches the handler without the group holding a strong
            // reference to this control.
            WeakEventManager<RadPaneGroup, SizeChangedEventArgs>.AddHandler(MainGroup, "SizeChanged", Pane_SizeChanged);
        }

        /// <summary>
        /// Serializes the current docking layout, including each pane's serialization tag, into
        /// ViewSettings.LayoutConfiguration for LoadLayout to restore.
        /// </summary>
        public void SaveLayout()
        {
            string layout;

            using (var stream = new MemoryStream())
            {
                Docking.SaveLayout(stream);
                // SaveLayout leaves the stream positioned at its end; without rewinding, ReadToEnd
                // would return an empty string.
                stream.Seek(0, SeekOrigin.Begin);
                using (var streamReader = new StreamReader(stream))
                {
                    layout = streamReader.ReadToEnd();
                }
            }

            var viewSettings = _settings.ViewSettings;
            viewSettings.LayoutConfiguration = layout;
            // Assigns the settings object back through the ViewSettings setter instead of only
            // changing it in place.
            _settings.ViewSettings = viewSettings;
        }

        /// <summary>
        /// Locks every pane in Docking.Panes against floating, pinning and closing; EnablePanes
        /// turns all three back on.
        /// </summary>
        public void DisablePanes()
        {
            foreach (RadPane pane in Docking.Panes)
            {
                pane.CanFloat = false;
                pane.CanUserPin = false;
                pane.CanUserClose = false;
            }
        }

        public void EnablePanes()
        {
            foreach (RadPane pane in Docking.Panes)
            {
                pane.CanFloat = true;
                pane.CanUserPin = true;
                pane.CanUserClose = true;
            }
        }

        /// <summary>
        /// Looks only at MainGroup's panes and does nothing when MainGroup is empty.
        /// </summary>
        public void ShowFirstPane()
        {
            var firstPane = MainGroup.EnumeratePanes().FirstOrDefault();

            if (firstPane != null)
            {
                firstPane.IsSelected = true;
            }
        }

        private void Docking_PaneGroupCreated(object sender, ElementCreatedEventArgs e)
        {
            if (e.CreatedElement is RadPaneGroup pane)
            {
                WeakEventManager<RadPaneGroup, SizeChangedEventArgs>.AddHandler(pane, "SizeChanged", Pane_SizeChanged);
            }
        }

        /// <summary>
        /// Runs after a layout load: binds each restored pane to its resolved view, rebuilds its
        /// title, sizes the view to the pane's group and hooks that group's resize.
        /// </summary>
        private void LoadViewsToPane()
        {
            // Update the Pane widths and heights so it always fills it container
            if (Docking.Panes != null)
            {
                // Panes without a header are skipped; the rest are handled in header order.
                foreach (RadPane item in Docking.Panes.Where(pane => pane.Header is not null)
                    .ToList().OrderBy(prop => prop.Header))
                {
                    var key = Telerik.Windows.Controls.RadDocking.GetSerializationTag(item);

                    // A pane with no tag gets its header text as the tag, so it is resolved the
                    // same way and saved with that tag next time.
                    if (key is null)
                    {
                        key = item.Header.ToString();
                        Telerik.Windows.Controls.RadDocking.SetSerializationTag(item, key);
                    }

                    // The tag is the key passed to ResolveView; when nothing resolves, the pane's
                    // content and title stay as they are and only the resize hook at the end is
                    // added.
                    var configurableView = _viewService.ResolveView(key);
                    var control = configurableView as ContentControl;

                    if (configurableView is not null)
                    {
                        var headerText = BuildPaneHeader(configurableView.ViewConfiguration, control);

                        item.Header = headerText;
                        item.Title = headerText;
                        item.Content = configurableView;

                        if (control is not null)
                        {
                            SubscribeToPlaybackHeaderUpdates(configurableView.ViewConfiguration, control);
                        }
                    }

                    if (control is not null)
                    {
                        // Leaves 40 units of the group's height free, so a group 300 high gives a
                        // view 260 high.
                        if (item.PaneGroup.ActualHeight > 40)
                        {
                            control.Height = item.PaneGroup.ActualHeight - 40;
                        }

                        control.Width = item.PaneGroup.ActualWidth;
                    }
                    WeakEventManager<RadPaneGroup, SizeChangedEventArgs>.AddHandler(item.PaneGroup, "SizeChanged", Pane_SizeChanged);
                }

            }
        }

        /// <summary>
        /// Handles AddViewsToPane by wrapping the control in a new closable, floatable pane in
        /// MainGroup, tagging it with the view id and sizing it to MainGroup.
        /// </summary>
        private void AddViewToPane(ContentControl control, ViewConfiguration viewConfiguration)
        {
            var paneTitle = AddPaneTitle(viewConfiguration, control);
            var item = new RadPane
            {
                Header = paneTitle,
                Title = paneTitle,
                CanUserClose = true,
                CanFloat = true,
                Content = control
            };

            item.MakeFloatingDockable();
            MainGroup.Items.Add(item);
            // This view id tag is the key that RemoveViewFromPane, ChangedViewPane, ShowViewPane,
            // the playback header handler and a later LoadViewsToPane use to find or resolve the
            // pane.
            Telerik.Windows.Controls.RadDocking.SetSerializationTag(item, viewConfiguration.ViewId);

            // This is the control just assigned as Content, so sizing is skipped only when the
            // passed control is not present.
            var contentControl = item.Content as ContentControl;

            if (contentControl is not null)
            {
                if (MainGroup.ActualHeight > 40)
                {
                    contentControl.Height = MainGroup.ActualHeight - 40;
                }

                contentControl.Width = MainGroup.ActualWidth;
            }

            // Subscribe to playback line updates so the pane header reflects the current line
            SubscribeToPlaybackHeaderUpdates(viewConfiguration, control);
        }

        /// <summary>
        /// Only ImagerPlayer views whose DataContext is a VideoDisplayControlVM are tracked; any
        /// other view returns without subscribing.
        /// </summary>
        private void SubscribeToPlaybackHeaderUpdates(ViewConfiguration viewConfiguration, ContentControl control)
        {
            if (viewConfiguration.ViewType != DisplayView.ImagerPlayer
                || control.DataContext is not VideoDisplayControlVM vm)
                return;

            // Clean up any existing subscription for this view
            UnsubscribePlaybackHeaderHandler(viewConfiguration.ViewId);

            // The handler captures this view's configuration and control and looks up the pane by
            // tag each time it runs, so a pane that has already been removed is simply not
            // updated.
            PropertyChangedEventHandler handler = (s, e) =>
            {
                // Other property changes are ignored, so only a change to the playback info text
                // rewrites the header.
                if (e.PropertyName != nameof(VideoDisplayControlVM.PlaybackFileInfoText))
                    return;

                // Marshal to UI thread
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    var pane = Docking.Panes
                                        .FirstOrDefault(p =>
                                            Telerik.Windows.Controls.RadDocking.GetSerializationTag(p) == viewConfiguration.ViewId);
                    if (pane is not null)
                    {
                        var newHeader = BuildPaneHeader(viewConfiguration, control);
                        pane.Header = newHeader;
                        pane.Title  = newHeader;
                    }
                });
            };

            vm.PropertyChanged += handler;
            // Stored by view id so RemoveViewFromPane and Dispose can detach it; the indexer
            // overwrites any earlier entry, which was detached just above.
            _playbackHeaderSubscriptions[viewConfiguration.ViewId] = (vm, handler);
        }

        /// <summary>
        /// Chooses the initial pane title. Live views get the device name, subtype, IP address and
        /// the view name without its first word, and player views use BuildPaneHeader. All other
        /// views, and live views whose device is not in DeviceSettings, use ViewName.
        /// </summary>
        private string AddPaneTitle(ViewConfiguration viewConfiguration, ContentControl control)
        {
            var paneTitle = viewConfiguration.ViewName;

            if (viewConfiguration.ViewType == DisplayView.ImagerLive)
            {
                var deviceConfig = _settings.DeviceSettings.Devices.FirstOrDefault(c => c.DeviceName ==
                viewConfiguration.DeviceName);

                if (deviceConfig is not null)
                {
                    // For example, ViewName "Live View 2" with DeviceName "Cam1" gives "Cam1
                    // (subtype) address View 2", with the subtype and address taken from the
                    // matching device entry.
                    var viewNameArray = viewConfiguration.ViewName.Split(' ');
                    var otherViewName = string.Join(" ", viewNameArray.Skip(1));
                    paneTitle = $"{viewConfiguration.DeviceName} ({deviceConfig.DeviceSubType}) {deviceConfig.IPAddress} {otherViewName}";
                }
            }
            else if (viewConfiguration.ViewType == DisplayView.ImagerPlayer)
            {
                paneTitle = BuildPaneHeader(viewConfiguration, control);
            }

            return paneTitle;
        }

        /// <summary>
        /// Builds the pane title for a PlaybackLogCellPane view.
        /// Combines the device name, header text and current log-line information.
        /// </summary>
        private static string BuildPaneHeader(ViewConfiguration viewConfiguration, ContentControl? control)
        {
            // Non-player views simply get ViewName, so ChangedViewPane and LoadViewsToPane can
            // call this for any kind of view.
            if (viewConfiguration.ViewType != DisplayView.ImagerPlayer)
                return viewConfiguration.ViewName;

            // Start with the device/display name, then append the separate header string
            var baseName = viewConfiguration.DeviceName ?? string.Empty;
            // The device name is prefixed unless ViewName already starts with it: DeviceName "Dev"
            // with ViewName "Player" gives "Dev Player", while ViewName "Dev Player" stays as it
            // is.
            var displayHeader = string.IsNullOrEmpty(baseName) || viewConfiguration.ViewName.StartsWith(baseName)
                ? viewConfiguration.ViewName
                : baseName + " " + viewConfiguration.ViewName;

            // Read live info from the view model if it is a VideoDisplayControlVM
            var playbackInfo = (control?.DataContext as VideoDisplayControlVM)?.PlaybackFileInfoText;

            // Empty or missing playback info, or a control whose DataContext is not a
            // VideoDisplayControlVM, leaves just the display header; otherwise the info is
            // appended after a space.
            if (!string.IsNullOrEmpty(playbackInfo))
                return displayHeader + " " + playbackInfo;

            return displayHeader;
        }

        /// <summary>
        /// Detaches and forgets the handler for one view id; ids with no entry are ignored.
        /// </summary>
        private void UnsubscribePlaybackHeaderHandler(string viewId)
        {
            if (_playbackHeaderSubscriptions.TryGetValue(viewId, out var entry))
            {
                entry.vm.PropertyChanged -= entry.handler;
                _playbackHeaderSubscriptions.Remove(viewId);
            }
        }

        /// <summary>
        /// Makes every content control in the sending group as wide as the group and 40 units
        /// shorter, so 300 gives 260. When the group is 40 high or less, the height is left as it
        /// was. Senders that are not a RadPaneGroup are ignored.
        /// </summary>
        internal void Pane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is RadPaneGroup pane1)
            {
                foreach (RadPane pane in pane1.EnumeratePanes())
                {
                    var control = pane.Content as ContentControl;

                    if (control is not null)
                    {
                        if (pane1.ActualHeight > 40)
                        {
                            control.Height = pane1.ActualHeight - 40;
                        }

                        control.Width = pane1.ActualWidth;
                    }
                }
            }
        }


        /// <summary>
        /// Removes the pane tagged with the view id, if one exists, and drops its header
        /// subscription in either case. It then selects the last pane still listed in
        /// Docking.Panes.
        /// </summary>
        private void RemoveViewFromPane(ViewConfiguration viewConfig)
        {
            var item = Docking.Panes.Where(item => Telerik.Windows.Controls.RadDocking.GetSerializationTag(item) == viewConfig.ViewId)
                      .FirstOrDefault();

            item?.RemoveFromParent();
            UnsubscribePlaybackHeaderHandler(viewConfig.ViewId);

            // On removal from window
            var item1 = Docking.Panes.LastOrDefault();
            if (item1 is not null)
            {
                item1.IsSelected = true;
            }
        }

        /// <summary>
        /// Rebuilds the title of the pane tagged with the view id after its configuration changes;
        /// if no pane has that tag, nothing happens.
        /// </summary>
        private void ChangedViewPane(ViewConfiguration viewConfig)
        {
            var item = Docking.Panes.Where(item => Telerik.Windows.Controls.RadDocking.GetSerializationTag(item) == viewConfig.ViewId)
                                    .FirstOrDefault();

            if (item is null)
            {
                return;
            }

            var control = item.Content as ContentControl;
            var paneTitle = BuildPaneHeader(viewConfig, control);
            item.Header = paneTitle;
            item.Title = paneTitle;
        }

        /// <summary>
        /// Unhides and selects the tagged pane; if no pane has that tag, nothing happens.
        /// </summary>
        private void ShowViewPane(ViewConfiguration viewConfig)
        {
            var paneItem = Docking.Panes.Where(item => Telerik.Windows.Controls.RadDocking.GetSerializationTag(item) == viewConfig.ViewId)
                                        .FirstOrDefault();

            if (paneItem is not null)
            {
                paneItem.IsHidden = false;
                paneItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Users in the Guest role get no docking compass while dragging a pane; every other role
        /// does.
        /// </summary>
        private void Docking_PreviewShowCompass(object sender, PreviewShowCompassEventArgs e)
        {
            if (_settings.CurrentUser == UserRole.Guest)
            {
                e.Compass.Visibility = Visibility.Collapsed;
            }
            else
            {
                e.Compass.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reports each closed pane to the view service by its serialization tag, the same key used
        /// to resolve and remove views.
        /// </summary>
        private void Docking_PaneClose(object sender, StateChangeEventArgs e)
        {
            foreach (var pane in e.Panes)
            {
                var key = Telerik.Windows.Controls.RadDocking.GetSerializationTag(pane);
                _viewService.RemovePane(key);
            }
        }


        /// <summary>
        /// Only the first call does any work: it detaches the four service events and every tracked
        /// playback header handler.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if (_viewService is not null)
                {
                    _viewService.AddViewsToPane -= AddViewToPane;
                    _viewService.RemoveViewFromPane -= RemoveViewFromPane;
                    _viewService.ChangedViewPane -= ChangedViewPane;
                    _viewService.ShowViewPane -= ShowViewPane;
                }
                // Unsubscribe all playback header PropertyChanged handlers
                foreach (var (vm, handler) in _playbackHeaderSubscriptions.Values)
                    vm.PropertyChanged -= handler;
                _playbackHeaderSubscriptions.Clear();
            }
        }
    }
}
