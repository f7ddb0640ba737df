/*
 * Implements the edit behaviour for one selected region whose label can be dragged. Drawing
 * outlines the selected region, its label and the label's hit box, plus any other region under the
 * pointer. Mouse handling is a two-state machine. While idle, moves update the hover and cursor, a
 * press on the label hit box starts a label drag, and a release re-selects, extends to a
 * multi-selection or returns to Select mode. While dragging, moves reposition the label and a
 * release ends the drag. When no region is selected, both drawing and mouse handling switch the
 * layer back to Select mode.
 */
using DalneTec.UI.Wpf.D2D.Roi;

namespace DalneTec.UI.Wpf.D2D;

internal sealed class RoiBehaviourLabelSelected : IRoiBehaviour
{
    private enum ManipulationModes
    {
        None,
        MoveLabel,
    }
    
    /// <summary>
    /// Holds the drag state between mouse events, so a press, the moves that follow and the release
    /// are handled as one gesture; Activate resets it.
    /// </summary>
    private ManipulationModes _manipulationMode = ManipulationModes.None;

    public bool IsManipulationActive => _manipulationMode != ManipulationModes.None;

    /// <summary>
    /// Clears any hover and drag state left from before activation, then raises the label-selected
    /// event for the current selection.
    /// </summary>
    public void Activate(RoiLayerState state, object activationData)
    {
        state.HighlightedRoi = null;
        _manipulationMode = ManipulationModes.None;
        state.RaiseRoiLabelSelectedEvent(state.SelectedRoi);
    }
    
    public void DrawModeSpecificFeatures(SharpDX.Direct2D1.DeviceContext deviceContext, RoiLayerState state)
    {
        // With no selection there is nothing to draw or edit here, so the layer is sent back to
        // Select mode and this frame draws nothing.
        if (state.SelectedRoi == null)
        {
            state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.Select, null);
            return;
        }

        state.BackgroundDarkenEnable = true;

        var tl = state.ThermalImageLayer;

        // Highlighted ROI
        var highlightedRoi = state.HighlightedRoi;
        // The hovered region is drawn first so that the selected region, drawn next with the edit
        // brush, ends up on top where the two overlap.
        if (highlightedRoi != null)
        {
            highlightedRoi.DrawRegion(deviceContext, state.HighlightRoiBrush,tl);
            highlightedRoi.RoiRenderableLabel.DrawLabel(deviceContext, state);
        }
                
        // Selected ROI
        var selectedRoi = state.SelectedRoi;
                
