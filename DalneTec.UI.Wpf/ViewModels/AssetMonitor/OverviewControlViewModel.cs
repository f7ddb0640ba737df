/*
 * Drives the asset monitor overview: a background image with camera shapes laid over it, coloured
 * by alarm state. The constructor subscribes to camera status and maximum temperature events, and
 * Initialise must then be called to load the alarm manager, image, device names and saved shapes.
 * The nodes in GraphSource are the shared state. Status events recolour them, user edits move or
 * swap them, and SaveOverviewLayout rebuilds the settings list from them. Dispose removes the
 * constructor's subscriptions and the device change handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.Processors.Applications.AssetMonitor;
using DalneTec.Processors.Applications.AssetMonitor.Alarms;
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.Resources;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams.Extensions;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Map;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class OverviewControlViewModel: MessageViewModel, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Both tokens are kept only so that Dispose can unsubscribe the matching handlers.
        /// </summary>
        private readonly SubscriptionToken _token;
        private readonly SubscriptionToken _token2;
        /// <summary>
        /// Resolved in Initialise rather than the constructor, so Alarms returns null until then.
        /// </summary>
        private AlarmManager _alarmManager;

        /// <summary>
        /// Names of configured devices, filled in Initialise and then kept in step by
        /// UpdateCameraList.
        /// </summary>
        private ObservableCollection<string> _cameras = new ObservableCollection<string>();
        private BitmapImage _currentImage = null;
        private bool _isEditing;
        private double _maximumTemperature;
        private string _maximumCamera;
        /// <summary>
        /// Each node is one camera shape; the saved layout is rebuilt from these nodes, not tracked
        /// separately.
        /// </summary>
        private ObservableGraphSourceBase<OverviewCameraViewModel, LinkViewModelBase<NodeViewModelBase>> _graphSource = new ObservableGraphSourceBase<OverviewCameraViewModel, LinkViewModelBase<NodeViewModelBase>>();

        public IDialogService ExceptionWindowDialog { get; set; }

        public OverviewControlViewModel()
        {
            // Without a location provider, the instance is left with no aggregator, no
            // subscriptions and no browse command.
            if (!ServiceLocator.IsLocationProviderSet)
            {
                return;
            }

            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // UIThread delivery lets the handlers change brushes and graph nodes that the view is
            // bound to.
            _token = _eventAggregator.GetEvent<CameraStatusEvent>().Subscribe(OnCameraStatusEvent, ThreadOption.UIThread);
            _token2 = _eventAggregator.GetEvent<MaximumTemperatureEvent>().Subscribe(OnMaximumTemperatureEvent, ThreadOption.UIThread);

            OverviewPathCommand = new DelegateCommand(OnBrowseOverview);
        }
        
        public ICommand OverviewPathCommand { get; private set; }

        /// <summary>
        /// Read live from settings on every get; OnBrowseOverview raises the change after storing a
        /// new path.
        /// </summary>
        public string OverviewImagePath
        {
            get
            {
                return AppSettings.AssetManagerSettings.Overview.BackgroundImageLocation;
            }
        }

        public BitmapImage CurrentImage
        {
            get { return _currentImage; }
            set
            {
                _currentImage = value;
                RaisePropertyChanged("CurrentImage");
            }
        }

        public ObservableCollection<string> Cameras
        {
            get { return _cameras; }
            set { _cameras = value; RaisePropertyChanged("Cameras"); }
        }

        /// <summary>
        /// Each read returns a fresh copy of the manager's alarms, so later changes show only after
        /// "Alarms" is raised again.
        /// </summary>
        public ObservableCollection<AssetMonitorAlarm> Alarms
        {
            get
            {
                if (_alarmManager != null)
                {
                    return new ObservableCollection<AssetMonitorAlarm>(_alarmManager.Alarms);
                }
                return null;
            }
        }

        public ObservableGraphSourceBase<OverviewCameraViewModel, LinkViewModelBase<NodeViewModelBase>> GraphSource
        {
            get
            {
                return _graphSource;
            }
            set
            {
                _graphSource = value;
                RaisePropertyChanged("GraphSource");
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                _isEditing = value;
                RaisePropertyChanged("IsEditing");
                // Pushes the flag to every existing node; nodes created later copy IsEditing at
                // construction instead.
                SetCameraEditingMode(value);
            }
        }

        public double MaximumTemperature
        {
            get { return _maximumTemperature; }
            set { _maximumTemperature = value; 
                RaisePropertyChanged("MaximumTemperature");
            }
        }

        public string MaximumCamera
        {
            get { return _maximumCamera; }
            set { _maximumCamera = value; 
                RaisePropertyChanged("MaximumCamera");
            }
        }

        /// <summary>
        /// The background is loaded only when the stored path is non-empty and the file exists;
        /// otherwise CurrentImage stays null.
        /// </summary>
        internal void Initialise()
        {
            var settings = AppSettings.AssetManagerSettings;

            _alarmManager = ServiceLocator.Current.GetInstance<AlarmManager>();
            RaisePropertyChanged("Alarms");

            var backFile = settings.Overview.BackgroundImageLocation;
            if (!string.IsNullOrEmpty(backFile) && File.Exists(backFile))
            {
                CurrentImage = new BitmapImage(new Uri(backFile));
            }

            // The handler is attached before the initial fill, so later adds and removes reach
            // Cameras through UpdateCameraList.
            AppSettings.DeviceSettings.DeviceConfigurationChanged += UpdateCameraList;
            foreach (var device in AppSettings.DeviceSettings.Devices)
            {
                Cameras.Add(device.DeviceName);
            }

            // Each saved shape gets a new Guid ID here, so node IDs differ between sessions; only
            // the name, geometry and orientation carry over.
            foreach (var overviewCam in settings.OverviewCameras)
            {
                GraphSource.AddNode(new OverviewCameraViewModel
                {
                    ID=Guid.NewGuid().ToString(),
                    CameraName = overviewCam.Name, 
                    Orientation=overviewCam.Orientation,
                    Background = Brushes.Green,
                    Position = new Point(overviewCam.XPosition, overviewCam.YPosition),
                    Width = overviewCam.Width,
                    Height = overviewCam.Height,
                    RotationAngle = overviewCam.Rotation
                });
            }

            // Both events identify nodes by their Guid ID, not by camera name.
            _eventAggregator.GetEvent<Events.OverviewCameraDeletedEvent>().Subscribe(OnRemoveCamera);
            _eventAggregator.GetEvent<Events.OverviewCameraShapeChangeEvent>().Subscribe(OnCameraShapeChange);

            RaisePropertyChanged("Cameras");

            RaisePropertyChanged("GraphSource");
        }

        public void OnCameraDoubleClick(string cameraName)
        {
            _eventAggregator.GetEvent<Events.OverviewCameraSelectedEvent>().Publish(cameraName);
        }

        /// <summary>
        /// Only Add and Remove change anything; any other change type just raises the notification.
        /// </summary>
        public void UpdateCameraList(object sender, DeviceConfigurationChangedEventArgs args)
        {
            switch (args.DeviceChangeType)
            {
                case DeviceChangeType.Add:
                    Cameras.Add(args.Device.DeviceName);
                    break;
                case DeviceChangeType.Remove:
                    // For a removed device, its name and every shape showing it go, and the
                    // reduced layout is saved at once.
                    Cameras.Remove(args.Device.DeviceName);
                    //remove any overview camera shapes that are there
                    var shapesToRemove = GraphSource.InternalItems.Where(c => c.CameraName == args.Device.DeviceName).ToList();
                    foreach (var shape in shapesToRemove)
                    {
                        GraphSource.RemoveItem(shape);
                    }
                    SaveOverviewLayout();
                    break;
            }
            RaisePropertyChanged("Cameras");
        }

        private void SetCameraEditingMode(bool isEditing)
        {
            // Items can hold non-camera entries, so the cast skips anything that is not an
            // OverviewCameraViewModel.
            foreach (var item in _graphSource.Items)
            {
                var camera = item as OverviewCameraViewModel;
                if (camera != null)
                {
                    camera.IsEditingEnabled = isEditing;
                }
            }
        }

        private void OnCameraStatusEvent(CameraAlarmStatus status)
        {
            // A camera can have several shapes, such as a top and a side view, and every one of
            // them is recoloured.
            foreach (var camera in GraphSource.InternalItems.Where(c => c.CameraName == status.Name))
            {
                camera.Background = CameraAlarmStatusToBrush(status);
            }
        }

        private void OnMaximumTemperatureEvent(MaximumTemperatureStatus status)
        {
            MaximumTemperature = status.Temperature;
            MaximumCamera = status.CameraId;
            // The flag is set on every node: true where the name matches the hottest camera, false
            // elsewhere. With status CameraId "Cam2", both Cam2 shapes light up and all others
            // clear.
            GraphSource.InternalItems.ForEach(c=> c.IsHighestTemp = c.CameraName == status.CameraId);
        }

        public void AddOverviewCamera(string cameraName, string orientation)
        {
            var node = new OverviewCameraViewModel();
            if (orientation == StringResources.AssetMonitor_OverviewTop)
            {
                node = new OverviewCameraViewModel
                {
                    ID = Guid.NewGuid().ToString(),
                    CameraName = cameraName,
                    Orientation = CameraOrientation.TopDown,
                    Position = new Point(200,200),
                    IsEditingEnabled = IsEditing
                };
            }
            else if (orientation == StringResources.AssetMonitor_OverviewSide)
            {
                node = new OverviewCameraViewModel
                {
                    ID = Guid.NewGuid().ToString(),
                    CameraName = cameraName,
                    Orientation = CameraOrientation.Side,
Position = new Point(200,200),
                    IsEditingEnabled = IsEditing
                };
            }
            else if (orientation == StringResources.AssetMonitor_OverviewBack)
            {
                node = new OverviewCameraViewModel
                {
                    ID=Guid.NewGuid().ToString(),
                    CameraName = cameraName,
                    Orientation = CameraOrientation.Rear,
                    Position = new Point(200,200),
                    IsEditingEnabled = IsEditing
                };
            }

            // The colour comes from the current alarm state, so a new shape is correct before the
            // next status event arrives.
            var status = _alarmManager.GetCameraAlarmStatus(cameraName);
            node.Background = CameraAlarmStatusToBrush(status);
            GraphSource.AddNode(node);
            // The layout is saved as soon as the node is added.
            SaveOverviewLayout();
            RaisePropertyChanged("GraphSource");
        }

        private Brush CameraAlarmStatusToBrush(CameraAlarmStatus status)
        {
            // Alarm and every unlisted state map to red, so an unrecognised state is shown like an
            // alarm.
            switch (status.State)
            {
                case CameraAlarmStatus.Status.Good:
                    return Brushes.Green;
                case CameraAlarmStatus.Status.Unknown:
                    return Brushes.Blue;
                case CameraAlarmStatus.Status.Alarm:
                    return Brushes.Red;
                default:
                    return Brushes.Red;
            }
        }

        private void OnBrowseOverview()
        {
            try
            {
                // The filter offers two entries: common image types first, then all files.
                var fileDialog = new RadOpenFileDialog()
                {
                    Filter = StringResources.AssetMonitor_OverviewImageFilter + "|*.png;*.jpg;*.jpeg;*.bmp|" + StringResources.AssetMonitor_OverviewAllFilter + "|*.*",
                    Multiselect = false
                };

                var result = fileDialog.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    // The path is stored even if the file is missing; the displayed image changes
                    // only when the file exists.
                    AppSettings.AssetManagerSettings.Overview.BackgroundImageLocation = fileDialog.FileName;
                    if (!String.IsNullOrEmpty(fileDialog.FileName) && File.Exists(fileDialog.FileName))
                    {
                        CurrentImage = new BitmapImage(new Uri(fileDialog.FileName));
                    }

                    RaisePropertyChanged("OverviewImagePath");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, then shown through ExceptionWindowDialog, which must be
                // assigned before browsing.
                ErrorLogService.Error(this.GetType(), "Error opening background file", ex, "OnBrowseOverview");
                var exceptionViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionViewModel);
            }
        }

        /// <summary>
        /// The stored list is cleared and rebuilt from the current nodes, so a node removed from
        /// GraphSource drops out of settings here.
        /// </summary>
        public void SaveOverviewLayout()
        {
            var settings = AppSettings.AssetManagerSettings;
            settings.OverviewCameras.Clear();

            foreach (var camera in GraphSource.InternalItems)
            {
                settings.OverviewCameras.Add(new AssetManagerOverviewCameraSettings
                {
                    Id = camera.CameraName,
                    Name = camera.CameraName,
                    XPosition = camera.Position.X,
                    YPosition = camera.Position.Y,
                    Width = camera.Width,
                    Height = camera.Height,
                    Rotation = camera.RotationAngle,
                    Orientation = camera.Orientation
                });
            }
            // The same settings object is assigned back, so whatever the AppSettings setter does
            // runs for the changed list.
            AppSettings.AssetManagerSettings = settings;
        }

        /// <summary>
        /// These update methods change only the node; nothing is persisted until SaveOverviewLayout
        /// runs. An unknown ID is ignored.
        /// </summary>
        public void UpdateCameraPosition(string id, Point position)
        {
            var camera = GraphSource.InternalItems.FirstOrDefault(c => c.ID == id);
            if (camera != null)
            {
                camera.Position = position;
            }

        }

        public void UpdateCameraSize(string id, double width, double height)
        {
            var camera = GraphSource.InternalItems.FirstOrDefault(c => c.ID == id);
            if (camera != null)
            {
                camera.Width = width;
                camera.Height = height;
            }
        }

        public void UpdateCameraAngle(string id, double angle)
        {
            var camera = GraphSource.InternalItems.FirstOrDefault(c => c.ID == id);
            if (camera != null)
            {
                camera.RotationAngle = angle;
            }
        }

        /// <summary>
        /// The argument is the node's Guid ID, so only that one shape is removed, not every shape
        /// of the camera.
        /// </summary>
        private void OnRemoveCamera(string cameraId)
        {
            var node = GraphSource.InternalItems.FirstOrDefault(c => c.ID == cameraId);
            if (node != null)
            {
                GraphSource.RemoveItem(node);
                SaveOverviewLayout();
            }
        }

        /// <summary>
        /// info[0] names the shape and info[1] holds the node ID. For {"Side", id}, the node with
        /// that ID becomes a Side shape; an unrecognised name falls back to TopDown.
        /// </summary>
        private void OnCameraShapeChange(string[] info)
        {
            var id = info[1];
            foreach (var node in this.GraphSource.InternalItems)
            {
                if (node.ID == id)
                {
                    var orientation = CameraOrientation.TopDown;
                    if (info[0] == "Top")
                    {
                        orientation = CameraOrientation.TopDown;
                    }
                    else if (info[0] == "Side")
                    {
                        orientation = CameraOrientation.Side;
                    }
                    else if (info[0] == "Rear")
                    {
                        orientation = CameraOrientation.Rear;
                    }

                    // Orientation raises no change notification, so a new node carrying the old
                    // ID, geometry and colour is swapped in, letting the graph show the new shape.
                    var replacement = new OverviewCameraViewModel
                    {
                        RotationAngle = node.RotationAngle,
                        Background = node.Background,
                        CameraName = node.CameraName,
                        ID = node.ID,
                        Position = node.Position,
                        Width = node.Width,
                        Height = node.Height,
                        Orientation = orientation,
                        IsEditingEnabled = IsEditing
                    };
                    // The replacement is added before the old node is removed, and the break stops
                    // the loop over the collection that has just changed.
                    GraphSource.AddNode(replacement);
                    GraphSource.RemoveItem(node);
                    SaveOverviewLayout();
                    break;
                }
            }
        }

        #region IDisposable
        private bool _disposed;

        public override void Dispose()
        {
            // The subscriptions are released before the base class disposes.
            Dispose(true);
            base.Dispose();
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _eventAggregator.GetEvent<CameraStatusEvent>().Unsubscribe(_token);
                _eventAggregator.GetEvent<MaximumTemperatureEvent>().Unsubscribe(_token2);
                // Guards the handler removal against AppSettings being null at disposal time.
                if (AppSettings != null)
                {
                    AppSettings.DeviceSettings.DeviceConfigurationChanged -= UpdateCameraList;
                }
            }

            _disposed = true;
        }

        #endregion
    }
}
