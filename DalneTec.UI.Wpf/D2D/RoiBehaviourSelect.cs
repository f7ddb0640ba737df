/*
 * Handles the idle selection mode. Moving the pointer highlights the first region under it, and a
 * click on that region selects it. A press on empty space followed by a move past a threshold
 * draws a rubber-band box that collects regions. On release, more than one collected region
 * switches to MultiSelected, and exactly one is selected on its own. The state runs None,
 * MouseDown, MultiSelectDraw, and every release and every Activate reset it to None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalneTec.UI.Wpf.D2D.Roi;
using Telerik.Windows.Controls;


namespace DalneTec.UI.Wpf.D2D;

/// <summary>
/// Manages Roi Behaviour in Select Mode.
/// </summary>
internal sealed class RoiBehaviourSelect : IRoiBehaviour
{
    private enum SelectManipulationModes
    {
        None,
        MouseDown,
        MultiSelectDraw
    }
    
    // Start multi-select draw once the mouse has moved this many pixel from down point.
    private const int MultiSelectMoveThreshold = 5; 

    private SelectManipulationModes _manipulationMode = SelectManipulationModes.None;
    
    /// <summary>
    /// Image-space press point; it is the fixed corner of the rubber-band box.
    /// </summary>
    private SharpDX.Vector2 _mouseDownImgLoc =  SharpDX.Vector2.Zero;
    private SharpDX.RectangleF _multiSelectbox = SharpDX.RectangleF.Empty;
    
    
    /// <summary>
    /// Regions collected by the current box. The list is rebuilt on every move while drawing, drawn
    /// as a preview, and read on release.
    /// </summary>
    private readonly List<RenderableRoi> _multiRois = []; 
    public bool IsManipulationActive => false; // Do not block other manipulations from starting

    public void Activate(RoiLayerState state, object activationData)
    {
        _manipulationMode = SelectManipulationModes.None;
        _multiRois.Clear();
        // Entering this mode with a region still selected clears that selection through
        // SelectRoi(null).
        if (state.SelectedRoi != null) 
            state.RoiLayer.SelectRoi(null);
    }
    
    public void DrawModeSpecificFeatures(SharpDX.Direct2D1.DeviceContext deviceContext, RoiLayerState state)
    {
        state.BackgroundDarkenEnable = false;

        var roi = state.HighlightedRoi;
        var hlBrush = state.HighlightRoiBrush;
        var tl = state.ThermalImageLayer;
        
        // While a box is being drawn the hover is not drawn. The fade uses the same four-strip
        // layout as the multi-select box, with a default-width outline.
        if (_manipulationMode == SelectManipulationModes.MultiSelectDraw)
        {
            var multiSelectRect = state.ThermalImageLayer.GetRenderRectFromImageRect(_multiSelectbox);
            var displayed = state.ThermalImageLayer.DrawingLocation;
            var fillBrush = state.MultiSelectFadeBrush;
            deviceContext.FillRectangle(new SharpDX.RectangleF(displayed.Left, displayed.Top, displayed.Width, multiSelectRect.Top - displayed.Top), fillBrush);
            deviceContext.FillRectangle(new SharpDX.RectangleF(displayed.Left, multiSelectRect.Bottom, displayed.Width, displayed.Bottom - multiSelectRect.Bottom), fillBrush);
            deviceContext.FillRectangle(new SharpDX.RectangleF(displayed.Left, multiSelectRect.Top, multiSelectRect.Left - displayed.Left, multiSelectRect.Height), fillBrush);
            deviceContext.FillRectangle(new SharpDX.RectangleF(multiSelectRect.Right, multiSelectRect.Top, displayed.Right - multiSelectRect.Right, multiSelectRect.Height), fillBrush);
            deviceContext.DrawRectangle(multiSelectRect, state.MultiSelectLineBrush);
            
            foreach (var r in _multiRois)
            {
                r.DrawRegion(deviceContext, hlBrush, tl);
                r.RoiRenderableLabel.DrawLabel(deviceContext, state);
            }
            return;
        }

        if (roi == null)
            return;
        
        roi.DrawRegion(deviceContext,hlBrush,tl);
        roi.RoiRenderableLabel.DrawLabel(deviceContext, state);
    }
    
    public void HandleMouseEvents(MouseEvent mouseEvent, RoiLayerState state)
    {
        var imgXY = state.ThermalImageLayer.GetImageXYFromRenderXY(mouseEvent.Location);
        var bs = state.ThermalImageLayer.BaseImageSize;
        mouseEvent.Cursor = System.Windows.Input.Cursors.Cross;

        switch (mouseEvent.EventType)
        {
            case MouseEvent.MouseEventType.Move:
            {
                if (_manipulationMode == SelectManipulationModes.None)
                {
                    state.HighlightedRoi = state.RoisList.GetFirstRoiAt(imgXY,state.ThermalImageLayer);
                    if (state.HighlightedRoi != null)
                    {
                        mouseEvent.Cursor = System.Windows.Input.Cursors.Arrow;
                        mouseEvent.Handled = true;
                    }
                }
                // The distance is measured in image coordinates. Example: a press at (10,10) and a
                // move to (13,14) give 5, which is not above the threshold; a move to (14,14)
                // gives about 5.66 and starts the box.
                if (_manipulationMode == SelectManipulationModes.MouseDown) // start multi-select draw
                {
                    if ((imgXY - _mouseDownImgLoc).Length() > MultiSelectMoveThreshold)
                    {
                        _manipulationMode = SelectManipulationModes.MultiSelectDraw;
                        // Sets a provisional box that may have a negative size; the block below
                        // normalises it in this same event, because the mode is now
                        // MultiSelectDraw.
                        _multiSelectbox.X = _mouseDownImgLoc.X;
                        _multiSelectbox.Y = _mouseDownImgLoc.Y;
                        _multiSelectbox.Width = imgXY.X - _mouseDownImgLoc.X;
                        _multiSelectbox.Height = imgXY.Y - _mouseDownImgLoc.Y;
                    }
                }
                if (_manipulationMode == SelectManipulationModes.MultiSelectDraw)
                {
                    // Takes absolute sizes and the minimum corner so the box can be dragged in any
                    // direction. Example: press at (50,50) and pointer at (30,70) give X=30, Y=50,
                    // W=20, H=20.
                    _multiSelectbox.Width = MathF.Abs(imgXY.X - _mouseDownImgLoc.X);
                    _multiSelectbox.Height = MathF.Abs(imgXY.Y - _mouseDownImgLoc.Y);
                    var newXy =SharpDX.Vector2.Min(_mouseDownImgLoc,imgXY);
                    _multiSelectbox.Location = newXy;
                    
                    mouseEvent.Handled = true;
                    
                    _multiRois.Clear();
                    // With Shift, only regions fully inside the box are collected; otherwise
                    // regions that merely intersect it are collected too.
                    if (mouseEvent.ModifierKeys.Shift)
                        _multiRois.AddRange(state.RoisList.GetRoisContainedBy(_multiSelectbox));
                    else
                        _multiRois.AddRange(state.RoisList.GetRoisContainedOrIntersectedBy(_multiSelectbox));
                        
                }
                break;
            }
            case MouseEvent.MouseEventType.Down:
            {
                mouseEvent.Handled  = true;
                // A press on a hovered region starts no box and leaves the mode at None, so the
                // release below selects that region. A press on empty space records the anchor.
                if (state.HighlightedRoi == null) 
                {
                    _mouseDownImgLoc = imgXY;
                    _manipulationMode = SelectManipulationModes.MouseDown;
                }
                break;
            }
            case MouseEvent.MouseEventType.Up:
            {
                // A click selects the hovered region only when no box was started.
                if (_manipulationMode == SelectManipulationModes.None && state.HighlightedRoi != null)
                {
                    state.RoiLayer.SelectRoi(state.HighlightedRoi);
                }

                if (_manipulationMode == SelectManipulationModes.MultiSelectDraw)
                {
                    // More than one collected region replaces SelectedRois, makes the first one
                    // SelectedRoi and switches to MultiSelected. Exactly one is selected singly.
                    // An empty box changes nothing.
                    if (_multiRois.Count > 1)
                    {
                        state.SelectedRois.Clear();
                        state.SelectedRois.AddRange(_multiRois);
                        state.SelectedRoi = _multiRois[0];
                        state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.MultiSelected,null);
                        
                    }
                    else if (_multiRois.Count == 1)
                    {
                        state.RoiLayer.SelectRoi(_multiRois[0]);
                    }
                }
                // Every release returns to None, including a press on empty space that never
                // passed the threshold.
                _manipulationMode = SelectManipulationModes.None;
                mouseEvent.Handled = true;
                break;
            }
        }
    }
}
