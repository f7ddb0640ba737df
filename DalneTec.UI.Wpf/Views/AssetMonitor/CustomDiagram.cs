/*
 * Diagram that turns each OverviewCameraViewModel item into a camera shape chosen by its
 * orientation, copying layout values once and binding background, highest-temperature and editing
 * flags one way so they follow the view model. Every shape gets the same two lazily built
 * commands, which forward delete and shape-change requests as Prism events through the event
 * aggregator. When no service locator is set, for example at design time, the aggregator stays
 * null and both commands do nothing.
 */
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using System.Windows.Data;
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.ViewModels.AssetMonitor;
using static DalneTec.UI.Wpf.ViewModels.AssetMonitor.Events;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.UI.Wpf.Views.AssetMonitor
{
    public class CustomDiagram : RadDiagram
    {
        #region Members

        /// <summary>
        /// Null when the constructor returns early; the handlers below use null-conditional calls
        /// for that case.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        private DelegateCommand<string> _deleteCameraCommand;
        private DelegateCommand<string[]> _changeCameraShapeCommand;

        #endregion Members

        #region Constructors

        public CustomDiagram()
        {
            if (!ServiceLocator.IsLocationProviderSet)
            {
                return;
            }

            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        }

        #endregion Constructors

        #region Public properties

        public System.Windows.Input.ICommand DeleteCommand
        {
            get
            {
                // Built on first access and cached, so every shape created below shares the one
                // command instance.
                return _deleteCameraCommand ?? (_deleteCameraCommand = new DelegateCommand<string>(OnDeleteCamera));
            }
        }

        public System.Windows.Input.ICommand ChangeShapeCommand
        {
            get
            {
                return _changeCameraShapeCommand ?? (_changeCameraShapeCommand = new DelegateCommand<string[]>(OnChangeCameraShape));
            }
        }

        #endregion Public properties

        #region Methods

        /// <summary>
        /// Items that are already one of the three camera shapes serve as their own containers; any
        /// other item goes to GetShapeContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnShapeContainerOverride(object item)
        {
            return (item is OverviewCameraSide || item is OverviewCameraFront || item is OverviewCameraBack);
        }

        protected override IShape GetShapeContainerForItemOverride(object item)
        {
            // Direct cast: an item that is not an OverviewCameraViewModel throws
            // InvalidCastException here.
            var camera = (OverviewCameraViewModel)item;
            OverviewCameraBase overviewShape = null;

            // Right maps to the side shape, Back to the back shape and Left to the front shape;
            // any other orientation leaves overviewShape null.
            switch (camera.Orientation)
            {
                case CameraOrientation.Right:
                    // ID, name, position, size and rotation are copied once, so later changes to
                    // them in the view model do not reach this shape.
                    overviewShape = new OverviewCameraSide
                    {
                        ID = camera.ID,
                        CameraName = camera.CameraName,
                        Position = camera.Position,
                        Width = camera.Width,
                        Height = camera.Height,
                        RotationAngle = camera.RotationAngle,
                        DeleteCommand = DeleteCommand,
                        ChangeShapeCommand = ChangeShapeCommand,
                        IsMaxTemperature = camera.IsHighestTemp,
                        IsEditingEnabled = camera.IsEditingEnabled
                    };
                    break;
                case CameraOrientation.Back:
                    overviewShape = new OverviewCameraBack
                    {
                        ID = camera.ID,
                        CameraName = camera.CameraName,
                        Position = camera.Position,
                        Width = camera.Width,
                        Height = camera.Height,
                        RotationAngle = camera.RotationAngle,
                        DeleteCommand = DeleteCommand,
                        ChangeShapeCommand = ChangeShapeCommand,
                        IsMaxTemperature = camera.IsHighestTemp,
                        IsEditingEnabled = camera.IsEditingEnabled
                    };
                    break;
                case CameraOrientation.Left:
                    overviewShape = new OverviewCameraFront
                    {
                        ID = camera.ID,
                        CameraName = camera.CameraName,
                        Position = camera.Position,
                        Width = camera.Width,
                        Height = camera.Height,
                        RotationAngle = camera.RotationAngle,
                        DeleteCommand = DeleteCommand,
                        ChangeShapeCommand = ChangeShapeCommand,
                        IsMaxTemperature = camera.IsHighestTemp,
                        IsEditingEnabled = camera.IsEditingEnabled
                    };
                    break;
            }

            if (overviewShape != null)
            {
                // One-way bindings keep these three properties tracking the view model; the
                // bindings on IsMaxTemperature and IsEditingEnabled replace the values set in the
                // initializer.
                var binding = new Binding("Background");
                binding.Source = camera;
                binding.Mode = BindingMode.OneWay;
                overviewShape.SetBinding(System.Windows.Controls.Control.BackgroundProperty, binding);

                binding = new Binding("IsHighestTemp");
                binding.Source = camera;
                binding.Mode = BindingMode.OneWay;
                overviewShape.SetBinding(OverviewCameraBase.IsMaxTemperatureProperty, binding);

                binding = new Binding("IsEditingEnabled");
                binding.Source = camera;
                binding.Mode = BindingMode.OneWay;
                overviewShape.SetBinding(OverviewCameraBase.IsEditingEnabledProperty, binding);
            }

            // Fallback for unmatched orientations: a default side shape with no copied values,
            // bindings or commands.
            return overviewShape ?? new OverviewCameraSide();
        }

        private void OnDeleteCamera(string cameraId)
        {
            // Publishes the command's string parameter on OverviewCameraDeletedEvent; nothing
            // happens when the aggregator is null.
            _eventAggregator?.GetEvent<OverviewCameraDeletedEvent>()?.Publish(cameraId);
        }

        private void OnChangeCameraShape(string[] info)
        {
            // Forwards the string array unchanged on OverviewCameraShapeChangeEvent.
            _eventAggregator?.GetEvent<OverviewCameraShapeChangeEvent>().Publish(info);
        }

        #endregion Methods
    }
}
