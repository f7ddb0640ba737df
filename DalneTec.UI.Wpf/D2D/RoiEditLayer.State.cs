/*
 * Holds what the ROI edit behaviours share between calls: the owning layer and event callbacks
 * given to the constructor, the image layer, the current selection and hover, the ROI list, and
 * the Direct2D brushes, strokes and arrow geometry used for drawing. Behaviours read and write it
 * on each draw and mouse event, for example setting RenderRequired to ask for another frame.
 */
#region using

using System;
using System.Collections.Generic;
using DalneTec.UI.Wpf.D2D.Roi;
using SharpDX.Direct2D1;
using SharpDX.DXGI;

#endregion

namespace DalneTec.UI.Wpf.D2D;

internal class RoiLayerState(RoiViewEditLayer roiLayer, Action<RenderableRoi> raiseRoiCreatedEventDelegate, Action raiseRoiLimitExceededEventDelegate, Action<RenderableRoi> raiseLabelSelectedEvent):IDisposable
{
	public Action<RenderableRoi> RaiseRoiCreatedEvent
	{
		get { return raiseRoiCreatedEventDelegate; }
	}
	public Action<RenderableRoi> RaiseRoiLabelSelectedEvent
	{
		get { return raiseLabelSelectedEvent; }
	}
	public Action RaiseRoiLimitExceededEvent
	{
		get { return raiseRoiLimitExceededEventDelegate; }
	}
	public RoiViewEditLayer RoiLayer
	{
		get { return roiLayer; }
	}
	public ThermalImageLayer ThermalImageLayer { get; set; }
	public RoiViewEditLayer.RoiEditModes EditMode { get; set; }
	public RenderableRoi HighlightedRoi { get; set; }
	public RenderableRoi SelectedRoi { get; set; }
	public bool BackgroundDarkenEnable { get; set; }
	public bool RenderRequired { get; set; }

	/// <summary>
	/// Returns the list's own lock, so code locking through this property and code locking the list
	/// directly guard the same object.
	/// </summary>
	public object RoiListLock => RoisList.ListLock;
	public RoiList RoisList { get; } = new();
	/// <summary>
	/// Multi-selection set; a HashSet keeps a ROI from being added twice.
	/// </summary>
	public HashSet<RenderableRoi> SelectedRois { get; set; }=[];
	public AlarmBrushMap RoiIconBrushes { get; } = new();
	public AlarmBrushMap RoiLineBrushes { get; } = new();
	public SolidColorBrush HighlightRoiBrush { get; set; }
	public SolidColorBrush EditRoiBrush { get; set; }
	public SolidColorBrush GuidelineBrush { get; set; }
	public StrokeStyle GuidelineStroke { get; set; }
	public StrokeStyle LabelHintStroke { get; set; }
	public PathGeometry RotateArrow { get; set; }
	public SolidColorBrush MultiSelectLineBrush { get; set; }
	public SolidColorBrush MultiSelectFadeBrush { get; set; }

	/// <summary>
	/// Releases the brush maps and each device resource; properties never assigned stay null and
	/// are skipped.
	/// </summary>
	public void Dispose()
	{
		RoiIconBrushes.Dispose();
		RoiLineBrushes.Dispose();
		(HighlightRoiBrush)?.Dispose();
		(EditRoiBrush)?.Dispose();
		(GuidelineBrush)?.Dispose();
		(GuidelineStroke)?.Dispose();
		(RotateArrow)?.Dispose();
		(LabelHintStroke)?.Dispose();
		(MultiSelectLineBrush)?.Dispose();
		(MultiSelectFadeBrush)?.Dispose();
	}

}
