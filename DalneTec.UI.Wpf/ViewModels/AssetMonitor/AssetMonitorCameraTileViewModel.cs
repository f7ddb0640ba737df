/*
 * Builds the camera tile area for the asset monitor: a list of camera views, the filter tabs for
 * picking which of them to show, and the one view that can be maximised. Initialise loads the
 * settings, builds the filters and views, and initialises each view's content. Later configuration
 * events rebuild the filters or views in place. When a camera is picked on the overview, the tab
 * is switched so that camera's view is shown, and that view is maximised. Property changes are
 * raised by hand so bound controls re-read FilteredViews whenever the selected tab or the view
 * list changes.
 */
using DalneTec.Common;
using DalneTec.UI.Wpf.Events;
using DalneTec.UI.Wpf.Views.AssetMonitor;
using CommonServiceLocator;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class AssetMonitorCameraTileViewModel : BindableBase, IDisposable
    {
        #region Private fields

        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Only assigned in Initialise; FilteredViews, RefreshFilters and RefreshViews all read it,
        /// so they rely on Initialise having run first.
        /// </summary>
        private SettingsBase _settings;
        /// <summary>
        /// Owns the view objects. Disposing this view model disposes the manager.
        /// </summary>
        private readonly AssetMonitorCameraViewManager _viewManager = new AssetMonitorCameraViewManager();

        private List<string> _filters = new List<string>();
        private string _selectedFilter;

        private AssetMonitorCameraView _maximizedView;

        private bool _disposed = false;

        #endregion

        #region Public properties

        public List<AssetMonitorCameraView> AllViews { get; private set; } = new List<AssetMonitorCameraView>();

        public AssetMonitorCameraTileViewModel()
        {
            //subscribe to events
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // No subscription tokens are kept, so Dispose unsubscribes each handler by passing the
            // same method again.
            _eventAggregator?.GetEvent<CameraConfigurationEvent>()?.Subscribe(OnCamerasConfigured);
            _eventAggregator?.GetEvent<GroupConfigurationEvent>()?.Subscribe(OnGroupsConfigured);
            _eventAggregator?.GetEvent<OverviewCameraSelectedEvent>()?.Subscribe(OnOverviewCameraSelected);
        }

        public List<string> Filters
        {
            get => _filters;
            set
            {
                _filters = value;
                RaisePropertyChanged(nameof(Filters));
            }
        }

        public string SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                _selectedFilter = value;
                RaisePropertyChanged(nameof(SelectedFilter));
                // The visible views depend on the selected tab, so bindings to FilteredViews must
                // be told to refresh as well.
                RaisePropertyChanged(nameof(FilteredViews));
            }
        }

        public List<AssetMonitorCameraView> FilteredViews
        {
            get
            {
                // The "all" tab text is a special case that shows every view rather than the
                // members of a group.
                if (_selectedFilter == Resources.StringResources.AssetMonitor_ViewsAllTab)
                {
                    return AllViews;
                }

                var group = _settings.AssetManagerSettings.Groups.FirstOrDefault(x => x.Name == _selectedFilter);
                // A selected name that no longer matches any group, such as a group removed after
                // it was chosen, falls back to showing every view.
                if (group == null)
                {
                    return AllViews;
                }

                // For example, with views A, B and C and a group whose cameras are A and B, this
                // returns the views for A and B. A new list is built on each read.
                return AllViews.Where(v => group.Cameras.Contains(v.CameraName)).ToList();
            }
        }

        public AssetMonitorCameraView MaximizedView
        {
            get => _maximizedView;
            set
            {
                _maximizedView = value;
                RaisePropertyChanged(nameof(MaximizedView));

                // The setter always updates the per-view flags, so setting null clears IsMaximized
                // on every view.
                OnMaximizedViewChanged(_maximizedView);
            }
        }
        #endregion

        #region Public methods

        public void Initialise()
        {
            if (!ServiceLocator.IsLocationProviderSet)
            {
                return;
            }

            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            RefreshFilters();
            RefreshViews();

            foreach (var view in AllViews)
            {
                // This runs only here, so views created later by RefreshViews are not initialised
                // by this class.
                view.Content.Initialise();
            }

            MaximizedView = null;
        }

        #endregion

        #region Private methods

        private void RefreshViews()
        {
            _viewManager.Rebuild(_settings);
            // Views returns a copy, so AllViews does not change when the manager rebuilds again.
            AllViews = _viewManager.Views;
            RaisePropertyChanged(nameof(FilteredViews));

            if (_maximizedView != null)
            {
                // The maximised view is replaced by the rebuilt view for the same camera, or cleared.
                var cameraName = _maximizedView.CameraName;
                // The manager reuses the view object for a camera that is still enabled. If the
                // camera is gone, FirstOrDefault gives null and nothing stays maximised.
                MaximizedView = AllViews.FirstOrDefault(v => v.CameraName == cameraName);
            }
        }

        private void RefreshFilters()
        {
            // The "all" entry is always at index 0, and OnOverviewCameraSelected relies on this.
            List<string> newNames = new List<string> {Resources.StringResources.AssetMonitor_ViewsAllTab};
            newNames.AddRange(_settings.AssetManagerSettings.Groups.ConvertAll(g => g.Name));

            Filters = newNames;
            // An earlier selection is kept even if its group has vanished. Only the first run,
            // when the selection is null, picks index 0.
            SelectedFilter = SelectedFilter ?? newNames.FirstOrDefault();

            RaisePropertyChanged(nameof(FilteredViews));
        }

        private void OnGroupsConfigured()
        {
            RefreshFilters();
        }

        private void OnCamerasConfigured()
        {
            RefreshViews();
            RaisePropertyChanged(nameof(FilteredViews));
        }

        /// <summary>
        /// Called from the MaximizedView setter after the property change is raised.
        /// </summary>
        private void OnMaximizedViewChanged(AssetMonitorCameraView maximizedView)
        {
            //Controls are not recreated when switching views so we need to
            //manually compare each view and set the flag appropriately

            AllViews.ForEach(v => v.IsMaximized = v == maximizedView);
        }

        private void OnOverviewCameraSelected(string cameraName)
        {
            //Find the view for the camera that was selected on the overview
            try
            {
                var selectedView = AllViews.FirstOrDefault(c => c.CameraName == cameraName);

                //Select the first filter that the camera is contained in (does not include ALL)
                if (!FilteredViews.Contains(selectedView))
                {
                    bool success = false;
                    // Starts at 1 to skip the "all" entry and picks the first group, in settings
                    // order, whose camera list names this camera.
                    for (int i = 1; i < _filters.Count; i++)
                    {
                        if (_settings.AssetManagerSettings.Groups.FirstOrDefault(x => x.Name == _filters[i])?.Cameras?.Contains(cameraName) ?? false)
                        {
                            SelectedFilter = _filters[i];
                            success = true;
                            break;
                        }
                    }

                    //Only 'ALL' filter contains this target camera
                    if (!success)
                    {
                        // The camera belongs to no group, so the "all" tab is the only one that
                        // shows it.
                        SelectedFilter = _filters[0];
                    }
                }

                // Checked again because the tab may have just changed. An unknown camera gives a
                // null view, which no list contains, so it ends up logged here.
                if (FilteredViews.Contains(selectedView))
                {
                    MaximizedView = selectedView;
                }
                else
                {
                    ErrorLogService.Error(GetType(), "Could not find view for camera " + cameraName, "OnOverviewCameraSelected");
                }
            }
            catch (Exception e)
            {
                // Any exception, for example from settings not yet loaded, is logged and not
                // rethrown to the event publisher.
                ErrorLogService.Error(GetType(), "Could not find view for camera " + cameraName + " (" + e.Message + ")", "OnOverviewCameraSelected");
            }
        }

        #endregion

        #region IDisposable methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _eventAggregator.GetEvent<CameraConfigurationEvent>()?.Unsubscribe(OnCamerasConfigured);
                _eventAggregator.GetEvent<GroupConfigurationEvent>()?.Unsubscribe(OnGroupsConfigured);
                _eventAggregator.GetEvent<OverviewCameraSelectedEvent>()?.Unsubscribe(OnOverviewCameraSelected);

                _viewManager.Dispose();
            }

            _disposed = true;
        }

        #endregion
    }
}
