/*
 * Runs the interactive creation of one region of interest. Activate takes the new RenderableRoi
 * and repeat flag from CreationActivationData; each mouse event over the image passes the
 * image-space position to the ROI, and a button-up adds a node. When the ROI reports it is
 * complete it is added to the ROI layer, announced, given a label position and, if repeat is on,
 * followed by a fresh ROI of the same type. With no ROI in progress, drawing switches the layer
 * back to Select mode.
 */
using System;
using DalneTec.UI.Wpf.D2D.Roi;
using SharpDX.Direct2D1;
using D2DDeviceContext = SharpDX.Direct2D1.DeviceContext;
using SDColor4 = SharpDX.Color4;

namespace DalneTec.UI.Wpf.D2D
{
    internal sealed class RoiBehaviourCreate : IRoiBehaviour
    {
        public bool IsManipulationActive
        {
            get { return true; }
        }

        public void Activate(RoiLayerState state, object activationData)
        {
            // Reset first, so activation data of any other type leaves nothing in progress and the
            // next draw returns to Select mode.
            _createRoi = null;
            var typedData = activationData as CreationActivationData;
            if (typedData == null)
            {
                return;
            }

            // The ROI gets the image size before any node is placed.
            typedData.CreationRoi.BaseImageSize = state.ThermalImageLayer.BaseImageSize;

            _createRoi = typedData.CreationRoi;
            _repeatRoiCreation = typedData.RepeatCreation;

            // clear roi selection
            if (state.SelectedRoi != null)
            {
                state.RoiLayer.SelectRoi(null, false);
            }
        }

        public void DrawModeSpecificFeatures(D2DDeviceContext deviceContext, RoiLayerState state)
        {
            if (_createRoi == null)
            {
                state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.Select, null);
                return;
            }
            // Background darkening turns on once the first node has been placed.
            state.BackgroundDarkenEnable = _createRoi.Nodes.Count > 0;
            SolidColorBrush drawingBrush = state.EditRoiBrush;
            _createRoi.DrawRegion(deviceContext, drawingBrush, state.ThermalImageLayer);
        }

        public void HandleMouseEvents(MouseEvent mouseEvent, RoiLayerState state)
        {
            // no new roi being created
            if (_createRoi == null)
            {
                return;
            }

            // Marked handled whenever creation is in progress, even when the pointer is off the
            // image.
            mouseEvent.Handled = true;
            ThermalImageLayer imageLayer = state.ThermalImageLayer;
            if (!imageLayer.IsOverImage(mouseEvent.Location, out SharpDX.Vector2 drawLocation))
            {
                return;
            }

            SharpDX.Vector2 imageXY = imageLayer.GetImageXYFromRotatedXY(drawLocation);
            // Every event type, not only button-up, updates the ROI with the current position.
            _createRoi.CreateMove(imageXY, state.ThermalImageLayer.BaseImageSize);

            // check for left button up - create new node/finish off region
            if (mouseEvent.EventType == MouseEvent.MouseEventType.Up)
            {
                // Checked before the node is added: with 100 ROIs already listed the click is
                // refused, and returning here skips the render request.
                if (state.RoisList.Count >= InterfaceConstants.MaxRoiPerDevice)
                {
                    state.RaiseRoiLimitExceededEvent();
                    return;
                }
                else
                {

                    // Returns true when this click completes the shape; the drawing-to-image scale
                    // is passed along with the position.
                    if (_createRoi.CreateNextNodeClick(imageXY, imageLayer.ScaleDrawToImage))
                    {
                        state.RoiLayer.AddRoi(_createRoi);
                        RenderableRoi createdRoi = _createRoi;
                        // Cleared before the created event is raised, so this behaviour no longer
                        // holds the ROI while handlers run.
                        _createRoi = null;
                        state.RaiseRoiCreatedEvent(createdRoi);

                        // ensure label shape is correct before calculating initial label position
                        state.RoiLayer.UpdateLabelFromRoi(createdRoi, false);

                        // some label types calculate the size, others specify
                        SharpDX.Size2F labelSize = createdRoi.RoiRenderableLabel?.GetManualLabelSize() ?? new SharpDX.Size2F(0f, 0f);

                        // define default label position - convert to WPF point for compatibility
                        if (createdRoi.LinkedRoi?.RoiLabel != null)
                        {
                            createdRoi.LinkedRoi.RoiLabel.Position = createdRoi.GetDefaultLabelLocation(labelSize, imageLayer).ToWPFPoint();
                        }

                        // update the label, taking into account new roi location (shape & position must be defined to calculate label relative pos)
                        state.RoiLayer.UpdateLabelFromRoi(createdRoi, true);

                        // The copy needs a public parameterless constructor on the ROI's type;
                        // without one GetConstructor returns null and the Invoke call throws.
                        if (_repeatRoiCreation)
                        {
                            // create a copy of the roi of the same type
                            RenderableRoi repeatCreationRoi = (RenderableRoi)createdRoi.GetType().GetConstructor(Type.EmptyTypes).Invoke(null);
                            state.RoiLayer.CreateRoi(repeatCreationRoi, _repeatRoiCreation);
                        }
                    }
                }
            }

            // Reached for every handled event over the image except a click refused at the ROI
            // limit.
            state.RenderRequired = true;
        }

        // results in the roi being added to the layer when creation is complete
        private RenderableRoi _createRoi;
        private bool _repeatRoiCreation;     

        /// <summary>
        /// The only activationData type Activate accepts.
        /// </summary>
        internal class CreationActivationData
        {
            public CreationActivationData(RenderableRoi creationRoi, bool repeatCreation)
            {
                CreationRoi = creationRoi;
                RepeatCreation = repeatCreation;
            }
            public RenderableRoi CreationRoi { get; }
            public bool RepeatCreation { get; }
        }
    }
}
