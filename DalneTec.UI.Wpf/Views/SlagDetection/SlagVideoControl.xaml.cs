/*
 * Hosts a slag-detection video view. It builds a view model from the view configuration and the
 * shared display and trend view models, subscribes it to the TagStore and binds it as DataContext.
 * Regions of interest live on the video diagram's RoiGraphSource: they are rebuilt from the device
 * settings when the processing diagram loads or the view model resets the pane, and are added or
 * removed as the ROI configuration reports changes. A custom dragging service keeps drags inside
 * the viewport, and point edits outside the video frame are cancelled. Each drag, resize, rotate
 * or point edit recalculates that ROI's pixels and refreshes the paused frame.
 */
using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.Common.Cameras;
using DalneTec.DALTATO.PresentationLayer.Helper;
using DalneTec.DALTATO.PresentationLayer.UIControlPlugins;
using DalneTec.Tags;
using DalneTec.UI.Wpf.AOI;
using DalneTec.UI.Wpf.CustomControl;
using DalneTec.UI.Wpf.Helpers;
using DalneTec.UI.Wpf.ViewModels.SlagDetection;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Common.Roi;
using DalneTec.UI.Wpf.Views.CustomControl;
using Mouse = System.Windows.Input.Mouse;
using System.Globalization;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views.SlagDetection
{
    /// <summary>
    /// Interaction logic for SlagVideoControl.xaml
    /// </summary>
    public partial class SlagVideoControl : UserControl, IDisposable
    {
        /// <summary>
        /// Owned by this control: it is created in the constructor, then disposed and cleared in
        /// Dispose.
        /// </summary>
        SlagVideoControlViewModel _viewModel;
        /// <summary>
        /// Handle returned by TagStore.Subscribe; disposing it ends the view model's tag updates.
        /// </summary>
        private IDisposable _unsubscriber;
        /// <summary>
        /// Makes Dispose run its teardown at most once.
        /// </summary>
        bool _disposed;
        /// <summary>
        /// Registered as the video diagram's dragging service; SetRestrictRect keeps its
        /// DragAllowedArea equal to the diagram viewport.
        /// </summary>
        private AOIDraggingService _aoiDraggingService;
        /// <summary>
        /// The video diagram's point service, cast to the concrete Telerik type so that
        /// ManipulationCompleted and PointIndex can be used.
        /// </summary>
        Telerik.Windows.Diagrams.Core.ManipulationPointService _manipulationService;
        /// <summary>
        /// Cursor saved when the pointer enters the video pane and restored when it leaves.
        /// </summary>
        private Cursor _prevCursor;

        public SlagVideoControl(ViewConfiguration viewConfiguration, SlagDisplayControlViewModel displayControlVM, SlagTrendControlViewModel trendControlVM)
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            // The view model is keyed by the configured device name and view id, and it shares the
            // display and trend view models passed in.
            _viewModel = new SlagVideoControlViewModel(viewConfiguration.DeviceName, viewConfiguration.ViewId, displayControlVM, trendControlVM);
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            // Additional content on the video diagram opens only over an ROI shape; see
            // OnPreviewAdditionalContentActivated.
            PCAOIVideoDiagram.PreviewAdditionalContentActivated += OnPreviewAdditionalContentActivated;
            // The ROI view model draws new shapes on the video diagram, and the processing diagram
            // is handed to the view model separately.
            _viewModel.RoiVM.HostDiagram = PCAOIVideoDiagram;
            _viewModel.RoiProcessingDiagram = PCAOIProcessingDiagram;
            var tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            // The returned handle is kept so that Dispose can end the subscription.
            _unsubscriber = tagStore.Subscribe(_viewModel);

            _viewModel.PaletteViewModel.PaletteChanged += PaletteViewModel_PaletteChanged;

            // The camera settings layout is parsed by ControlSettingsConfiguration.ReadFromString
            // from DeviceTagsPathHelper.CameraSettingsConfigurationPath.
            _viewModel.SettingConfig = ControlSettingsConfiguration.ReadFromString(DeviceTagsPathHelper.CameraSettingsConfigurationPath);

            this.DataContext = _viewModel;
            _viewModel.PaletteViewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            // UpdateProperty runs on a thread-pool thread, so the constructor does not wait for
            // it, and it may still be running while bindings first evaluate.
            Task.Run(() =>
            {
                _viewModel.UpdateProperty();
            });

            _aoiDraggingService = new AOIDraggingService(PCAOIVideoDiagram);
            // This replaces the diagram's dragging service so drags can be limited to
            // DragAllowedArea.
            PCAOIVideoDiagram.ServiceLocator.Register<IDraggingService>(_aoiDraggingService);

            // The cast needs the diagram's point service to be Telerik's ManipulationPointService;
            // otherwise it yields null and the next line throws.
            _manipulationService = PCAOIVideoDiagram.ServiceLocator.GetService<IManipulationPointService>() as Telerik.Windows.Diagrams.Core.ManipulationPointService;
            _manipulationService.ManipulationCompleted += _manipulationService_ManipulationCompleted;
            // RegisterEvents needs _viewModel.RoiVM and DeviceSettings.RoiConfiguration to be
            // non-null at this point.
            RegisterEvents();
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                if (_unsubscriber != null)
                {
                    _unsubscriber.Dispose();
                    _unsubscriber = null;
                }

                if (_manipulationService != null)
                {
                    _manipulationService.ManipulationCompleted -= _manipulationService_ManipulationCompleted;
                }               

                // UnregisterEvents runs before the view model is disposed, because it reads RoiVM
                // and DeviceSettings from it.
                if (_viewModel != null)
                {
                    UnregisterEvents();
                    _viewModel.Dispose();
                    _viewModel = null;
                }
            }
        }
        /// <summary>
        /// The view model switches device only when the name differs, so calling this with the
        /// current device does nothing.
        /// </summary>
        public void ChangeDeviceName(string deviceName)
        {
            if (deviceName != _viewModel.DeviceName)
            {
                _viewModel.UpdateDevice(deviceName);
            }
        }
        /// <summary>
        /// A Resize change returns without touching the diagram or the paused frame. Draw adds a
        /// node and Remove deletes one. Any other change type only refreshes the paused frame.
        /// </summary>
        private void RoiConfiguration_RoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {
            if(e.RoiChangeType == RoiChangeType.Resize)
            {
                return;
            }
            else if(e.RoiChangeType == RoiChangeType.Draw)
            {
                DrawRoi(e.Roi);
            }
            else if(e.RoiChangeType == RoiChangeType.Remove)
            {
                RemoveRoi(e.Roi);
            }
            _viewModel.UpdatePausedFrame();
        }

        /// <summary>
        /// Additional content is allowed only when the first context item is a diagram item bound
        /// to a RegionOfInterestShape, and that shape becomes the active ROI. In every other case,
        /// including null ContextItems or a connection item, the event is marked handled so it goes
        /// no further.
        /// </summary>
        private void OnPreviewAdditionalContentActivated(object sender, AdditionalContentActivatedEventArgs e)
        {
            if (e.ContextItems != null)
            {
                RadDiagramItem diagramItem = e.ContextItems.FirstOrDefault() as RadDiagramItem;
                if (diagramItem != null)
                {
                    RegionOfInterestShape shape = diagramItem.DataContext as RegionOfInterestShape;
                    if (shape != null)
                    {
                        this._viewModel.ActiveRoiShape = shape;
                        return;
                    }
                }
            }

            e.Handled = true;
        }

        private void PaletteViewModel_PaletteChanged(object sender, EventArgs e)
        {
            OnRefreshDisplay();
        }       

        /// <summary>
        /// Keeps the drag area equal to the visible viewport, so items can only be dragged within
        /// what is shown.
        /// </summary>
        private void AOIVideoDiagram_ViewportChanged(object sender, PropertyEventArgs<Rect> e)
        {
            SetRestrictRect(e.NewValue);
        }

        private void imgVideoPane_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _prevCursor = Cursor;
            // A cross cursor is shown over the video pane, and the earlier cursor is kept for
            // MouseLeave.
            Cursor = Cursors.Cross;
        }

        private void imgVideoPane_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Cursor = _prevCursor;
        }

        private void OnRefreshDisplay()
        {
            // The null check covers calls that arrive after Dispose has cleared _viewModel.
            _viewModel?.RefreshPalette();
        }
        private void SetRestrictRect(Rect rect)
        {
            if (_aoiDraggingService != null)
            {
                _aoiDraggingService.DragAllowedArea = rect;
            }
        }

        /// <summary>
        /// Does nothing when the graph source is not a RoiGraphSource.
        /// </summary>
        private void RemoveRoi(RegionOfInterest roi)
        {
            (PCAOIVideoDiagram.GraphSource as RoiGraphSource)?.RemoveRoi(roi);
        }

        /// <summary>
        /// A connection-type ROI without geometry becomes a connection node; every other ROI,
        /// including a connection type that already has geometry, becomes a shape node. The node is
        /// added only if the graph source is a RoiGraphSource.
        /// </summary>
        private void DrawRoi(RegionOfInterest roi)
        {
            IRegionOfInterestNode roiNode;
            if (roi.RoiType.IsConnectionType() && roi.Geometry == null)
            {
                roiNode = new RegionOfInterestConnection(roi);
            }
            else
            {
                roiNode = new RegionOfInterestShape(roi);
            }
            (PCAOIVideoDiagram.GraphSource as RoiGraphSource)?.AddRoi(roiNode);
        }

        private void LoadRegionsOfInterest()
        {
            // Loops over a copied list of the configured ROIs and adds a node for each one to the
            // video diagram.
            foreach (RegionOfInterest roi in _viewModel.DeviceSettings.RoiConfiguration.Rois.ToList())
            {
                DrawRoi(roi);
            }
        }
        private void RegisterEvents()
        {
            _viewModel.RoiVM.ShapeComplete += RoiVM_ShapeComplete;
            // The handler attaches to the RoiConfiguration object present now, while
            // UnregisterEvents detaches from whichever object DeviceSettings holds at disposal
            // time.
            _viewModel.DeviceSettings.RoiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
            _viewModel.VideoPaneReset += OnVideoPaneReset;
        }

        private void UnregisterEvents()
        {
            _viewModel.VideoPaneReset -= OnVideoPaneReset;
            _viewModel.RoiVM.ShapeComplete -= RoiVM_ShapeComplete;
            // DeviceSettings may be null by disposal, so the ROI handler is detached only when it
            // exists.
            if (_viewModel.DeviceSettings != null)
            {
                _viewModel.DeviceSettings.RoiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
            }
        }
        private void OnVideoPaneReset(object sender, System.EventArgs e)
        {
            // When the view model resets the video pane, the ROI nodes are drawn again from the
            // device settings.
            LoadRegionsOfInterest();
        }

        private void PCAOIProcessingDiagram_Loaded(object sender, RoutedEventArgs e)
        {
            // The first ROI drawing waits for the processing diagram's Loaded event rather than
            // the constructor.
            LoadRegionsOfInterest();
        }

        private void RoiVM_ShapeComplete(object sender, ShapeCompleteEventArgs e)
        {
            // When the ROI view model finishes a shape, that shape's pixels are computed; a null
            // shape is ignored.
            if (e.Shape != null)
            {
                _viewModel.CalculateRoiPixels(e.Shape.RegionOfInterest);
            }
        }

        private void PCAOIVideoDiagram_Resize(object sender, ResizeRoutedEventArgs e)
        {
            // Each resized item that carries an ROI node recalculates its pixels, and the paused
            // frame is refreshed once for each such item.
            foreach (var item in e.Items)
            {
                var regionOfInterest = item.Content as IRegionOfInterestNode;
                if (regionOfInterest != null)
                {
                    _viewModel.CalculateRoiPixels(regionOfInterest.RegionOfInterest);
                    _viewModel.UpdatePausedFrame();
                }
            }
        }
        private void PCAOIVideoDiagram_Rotate(object sender, RotateRoutedEventArgs e)
        {
            // Same per-item recalculation as for resize, applied after a rotation.
            foreach (var item in e.Items)
            {
                var regionOfInterest = item.Content as IRegionOfInterestNode;
                if (regionOfInterest != null)
                {
                    _viewModel.CalculateRoiPixels(regionOfInterest.RegionOfInterest);
                    _viewModel.UpdatePausedFrame();
                }
            }
        }

        private void PCAOIVideoDiagram_Drag(object sender, DragRoutedEventArgs e)
        {
            // For connection items, the connection's start, end and control points are copied to
            // the region first, so the pixel calculation that follows uses the dragged positions.
            foreach (var item in e.Items)
            {
                var radDiagramConnection = item as RadDiagramConnection;
                if (radDiagramConnection != null)
                {
                   var regionOfInterest = item.Content as RegionOfInterestConnection;
                    if(regionOfInterest != null)
                    {
                        regionOfInterest.StartPoint = radDiagramConnection.StartPoint;
                        regionOfInterest.EndPoint = radDiagramConnection.EndPoint;
                        // A new collection is built from the diagram's points instead of sharing
                        // the connection's own list.
                        regionOfInterest.ConnectionPoints = new ObservableCollection<Point>(radDiagramConnection.ConnectionPoints);
                    }
                }
                // This runs for every item, so a connection bound to an ROI node is also
                // recalculated here after its points are copied.
                var roiShape = item.Content as IRegionOfInterestNode;
                if (roiShape != null)
                {
                    _viewModel.CalculateRoiPixels(roiShape.RegionOfInterest);
                    _viewModel.UpdatePausedFrame();
                }
            }
        }

        private void _manipulationService_ManipulationCompleted(object sender, ManipulationEventArgs e)
        {
            Point p = e.ManipulationPoint.Position;
            // The edit is cancelled when the point lies outside 0..VideoWidth by 0..VideoHeight.
            // The bounds are inclusive: with a 640x480 video, (641, 10) is rejected and (640, 480)
            // is kept.
            if (p.X < 0 || p.Y < 0 || p.X > _viewModel.VideoWidth || p.Y > _viewModel.VideoHeight)
            {
                e.Cancel = true;
                return;
            }

            // Only connection ROIs are updated; a point on any other content is left uncancelled
            // but not recorded.
            RegionOfInterestConnection regionOfInterest = e.Connection.Content as RegionOfInterestConnection;
            if (regionOfInterest != null)
            {
                // For a Line, moving one end first copies the opposite end from the connection to
                // the region and sets the moved end on the connection. The block below then sets
                // only the moved end on the region.
                if (regionOfInterest.RoiType == RoiType.Line)
                {
                    if (e.ManipulationPoint.Type == ManipulationPointType.StartPoint)
                    {
                        regionOfInterest.EndPoint = e.Connection.EndPoint;
                        e.Connection.StartPoint = p;
                    }
                    else if (e.ManipulationPoint.Type == ManipulationPointType.EndPoint)
                    {
                        regionOfInterest.StartPoint = e.Connection.StartPoint;
                        e.Connection.EndPoint = p;
                    }
                }

                // A control point is written back only when the service's PointIndex falls inside
                // the region's list; an index at or past Count is ignored.
                if (e.ManipulationPoint.Type == ManipulationPointType.StartPoint)
                {
                    regionOfInterest.StartPoint = p;
                }
                else if (e.ManipulationPoint.Type == ManipulationPointType.EndPoint)
                {
                    regionOfInterest.EndPoint = p;
                }
                else if (e.ManipulationPoint.Type == ManipulationPointType.ControlPoint && _manipulationService.PointIndex < regionOfInterest.ConnectionPoints.Count)
                {
                    regionOfInterest.ConnectionPoints[_manipulationService.PointIndex] = p;
                }

                // After any accepted point edit, the region's pixels are recalculated and the
                // paused frame is redrawn.
                _viewModel.CalculateRoiPixels(regionOfInterest.RegionOfInterest);
                _viewModel.UpdatePausedFrame();
            }
        }

        private void ROIToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the ROI toggle deselects rectangleShape.
            rectangleShape.IsSelected = false;
        }
    }
}
