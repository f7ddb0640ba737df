/*
 * Implements editing of several selected regions at once. Activate falls back to a single
 * selection or none when fewer than two regions are selected. Otherwise it computes the
 * image-space bounding box of all their nodes. Drawing fades everything outside that box, outlines
 * it, and draws each selected region plus any hovered one. Mouse handling tracks which buttons
 * changed since the previous event. A press on a selected region starts a drag that moves every
 * selected region and label by the same clamped step, and Ctrl with clicks adds, removes or
 * reorders regions. The box is shifted by drags and recomputed from nodes only in Activate.
 */
using System.Linq;
using System.Windows.Input;
using DalneTec.UI.Wpf.D2D.Roi;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.D2D;

internal sealed class RoiBehaviourMultiSelected : IRoiBehaviour
{
    private enum ManipulationModes
    {
        None,
        DragMove
    }

    
    private ManipulationModes _manipulationMode = ManipulationModes.None;

    public bool IsManipulationActive => _manipulationMode != ManipulationModes.None;
    
    /// <summary>
    /// Image-space bounding box of the selection. Activate computes it, drags shift it, and drawing
    /// converts it to render space.
    /// </summary>
    private SharpDX.RectangleF _multiSelectRect = SharpDX.RectangleF.Empty;

    public void Activate(RoiLayerState state, object activationData)
    {
        _manipulationMode = ManipulationModes.None;
        // Zero selected regions clears the selection and one falls back to single selection; only
        // two or more stay in this mode with a box.
        switch (state.SelectedRois.Count)
        {
            case 0:
                state.RoiLayer.SelectRoi(null);
                break;
            case 1:
                state.RoiLayer.SelectRoi(state.SelectedRois.First());
                break;
            default:
                // The minimum starts at the image size and the maximum at zero, so the nodes pull
                // both in. Example: nodes (10,20) and (40,5) give X=10, Y=5, W=30, H=15.
                var topLeft = new SharpDX.Vector2(state.ThermalImageLayer.BaseImageSize.Width, state.ThermalImageLayer.BaseImageSize.Height);
                var bottomRight = SharpDX.Vector2.Zero;
                foreach (var roi in state.SelectedRois)
                {
                    foreach (var node in roi.Nodes)
                    {
                        topLeft = SharpDX.Vector2.Min(node, topLeft);
                        bottomRight = SharpDX.Vector2.Max(node, bottomRight);
                    }
                }
                _multiSelectRect = new SharpDX.RectangleF(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
                break;
        }
    
    }

    public void DrawModeSpecificFeatures(SharpDX.Direct2D1.DeviceContext deviceContext, RoiLayerState state)
    {
        var hl = state.HighlightedRoi;
        var editBrush = state.EditRoiBrush;
        var tl = state.ThermalImageLayer;
        
        state.BackgroundDarkenEnable = true;
        // The four fills cover the strips above, below, left and right of the box within the
        // displayed image, leaving the box itself unfaded. The side strips span only the box
        // height so the corners are not filled twice.
        var multiSelectRect = state.ThermalImageLayer.GetRenderRectFromImageRect(_multiSelectRect);
        var displayed = state.ThermalImageLayer.DrawingLocation;
        var fillBrush = state.MultiSelectFadeBrush;
        deviceContext.FillRectangle(new SharpDX.RectangleF(displayed.Left, displayed.Top, displayed.Width, multiSelectRect.Top - displayed.Top), fillBrush);
        deviceContext.FillRectangle(new SharpDX.RectangleF(displayed.Left, multiSelectRect.Bottom, displayed.Width, displayed.Bottom - multiSelectRect.Bottom), fillBrush);
        deviceContext.FillRectangle(new SharpDX.RectangleF(displayed.Left, multiSelectRect.Top, multiSelectRect.Left - displayed.Left, multiSelectRect.Height), fillBrush);
        deviceContext.FillRectangle(new SharpDX.RectangleF(multiSelectRect.Right, multiSelectRect.Top, displayed.Right - multiSelectRect.Right, multiSelectRect.Height), fillBrush);
        deviceContext.DrawRectangle(multiSelectRect, state.MultiSelectLineBrush, 3);
        
        // Selected regions are drawn over the fade, and the hovered region is drawn last so it
        // sits on top.
        foreach (var roi in state.SelectedRois)
        {
            roi.DrawRegion(deviceContext,editBrush,tl);
            roi.RoiRenderableLabel.DrawLabel(deviceContext,state);
        }

        if (hl == null)
            return;
        
        hl.DrawRegion(deviceContext,state.HighlightRoiBrush,tl);
        hl.RoiRenderableLabel.DrawLabel(deviceContext,state);
    }

    /// <summary>
    /// Button mask from the previous event. XOR with the new mask gives the bits that changed, e.g.
    /// previous 0 and current 2 give bm = 2. The test bm == 2 means exactly that one bit changed.
    /// </summary>
    private int _buttonMask = 0;
    /// <summary>
    /// Image-space pointer position at the previous drag step, used to compute each move delta.
    /// </summary>
    private SharpDX.Vector2 _mouseLastLoc = SharpDX.Vector2.Zero;
    
    public void HandleMouseEvents(MouseEvent mouseEvent, RoiLayerState state)
    {
        var imgXY = state.ThermalImageLayer.GetImageXYFromRenderXY(mouseEvent.Location);
        var bs = state.ThermalImageLayer.BaseImageSize;
        mouseEvent.Cursor = System.Windows.Input.Cursors.Cross;
        var tl = state.ThermalImageLayer;
        
        // Must be computed before _buttonMask is overwritten on the next line.
        var bm = _buttonMask ^ mouseEvent.ButtonMask;  // bits that have been toggled
        _buttonMask = mouseEvent.ButtonMask;
        
        switch (mouseEvent.EventType)
        {
            case MouseEvent.MouseEventType.Move:
            {
                state.HighlightedRoi = null;

                if (_manipulationMode == ManipulationModes.DragMove)
                {
                    mouseEvent.Cursor = System.Windows.Input.Cursors.ScrollAll;
                    // The raw pointer delta moves the box, the box is confined to the image, and
                    // the step actually applied is re-derived from how far the box moved. So if
                    // confining leaves the box 5 units from where it started instead of 10, every
                    // region moves 5 and all keep their positions relative to the box.
                    var xyChange = imgXY - _mouseLastLoc;
                    var prevLoc = _multiSelectRect.Location;
                    _multiSelectRect.Location += xyChange;
                    
                    // Bounds run from 0 to size-1 in image coordinates.
                    var bounds = new SharpDX.RectangleF(0,0, bs.Width-1 , bs.Height-1);
                    _multiSelectRect = RenderableRoi.GeometryHelper.ConfineRectangle(_multiSelectRect, bounds);

                    xyChange = _multiSelectRect.Location - prevLoc;
                    
                    // Stores the raw pointer position even when the box was held back, so the next
                    // delta starts from where the pointer is.
                    _mouseLastLoc = imgXY;

                    foreach (var roi in state.SelectedRois)
                    {
                        roi.TranslateNodes(xyChange);
                        roi.RoiRenderableLabel?.MoveLabelBy(xyChange, tl);
                        roi.LinkedRoi.RoiLabel.Position = roi.RoiRenderableLabel.LabelLocation.ToWPFPoint();
                    }
                    // Notified once, after all selected regions have moved.
                    state.RoiLayer.NotifySelectedRegionChanged();

                    mouseEvent.Handled = true;
                }
                else
                {
                    // Selected regions are checked first: over one of them the cursor becomes
                    // ScrollAll and no hover is set. Otherwise the first visible, selectable,
                    // unselected region under the pointer becomes the hover and the method
                    // returns.
                    var imgFraction = tl.ScaleDrawToImage;
                    RenderableRoi hlo = null;
                    foreach (var roi in state.SelectedRois)
                    {
                        if (roi.IsOverRoi(imgXY, imgFraction))
                        {
                            hlo = roi;
                            mouseEvent.Cursor = System.Windows.Input.Cursors.ScrollAll;
                            mouseEvent.Handled = true;
                            break;
                        }
                    }
                    if (hlo == null)
                    {
                        foreach (var roi in state.RoisList.GetVisibleSelectableRois())
                        {
                            if (!state.SelectedRois.Contains(roi) && roi.IsOverRoi(imgXY, imgFraction))
                            {
                                state.HighlightedRoi = roi;
                                mouseEvent.Cursor = System.Windows.Input.Cursors.Arrow;
                                mouseEvent.Handled = true;
                                return;
                            }
                        }
                    }
                }
                break;
            }
            case MouseEvent.MouseEventType.Down:
            {
                // Ctrl with a change in that bit: when nothing is hovered, the last selected
                // region is removed and becomes the hover. Activate then recomputes the box, or
                // falls back to single or no selection if one or zero regions remain.
                if (mouseEvent.ModifierKeys.Control && bm == 2)
                {
                    if (state.HighlightedRoi == null)
                    {
                        // deleting last selection
                        state.HighlightedRoi = state.SelectedRois.Last();
                        state.SelectedRois.Remove(state.HighlightedRoi);
                        Activate(state, null);
                    }
                    mouseEvent.Handled  = true;
                    return;
                }

                // A plain press on a selected region starts a drag from the press point. A press
                // elsewhere starts nothing but is still handled.
                if (!mouseEvent.ModifierKeys.Control && _manipulationMode == ManipulationModes.None)
                {
                    foreach (var roi in state.SelectedRois)
                    {
                        if (roi.IsOverRoi(imgXY, tl.ScaleDrawToImage))
                        {
                            mouseEvent.Cursor = System.Windows.Input.Cursors.ScrollAll;
                            _manipulationMode = ManipulationModes.DragMove;
                            _mouseLastLoc = imgXY;
                            break;
                        }
                    }
                }

                mouseEvent.Handled = true;
                break;
            }
            case MouseEvent.MouseEventType.Up:
            {
                // A Ctrl release with bm == 2, while still over the hover, sends the hover to the
                // back of the z-order and re-picks the region under the pointer. Any other Ctrl
                // release adds the hover, or removes the selected region under the pointer; either
                // way MultiSelected is requested again with the changed list.
                if (mouseEvent.ModifierKeys.Control)
                {
                    if (bm == 2)
                    {
                        if (state.HighlightedRoi != null && state.HighlightedRoi.IsOverRoi(imgXY, tl.ScaleDrawToImage))
                        {
                            // move roi to back/bottom of Z-order
                            state.RoisList.MoveRoiToBack(state.HighlightedRoi);
                            state.HighlightedRoi = state.RoisList.GetFirstRoiAt(imgXY, tl);
                        }
                    }
                    else
                    {
                        if (state.HighlightedRoi != null)
                        {
                            state.SelectedRois.Add(state.HighlightedRoi);
                            state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.MultiSelected,null);
                        }
                        else
                        {
                            foreach (var roi in state.SelectedRois)
                            {
                                if (roi.IsOverRoi(imgXY, tl.ScaleDrawToImage))
                                {
                                    state.SelectedRois.Remove(roi);
                                    state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.MultiSelected,null);
                                    break;    
                                }
                            }
                        }

                    }
                    
                    mouseEvent.Handled = true;
                    break;
                }
                // A plain click that did not drag adds the hovered region to the selection. With
                // no hover, the null hover is passed to SelectRoi.
                if (_manipulationMode == ManipulationModes.None)
                {
                    if (state.HighlightedRoi != null)
                    {
                        state.SelectedRois.Add(state.HighlightedRoi);
                        state.HighlightedRoi = null;
                        state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.MultiSelected,null);
                        mouseEvent.Handled  = true;
                        return;
                    }
                    
                    state.RoiLayer.SelectRoi(state.HighlightedRoi);
                }
                // Any release ends a drag started by the press.
                _manipulationMode = ManipulationModes.None;
                mouseEvent.Handled = true;
                
                break;
            }
        }
    }
}