        selectedRoi.DrawRegion(deviceContext,state.EditRoiBrush,tl);
        selectedRoi.RoiRenderableLabel.DrawLabel(deviceContext,state);
        // Uses the same GetRenderHitBox(tl, true) call as the mouse hit tests, so the 3-wide
        // outline marks exactly the area where a press starts a label drag.
        deviceContext.DrawRectangle(selectedRoi.RoiRenderableLabel.GetRenderHitBox(tl, true),state.EditRoiBrush, 3);
    }

    /// <summary>
    /// Render-space offset from the label anchor to the press point. Subtracting it during moves
    /// keeps the label at the grab point. Example: press at (110,60) with the label at (100,50)
    /// gives an offset of (10,10), so a move to (150,90) places the label at render (140,80).
    /// </summary>
    private SharpDX.Mathematics.Interop.RawVector2 _mouseDownOffset;

    public void HandleMouseEvents(MouseEvent mouseEvent, RoiLayerState state)
    {
        var selectedRoi = state.SelectedRoi;
        if (selectedRoi == null)
        {
            state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.Select, null);
            return;
        }
                
        var tl = state.ThermalImageLayer;
        // Region hit tests use this image-space point, while the label hit box is tested against
        // the render-space mouseEvent.Location.
        var imgLoc = tl.GetImageXYFromRenderXY(mouseEvent.Location);
        mouseEvent.Cursor = System.Windows.Input.Cursors.Cross;
        if (_manipulationMode == ManipulationModes.None)  
        {
            switch (mouseEvent.EventType)
            {
                case MouseEvent.MouseEventType.Move:
                {
                    // The selected region is excluded from the hover because it is already drawn
                    // with the edit brush.
                    var highlightedRoi = state.RoisList.GetFirstRoiAt(imgLoc, tl);
                    if (highlightedRoi != null)
                    {
                        mouseEvent.Cursor = System.Windows.Input.Cursors.Arrow;
                    }
                    if (highlightedRoi == selectedRoi)
                        highlightedRoi = null;

                    state.HighlightedRoi = highlightedRoi;

                    // This check runs last, so over the label the ScrollAll cursor replaces the
                    // Arrow set for a region underneath.
                    if (selectedRoi.RoiRenderableLabel.GetRenderHitBox(tl, true).Contains(mouseEvent.Location))
                    {
                        mouseEvent.Cursor = System.Windows.Input.Cursors.ScrollAll;
                    }
                    
                    
                    break;
                }
                case MouseEvent.MouseEventType.Down: // mouse down
                {
                    // A press outside the label starts nothing, but it is still marked handled.
                    if (selectedRoi.RoiRenderableLabel.GetRenderHitBox(tl,true).Contains(mouseEvent.Location))
                    {
                        _manipulationMode = ManipulationModes.MoveLabel;
                        var labelXY = tl.GetRenderXYFromImageXY( selectedRoi.RoiRenderableLabel.LabelLocation);
                        _mouseDownOffset = mouseEvent.Location - labelXY;
                    }

                    mouseEvent.Handled = true;
                    break;
                }
                case MouseEvent.MouseEventType.Up:
                {
                    // A release over the selected region passes it to SelectRoi again and skips
                    // the hover checks below.
                    if (state.SelectedRoi.IsOverRoi(imgLoc, tl.ScaleDrawToImage))
                    {
                        state.RoiLayer.SelectRoi(selectedRoi);
                        break;  
                    }
                    // With Ctrl, a release on another region adds it to SelectedRois and switches
                    // to MultiSelected. Without Ctrl, that region is selected instead. A release
                    // over empty space returns to Select mode.
                    if (state.HighlightedRoi != null)
                    {
                        if (mouseEvent.ModifierKeys.Control)
                        {
                            state.SelectedRois.Add(state.HighlightedRoi);
                            state.HighlightedRoi = null;
                            state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.MultiSelected, null);
                            mouseEvent.Handled  = true;
                        }
                        else
                        {
                            state.RoiLayer.SelectRoi(state.HighlightedRoi);
                        }
                    }
                    else
                        state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.Select, null);
                    break;
                }
            }
        }
        else
        {
            // During a drag the hover is suppressed and the cursor stays ScrollAll, whatever lies
            // under the pointer.
            state.HighlightedRoi = null;
            mouseEvent.Cursor = System.Windows.Input.Cursors.ScrollAll;
            switch (mouseEvent.EventType)
            {
                case MouseEvent.MouseEventType.Up:
                {
                    // Any release ends the drag; the label keeps the position set by the last
                    // move.
                    _manipulationMode = ManipulationModes.None;
                    break;
                }
                case MouseEvent.MouseEventType.Move:
                {
                    // This point is in render space: the pointer minus the grab offset gives the
                    // label anchor, which is then converted to image coordinates.
                    var mouseImgLoc = mouseEvent.Location - _mouseDownOffset;
                    var labelImgPos = tl.GetImageXYFromRenderXY(mouseImgLoc);
                    selectedRoi.RoiRenderableLabel.MoveLabelTo(labelImgPos ,tl);
                    // Copies the new label location into the linked region's label position as a
                    // WPF point.
                    selectedRoi.LinkedRoi.RoiLabel.Position = selectedRoi.RoiRenderableLabel.LabelLocation.ToWPFPoint();
                    break;
                }
            }
  
        }

    }
}
