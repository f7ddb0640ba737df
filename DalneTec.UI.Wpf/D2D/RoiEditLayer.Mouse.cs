/*
 * Handles drawing and mouse input while one region is selected, so it can be resized by a node,
 * moved or rotated. HandleMouseEvents turns the pointer into clamped image coordinates. Move
 * events go to HandleMouseMove, which either applies the active manipulation or hit-tests nodes,
 * the rotation handle, the label and other regions to set _dragNodeIndex, the highlight and the
 * cursor. A Down event turns that hover result into a manipulation mode, and Up ends it and asks
 * the layer for the next edit mode, so a Move must set the hover state before Down can act on it.
 * DrawModeSpecificFeatures reads the same fields to draw the highlight, label box, guidelines and
 * nodes.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using DalneTec.Common.Roi;
using DalneTec.UI.Wpf.D2D.Roi;
using SharpDX;
using SharpDX.Direct2D1;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using Point = System.Windows.Point;
using Vector2 = SharpDX.Vector2;

namespace DalneTec.UI.Wpf.D2D;

/// <summary>
/// Keeps only the hover and drag state between events; the selected ROI, brushes and layers come
/// from the RoiLayerState passed into each call.
/// </summary>
internal sealed class RoiBehaviourSelected(): IRoiBehaviour
{
	#region fields
	
	private enum SelectedManipulationModes
	{
		None,
		NodeMove,
		RoiMove,
		RoiRotate,
		MouseDown
	}

	/// <summary>
	/// Elapsed time since the last frame advances the swing angle of the rotate arrow, which wraps
	/// at 2π.
	/// </summary>
	private Stopwatch _rotateSwayTimer = new();
	private float _rotateSwayAng;

	/// <summary>
	/// Sum of absolute per-move offsets during a RoiMove, so a release on the label can tell a
	/// click (total under 2 image pixels) from a drag.
	/// </summary>
	private Vector2 _dragTotalMove = Vector2.Zero;
	private bool _isDragStarted;
	private Vector2 _dragStart;
	private SelectedManipulationModes _manipulationMode = SelectedManipulationModes.None;
	private bool _highlightRoiLabel = false;
	/// <summary>
	/// -1 means no node under the pointer, 0 or more indexes roi.Nodes, and RotateNodeIndex marks
	/// the rotation handle; it is set while hovering and read on mouse down.
	/// </summary>
	private int _dragNodeIndex = -1;
	/// <summary>
	/// Negative so the "&gt;= 0" node checks skip it, and distinct from -1.
	/// </summary>
	private const int RotateNodeIndex = -9999;
	/// <summary>
	/// Button mask of the previous event, kept so the next event can XOR out which buttons changed.
	/// </summary>
	private int _buttonMask;
	
	private DeviceContext _currentDeviceContext;
	/// <summary>
	/// Render-target bitmap and staging buffer, one int per base image pixel, both sized by
	/// GenerateRTSpecificFeatures.
	/// </summary>
	private Bitmap1 _roiActualBitmap;
	private int[] _roiActualStagingBuffer = [];
	private Size2 _baseImageSize = Size2.Zero;
	private const bool DEBUG_ROI_PIXELS = false;
	
	#endregion
	
	public bool IsManipulationActive => _manipulationMode != SelectedManipulationModes.None;

	/// <summary>
	/// Clears any drag or hover left from an earlier activation and restarts the sway timer; the
	/// state and activation data are not read.
	/// </summary>
	public void Activate(RoiLayerState state, object activationData)
	{
		_manipulationMode = SelectedManipulationModes.None;
		_rotateSwayTimer.Restart();
		_rotateSwayAng = 0;

		_highlightRoiLabel = false;
		_isDragStarted = false;
		_dragNodeIndex = -1;
	}

	public void Dispose()
	{
		_roiActualBitmap?.Dispose();
	}

	public void DrawModeSpecificFeatures(DeviceContext deviceContext, RoiLayerState state)
	{
		state.BackgroundDarkenEnable = true;

		RenderableRoi highlightedRoi = state.HighlightedRoi;
		if (highlightedRoi != null)
		{
			highlightedRoi.DrawRegion(deviceContext, state.HighlightRoiBrush, state.ThermalImageLayer);
			highlightedRoi.RoiRenderableLabel.DrawLabel(deviceContext, state);
		}

		RenderableRoi selectedRoi = state.SelectedRoi;
		// With nothing selected this mode has no target, so it falls back to Select and draws
		// nothing more.
		if (selectedRoi == null)
		{
			state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.Select, null);
			return;
		}
		selectedRoi.DrawRegion(deviceContext, state.EditRoiBrush, state.ThermalImageLayer);
		selectedRoi.RoiRenderableLabel.DrawLabel(deviceContext, state);

		// The label box is drawn thicker in the edit brush while the pointer is over the label,
		// and otherwise in the guideline brush with the label hint stroke.
		if (_highlightRoiLabel)
		{
			deviceContext.DrawRectangle(selectedRoi.RoiRenderableLabel.GetRenderHitBox(state.ThermalImageLayer,true), state.EditRoiBrush, 3.0f);
		}
		else
		{
			deviceContext.DrawRectangle(selectedRoi.RoiRenderableLabel.GetRenderHitBox(state.ThermalImageLayer, true),
			                            state.GuidelineBrush, 2.0f, state.LabelHintStroke);
		}
		
		// While moving or rotating, two lines cross at the geometry centre, one along the ROI's
		// rotation and one perpendicular, each reaching the image width in render units to either
		// side.
		if (selectedRoi.AllowGuidelinesOnDrag && (
			    (_manipulationMode == SelectedManipulationModes.RoiMove) |
			    (_manipulationMode == SelectedManipulationModes.RoiRotate)
		    ))
		{
			var brush = state.GuidelineBrush;
			var guidelineStroke = state.GuidelineStroke;
			var layer = state.ThermalImageLayer;
			var lineLength = layer.BaseImageSize.Width * layer.ScaleImageToDraw;
			var normal = RenderableRoi.GeometryHelper.GetRotatedUnitVector(selectedRoi.RotationAngle);
			var geometryCenter = layer.GetRenderXYFromImageXY(selectedRoi.GeometryCentre);
			var fromPos = normal * lineLength;
			var toPos = geometryCenter + fromPos;
			var fromNeg = geometryCenter - fromPos;
			deviceContext.DrawLine(toPos,fromNeg, brush, 1.0f, guidelineStroke);
			// Turning (x, y) into (-y, x) gives the perpendicular direction, e.g. (1, 0) becomes
			// (0, 1).
			normal = new Vector2(-normal.Y, normal.X);
			fromPos = normal * lineLength;
			toPos = geometryCenter + fromPos;
			fromNeg = geometryCenter - fromPos;
			deviceContext.DrawLine(toPos, fromNeg, brush, 1.0f, guidelineStroke);
		}
		DrawNodes(deviceContext, state);
	}

	/// <summary>
	/// Nodes are filled circles of radius 6 render pixels; the hovered node gets a radius 9
	/// outline, and the rotation handle always has one.
	/// </summary>
	private void DrawNodes(DeviceContext deviceContext, RoiLayerState state)
	{
		var nodeBrush = state.EditRoiBrush;
		var selectedRoi = state.SelectedRoi;
		var thermalLayer = state.ThermalImageLayer;
		foreach (var node in selectedRoi.Nodes)
		{
			var nodeVertex = new Ellipse(thermalLayer.GetRenderXYFromImageXY(node), 6, 6);
			deviceContext.FillEllipse(nodeVertex, nodeBrush);
		}

		//highlighted node?
		if (_dragNodeIndex >= 0)
		{
			var selectedNodeVertex = new Ellipse(thermalLayer.GetRenderXYFromImageXY(selectedRoi.Nodes[_dragNodeIndex]), 9, 9);
			deviceContext.DrawEllipse(selectedNodeVertex, nodeBrush);
		}

		if (selectedRoi.AllowRotation)
		{
			var rotateNodeVertex = thermalLayer.GetRenderXYFromImageXY(selectedRoi.GetRotationNode(thermalLayer.ScaleDrawToImage));
			var selectedNodeVertex = new Ellipse(rotateNodeVertex, 9, 9);
			deviceContext.DrawEllipse(selectedNodeVertex, nodeBrush);
			if (_dragNodeIndex == RotateNodeIndex)
			{
				var rotateArrow = state.RotateArrow;
				 selectedNodeVertex = new Ellipse(rotateNodeVertex, 6, 6);
				deviceContext.FillEllipse(selectedNodeVertex, nodeBrush);
				// The angle advances one full turn per second of elapsed time; a 1/60 s frame adds
				// about 0.105 rad.
				_rotateSwayAng += 2.0f * MathF.PI * _rotateSwayTimer.ElapsedTicks /
				                  Stopwatch.Frequency; //animate rotation node
				if (_rotateSwayAng > 2.0f * MathF.PI)
					_rotateSwayAng -= 2.0f * MathF.PI;
				_rotateSwayTimer.Restart();
				// Asks for another frame so the animation keeps running while the handle is
				// hovered.
				state.RenderRequired = true;
				// The arrow swings ±0.3 rad around the ROI angle plus the image rotation, both
				// converted from degrees.
				var rot = 0.3f * MathF.Sin(_rotateSwayAng) + (selectedRoi.RotationAngle + (int)thermalLayer.ImageRotation) * MathF.PI / 180.0f;
				deviceContext.Transform = Matrix3x2.Transformation(1, 1, rot, rotateNodeVertex.X, rotateNodeVertex.Y);
				deviceContext.DrawGeometry(rotateArrow, nodeBrush);
				deviceContext.FillGeometry(rotateArrow, nodeBrush);
				// The transform is reset so later drawing is not rotated.
				deviceContext.Transform = Matrix3x2.Identity;
			}
			else
			{
				// Stopping the timer while the handle is not hovered keeps idle time out of the
				// angle when hovering starts again.
				_rotateSwayAng = 0;
				_rotateSwayTimer.Stop();
			}
		}
	}

	public void HandleMouseEvents(MouseEvent mouseEvent, RoiLayerState state)
	{
		// Out-of-range coordinates are clamped, e.g. x = -3 becomes 0 and x = 650 on a 640-wide
		// image becomes 639.
		Vector2 mouseImageLocation = state.ThermalImageLayer.GetImageXYFromRenderXY(mouseEvent.Location);
		var baseImageSize = state.ThermalImageLayer.BaseImageSize;
		// Needs a selected ROI; drawing leaves this mode when there is none.
		state.SelectedRoi.BaseImageSize = baseImageSize;
		if (mouseImageLocation.X < 0) mouseImageLocation.X = 0;
		if (mouseImageLocation.X > baseImageSize.Width) mouseImageLocation.X = (baseImageSize.Width - 1);
		if (mouseImageLocation.Y < 0) mouseImageLocation.Y = 0;
		if (mouseImageLocation.Y > baseImageSize.Height) mouseImageLocation.Y = (baseImageSize.Height - 1);
		
		var roi = state.SelectedRoi;
		var thermalLayer = state.ThermalImageLayer;
		// btnChange holds the bits that differ from the last event; a value of 2 is handled as the
		// right button.
		int btnChange = _buttonMask ^ mouseEvent.ButtonMask;
		_buttonMask = mouseEvent.ButtonMask;
		switch (mouseEvent.EventType)
		{
			case MouseEvent.MouseEventType.Move:
				HandleMouseMove(mouseEvent, state, mouseImageLocation);
				break;
			case MouseEvent.MouseEventType.Down:
				// Down only commits the target found by the last hover: a node starts NodeMove,
				// the rotation handle starts RoiRotate, and a press inside the ROI starts RoiMove;
				// anywhere else the mode stays None.
				if (btnChange == 2)
				{
					//ignore right button
					mouseEvent.Handled = true;
				}
				else if (_dragNodeIndex >= 0)
				{
					_manipulationMode = SelectedManipulationModes.NodeMove;
				}
				else if (_dragNodeIndex == RotateNodeIndex)
				{
					_manipulationMode = SelectedManipulationModes.RoiRotate;
				}
				else if (roi.IsOverRoi(mouseImageLocation, thermalLayer.ScaleDrawToImage))
				{
					_manipulationMode = SelectedManipulationModes.RoiMove;
					// The total restarts so the Up test measures only this drag.
					_dragTotalMove = Vector2.Zero;
					_dragStart = mouseImageLocation;
				}

				mouseEvent.Handled = true;
				break;
			case MouseEvent.MouseEventType.Up:
				if (btnChange == 2)
				{
					//right button - bring ROI to back - if any, and suppress context menu
					mouseEvent.Handled = true;
					// Sends the ROI to the back, then selects whichever ROI is now first at that
					// point, which may be one that lay beneath it.
					if (roi.IsOverRoi(mouseImageLocation, thermalLayer.ScaleDrawToImage))
					{
						state.RoisList.MoveRoiToBack(roi);
						var roiToSelect = state.RoisList.GetFirstRoiAt(mouseImageLocation, thermalLayer);
						state.RoiLayer.SelectRoi(roiToSelect, true);
					}
					return;
				}

				// The mode is read and cleared before the edit mode changes, so
				// IsManipulationActive is already false when the layer switches.
				var mode = _manipulationMode;
				_manipulationMode= SelectedManipulationModes.None;
				if (mode != SelectedManipulationModes.None)
				{
					_isDragStarted = false;
					// A press on the label that moved less than 2 image pixels in total counts as
					// a label click.
					if (_highlightRoiLabel && _dragTotalMove.Length() < 2)
					{
						state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.LabelSelected, null);
					}
					
					else
					{
						state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.Selected, null);
					}
				}
				else if (_dragNodeIndex < 0)
				{
					// With no manipulation and no hovered node, the release is a click: on the
					// label, on empty space (back to Select), on another ROI (select it), or
					// Ctrl+click to add the hovered ROI to the multi-selection.
					mouseEvent.Handled = true;
					if (_highlightRoiLabel)
					{
						state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.LabelSelected, null);
					}
					else if (state.HighlightedRoi == null)
					{
						state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.Select, null);
					}
					else if (!mouseEvent.ModifierKeys.Control)
					{
						state.RoiLayer.SelectRoi(state.HighlightedRoi, true);
					}
					else 
					{
						
						//multi select
						state.SelectedRois.Add(state.HighlightedRoi);
						// Cleared so the added ROI is no longer drawn as a hover highlight.
						state.HighlightedRoi = null;
						state.RoiLayer.ChangeEditMode(RoiViewEditLayer.RoiEditModes.MultiSelected, null);
						mouseEvent.Handled = true;
						return;
					}
				}
				break;
		}
	}

	/// <summary>
	/// Hit-tests in render coordinates, unlike the node tests, which use image coordinates.
	/// </summary>
	private static bool IsOverRoiLabel(Vector2 renderLocation, RenderableRoi roi, RoiLayerState state)
	{
		var labelRect = roi.RoiRenderableLabel.GetRenderHitBox(state.ThermalImageLayer, true);
		return labelRect.Contains(renderLocation);
	}

	/// <summary>
	/// Nodes 1 and 3 get the opposite diagonal from the other nodes, and the two diagonals swap
	/// when the image is turned 90 or 270 degrees.
	/// </summary>
	private static Cursor ResizeCursor(int dragNodeIndex, ThermalImageLayer.ImageRotations imageRotation)
	{
		if ((imageRotation == ThermalImageLayer.ImageRotations.Rotation90) | (imageRotation == ThermalImageLayer.ImageRotations.Rotation270))
		{
			switch (dragNodeIndex)
			{
				case 1:
				case 3:
					return Cursors.SizeNWSE;
			}			
			return Cursors.SizeNESW;
		}
		
		switch (dragNodeIndex)
		{
			case 1:
			case 3:
				return Cursors.SizeNESW;
		}			
		return Cursors.SizeNWSE;
	}

	private static Vector2 GetOffset(Vector2 oldLocation, Vector2 newLocation)
	{
		return newLocation - oldLocation;
	}
	
	/// <summary>
	/// Moves the drawn label, then copies its new location into the linked ROI's label so the model
	/// follows the view.
	/// </summary>
	private void UpdateLabelPosition(RenderableRoi roi, Vector2 offset, ThermalImageLayer thermalLayer)
	{
		roi.RoiRenderableLabel?.MoveLabelBy(offset, thermalLayer);
		roi.LinkedRoi.RoiLabel.Position = roi.RoiRenderableLabel.LabelLocation.ToWPFPoint();
	}
	
	#region optimized render helpers
	
	/// <summary>
	/// Replaces the bitmap with a premultiplied BGRA render target the size of the base image,
	/// disposing the old one, and sizes the staging buffer to match; UpdateSelectedRoiActualBitmap
	/// relies on both.
	/// </summary>
	private void GenerateRTSpecificFeatures(DeviceContext deviceContext,ThermalImageLayer thermalLayer)
	{
		var btmProp1 = new BitmapProperties1()
		{
			BitmapOptions = BitmapOptions.Target,
			DpiX = 96f,
			DpiY = 96f,
			PixelFormat = new PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied)
		};
		_roiActualBitmap?.Dispose();
		_roiActualBitmap = new Bitmap1(deviceContext,thermalLayer.BaseImageSize, btmProp1);

		_roiActualStagingBuffer = new int[thermalLayer.BaseImageSize.Width * thermalLayer.BaseImageSize.Height];
	}
	
	/// <summary>
	/// Paints the selected ROI's pixel indices red into a transparent buffer, uploads it with a
	/// stride of width*4 bytes, and draws it at 0.7 opacity. The indices are row-major, e.g. (x=5,
	/// y=2) on a 640-wide image is 1285.
	/// </summary>
	private void UpdateSelectedRoiActualBitmap(DeviceContext dc,RoiLayerState state)
	{
		int width = state.ThermalImageLayer.BaseImageSize.Width;
		int height =state.ThermalImageLayer.BaseImageSize.Height;

		int transparentBg = Color.Transparent.ToBgra();
		
		unsafe
		{
			fixed (int* actualBufferPtr = _roiActualStagingBuffer)
			{
				// Cleared on every call so pixels from an earlier ROI do not remain.
				_roiActualStagingBuffer.AsSpan().Fill(transparentBg);
				var selectedRoi = state.SelectedRoi.LinkedRoi;
				if (selectedRoi == null)
				{
					return;
				}
				var roiColorBgra = Color.Red.ToBgra();

				for (int i = 0; i < selectedRoi.Pixels.Length; i++)
				{
					var pixelInd = selectedRoi.Pixels[i];
					actualBufferPtr[pixelInd] = roiColorBgra;
				}
				_roiActualBitmap.CopyFromMemory((nint)actualBufferPtr, width*sizeof(int));
			}
		}

		// The bitmap is unrotated, so the drawing rectangle is rotated back about its centre with
		// the inverse matrix and the bitmap is drawn under the forward rotation. Min and max
		// reorder the corners, which swap e.g. after a 180° turn.
		var imageAngle = ((int)state.ThermalImageLayer.ImageRotation) * MathF.PI / 180f;
		var b = state.ThermalImageLayer.DrawingLocation;
		var center = new Vector2(b.X+b.Width / 2.0f, b.Y+b.Height / 2.0f);
		var mtx = Matrix3x2.Rotation(imageAngle, center);
		var invMtx = mtx;
		invMtx.Invert();
		var rawTL = Matrix3x2.TransformPoint(invMtx, new Vector2(b.Left,b.Top));
		var rawBR = Matrix3x2.TransformPoint(invMtx, new Vector2(b.Right,b.Bottom));
		
		float left = MathF.Min(rawTL.X, rawBR.X);
		float top = MathF.Min(rawTL.Y, rawBR.Y);      
		float right = MathF.Max(rawTL.X, rawBR.X);
		float bottom = MathF.Max(rawTL.Y, rawBR.Y);
		var renderDest = new SharpDX.Mathematics.Interop.RawRectangleF(
			left,
			top,
			right,
			bottom
		);
		dc.Transform = mtx;
		dc.DrawBitmap(_roiActualBitmap, renderDest, 0.7f, BitmapInterpolationMode.NearestNeighbor);
		dc.Transform = Matrix3x2.Identity;

	}
	#endregion
	private void HandleMouseMove(MouseEvent mouseEvent, RoiLayerState state, Vector2 mouseImageLocation)
	{
		var roi = state.SelectedRoi; //the selected one
		var thermalLayer = state.ThermalImageLayer;
		var baseImageSize = thermalLayer.BaseImageSize;
		
		// This offset is only used by RoiMove; the other branches overwrite or ignore it.
		Vector2 offset = GetOffset(_dragStart, mouseImageLocation);
		switch (_manipulationMode)
		{
			case SelectedManipulationModes.NodeMove:
			{
				if ((roi.CompatibleRoiType is RoiType.Ellipse or RoiType.Rectangle))
				{
					mouseEvent.Cursor = ResizeCursor(_dragNodeIndex,thermalLayer.ImageRotation);
				}
				else
				{
					mouseEvent.Cursor = Cursors.ScrollAll;
				}

				mouseEvent.Handled = true;

				// The label moves by the change in node 0, which is zero when another node is
				// dragged and node 0 stays put.
				var oldLocation = roi.Nodes[0];
				roi.MoveNode(_dragNodeIndex, mouseImageLocation,state.ThermalImageLayer.BaseImageSize);	//always restrict (for now)
				offset = GetOffset(oldLocation, roi.Nodes[0]);
				//hack - we should pump the update pass with the RoiEditCompletedDelegate as 'MOVE' dowes not occur anyway.
				state.RoiLayer.NotifySelectedRegionChanged();
				UpdateLabelPosition(roi, offset, thermalLayer);
				state.RenderRequired = true;
				break;
			}
			case SelectedManipulationModes.RoiMove:
			{
				if (!_isDragStarted)
				{
					_isDragStarted = true;
				}
				// TranslateNodes gets the image bounds and returns the offset it applied, which
				// the label and the running total then use instead of the raw offset.
				offset = roi.TranslateNodes(offset, new RectangleF(0,0,baseImageSize.Width-1, baseImageSize.Height-1)); //hack to return offset
				UpdateLabelPosition(roi, offset, thermalLayer);
				state.RoiLayer.NotifySelectedRegionChanged();
				// Advancing the start point on every move keeps offsets incremental rather than
				// measured from the press point.
				_dragStart = mouseImageLocation;
				state.RenderRequired = true;
				mouseEvent.Handled = true;
				mouseEvent.Cursor = Cursors.ScrollAll;
				
				_dragTotalMove += Vector2.Abs(offset);
				break;
			}
			case SelectedManipulationModes.RoiRotate:
			{
				roi.RotateRoiToLocation(mouseImageLocation);
				roi.TranslateNodes(Vector2.Zero, new RectangleF(0, 0, baseImageSize.Width, baseImageSize.Height)); //hack to return offset
				state.RoiLayer.NotifySelectedRegionChanged();
				state.RenderRequired = true;
				mouseEvent.Handled = true;
				mouseEvent.Cursor = Cursors.Hand;
				break;
			}
			default:
			{
				// Finds the nearest node by squared image distance, with the rotation handle
				// competing too, then converts that distance to render pixels. Within 9 render
				// pixels, the node becomes the hover target; e.g. 3 image pixels at scale 2.5
				// gives 7.5, which is a hit.
				float minDist = float.MaxValue;
				int nearestNode = 0;
				for (int n = 0; n < roi.Nodes.Count; n++)
				{
					Vector2 node = roi.Nodes[n];
					float dx = mouseImageLocation.X - node.X;
					float dy = mouseImageLocation.Y - node.Y;
					float dist = dx * dx + dy * dy;
					if (dist < minDist)
					{
						minDist = dist;
						nearestNode = n;
					}
				}

				//test rotation node too..
				if (roi.AllowRotation)
				{
					var node = roi.GetRotationNode(thermalLayer.ScaleDrawToImage);
					float dx = mouseImageLocation.X - node.X;
					float dy = mouseImageLocation.Y - node.Y;
					float dist = dx * dx + dy * dy;
					if (dist < minDist)
					{
						minDist = dist;
						nearestNode = RotateNodeIndex;
					}
				}
				
				minDist = MathF.Sqrt(minDist) * thermalLayer.ScaleImageToDraw;

				// The hover state is cleared on every move and rebuilt below.
				_dragNodeIndex = -1;
				state.HighlightedRoi = null;
				_highlightRoiLabel = false;
				if (minDist < 9)
				{
					if (nearestNode != _dragNodeIndex)
					{
						state.RenderRequired = true;
					}

					_dragNodeIndex = nearestNode;
					if (roi.CompatibleRoiType is RoiType.Ellipse or RoiType.Rectangle)
					{
						mouseEvent.Cursor = ResizeCursor(_dragNodeIndex,thermalLayer.ImageRotation);
					}
					else
					{
						mouseEvent.Cursor = Cursors.ScrollAll;
					}

					mouseEvent.Handled = true;
				}
				else
				{
					// The label test uses the raw render location, while the region test uses the
					// clamped image location.
					_highlightRoiLabel = IsOverRoiLabel(mouseEvent.Location, roi, state) ;
					if (roi.IsOverRoi(mouseImageLocation, thermalLayer.ScaleDrawToImage) || _highlightRoiLabel)
					{
						mouseEvent.Handled = true;
						mouseEvent.Cursor = Cursors.Arrow;
					}
					else
					{
						var roiToHighlight = state.RoisList.GetFirstRoiAt(mouseImageLocation, state.ThermalImageLayer);
						// If the pointer is over the selected ROI but outside its own hit area, no
						// highlight is set and the event is left unhandled.
						if (roiToHighlight == state.SelectedRoi)
						{
							state.HighlightedRoi = null;
							break;
						}

						state.HighlightedRoi = roiToHighlight;
						mouseEvent.Handled = roiToHighlight != null;
						// A cross cursor shows that the pointer is over empty image space.
						mouseEvent.Cursor = (roiToHighlight != null) ? Cursors.Arrow : Cursors.Cross;
					}
				}
				break;
			}
		}
	}
}
