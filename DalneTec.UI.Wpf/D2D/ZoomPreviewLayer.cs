/*
 * Draws a thumbnail of the whole rotated thermal image in the top-left corner, behind a drop
 * shadow and a white frame. The thumbnail is washed out, and the currently visible section is
 * redrawn unwashed and outlined in red. Showing and hiding fade the thumbnail by 0.04 opacity per
 * D2DDraw call, and RequiresRender stays true while a fade runs so that the host keeps drawing.
 * D2DRenderTargetChanged must run before D2DDraw, because it finds the ThermalImageLayer in the
 * layer collection and creates every brush and the layer. Holding the left button over the
 * thumbnail hands the matching image point to the image layer's ZoomAtImageXY.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;

using Brush = SharpDX.Direct2D1.Brush;
using Layer = SharpDX.Direct2D1.Layer;
using SharpDX;

namespace DalneTec.UI.Wpf.D2D;

[SuppressMessage("Resource Leak", "CA2000:Dispose objects before losing scope", Justification = "D2DRenderTargetChanged - All Brushes are disposed here except the last. DisposeResources handles all possible Brushes.")]

internal sealed class ZoomPreviewLayer : D2DLayer
{
    /// <summary>
    /// Used both as the thumbnail's margin from the top-left corner and as the shadow's shift.
    /// </summary>
    private const int DROP_SHADOW_OFFSET = 6;
    private const float DROP_SHADOW_OPACITY = 0.3f;

    private Brush _whiteBrush;
    private Brush _blackBrush;
    private Brush _opaqueOverlayBrush;
    private Brush _zoomedRegionBorderBrush;
    private Brush _clearBrush;

    private ThermalImageLayer _imageLayer;
   
    /// <summary>
    /// The current fade direction. It returns to None once opacity reaches 0 or 1.
    /// </summary>
    private FadeModes _fadeMode;

    private Layer _zoomPreviewLayer;
    private RectangleF _zoomPreviewRect;
    /// <summary>
    /// True while the image layer's zoom level is at least 1.01. Mouse navigation works only while
    /// this is true.
    /// </summary>
    private bool _zoomed;
    /// <summary>
    /// Set while the left button is held inside the thumbnail. Leaving the thumbnail, releasing the
    /// button or a Leave event clears it.
    /// </summary>
    private bool _clickDown;

    private bool _showPreview;
    private bool _renderRequired;
    
    // Setting transparency to 1 sometimes causes windows to sink into the fixed drawing on WPF, we try to minimise this by stopping draw calls while
    // the level is 1 and we have fully faded out (even if the display should still be dragable).
    public int LargestSizeUIPx { get; set; } = 180;

    public override bool Visible { get; set; }
    
    /// <summary>
    /// Tells the host whether another frame is needed, for example during a fade or after a zoom
    /// change.
    /// </summary>
    public override bool RequiresRender { get => _renderRequired; }
    

    public float Opacity { get; set; } = 1f;
    /// <summary>
    /// Starts at -0.2, so the first D2DDraw takes the zoom-change branch unless the zoom level
    /// equals -0.2.
    /// </summary>
    public float FadedZoomLevel { get; set; } = -0.2f;



    public ZoomPreviewLayer()
    {
    }

    public bool ShowPreview
    {
        get => _showPreview;
        set
        {
            // Only an actual change starts a fade, so setting the same value again does not
            // restart one.
            if(value != _showPreview)
            {
                _showPreview = value;
                _renderRequired = true;
                _fadeMode = _showPreview ? FadeModes.FadeIn : FadeModes.FadeOut;
            }
        }
    }

    public override void Dispose()
    {
        DisposeResources();
    }

    private void DisposeResources()
    {
        // Null-conditional because this also runs from D2DRenderTargetChanged before any resources
        // exist.
        _blackBrush?.Dispose();
        _opaqueOverlayBrush?.Dispose();
        _zoomedRegionBorderBrush?.Dispose();
        _whiteBrush?.Dispose();
        _zoomPreviewLayer?.Dispose();
        _clearBrush?.Dispose();
    }

    internal override void D2DDraw(DeviceContext renderTarget)
    {
        // Assumes another frame is needed. The branches below clear this once a fade completes or
        // nothing is changing.
        _renderRequired = true;

        if (_fadeMode == FadeModes.FadeOut)
        {
            // A full fade takes about 25 frames. Once opacity falls below 0, nothing is drawn and
            // rendering stops being requested.
            Opacity -= 0.04f;
            if (Opacity < 0) 
            { 
                Opacity = 0; 
                _fadeMode = FadeModes.None; 
                _renderRequired = false;
                return; 
            } // dont bother drawing this once fully faded out, it is an optimisation
        }
        else if (_fadeMode == FadeModes.FadeIn)
        {
            Opacity += 0.04f;
            // Fade-in clamps at 1 and stops requesting frames, but this frame is still drawn.
            if (Opacity > 1) { Opacity = 1; _renderRequired = false; _fadeMode = FadeModes.None; }
        }
        else if (_fadeMode == FadeModes.None)
        {
            // In the steady state, no further frames are needed. A hidden preview draws nothing.
            _renderRequired = false;
            if (!ShowPreview)
                return;
        }
            
        if (FadedZoomLevel != _imageLayer.ZoomLevel)
        {
            _renderRequired = true; // image size has changed
            FadedZoomLevel = _imageLayer.ZoomLevel;
            // Near or below 1x zoom there is nothing to navigate, so the preview fades out and any
            // drag is cancelled.
            if (_imageLayer.ZoomLevel < 1.01f)
            {
                _fadeMode = FadeModes.FadeOut;
                _zoomed = false;
                _clickDown = false;
            }
            else
            {
                _fadeMode = FadeModes.FadeIn;
                _zoomed = true;
            }
        }
            
        var baseImageSize = _imageLayer.RotatedBaseImageSize;

        // Fits the longer side to LargestSizeUIPx while keeping the aspect ratio. Example: a
        // 640×480 image gives 180×135. A 480×640 image has ar 1.333, so its height of 240 is
        // capped at 180 and its width becomes 135.
        var ar = (float)baseImageSize.Height / baseImageSize.Width;
        float largestSizeWindow = LargestSizeUIPx;

        var windowWidth = largestSizeWindow;
        var windowHeight = windowWidth * ar;
        const int TL = DROP_SHADOW_OFFSET;
        var opacity = Opacity;
        if (windowHeight > largestSizeWindow)
        {
            windowHeight = largestSizeWindow;
            windowWidth = largestSizeWindow / ar;
        }

        _zoomPreviewRect = new RectangleF
        {
            Width = windowWidth,
            Height = windowHeight,
            X = TL,
            Y = TL
        };
        // The white frame extends 3 px beyond the thumbnail, and the shadow is that frame shifted
        // down and right by DROP_SHADOW_OFFSET.
        var windowExpandedRect = _zoomPreviewRect;
        windowExpandedRect.Inflate(3f, 3f);

        var shadowShiftedRect = windowExpandedRect;
        shadowShiftedRect.X += DROP_SHADOW_OFFSET;
        shadowShiftedRect.Y += DROP_SHADOW_OFFSET;

        var visibleImageSectionFull = _imageLayer.VisibleImageSection;

        var visibleImageSection = new RectangleF();
        // zoomScale is thumbnail pixels per image pixel, which maps the visible section from image
        // coordinates into the thumbnail. For example, 180/640 = 0.28125.
        var zoomScale = windowWidth / baseImageSize.Width;
        visibleImageSection.Width = visibleImageSectionFull.Width * zoomScale;
        visibleImageSection.Height = visibleImageSectionFull.Height * zoomScale;
        visibleImageSection.X = (_zoomPreviewRect.X) + (visibleImageSectionFull.X * zoomScale);
        visibleImageSection.Y = (_zoomPreviewRect.Y) + (visibleImageSectionFull.Y * zoomScale);

        // The layer bounds cover the frame plus 12 px of room for the shadow. The layer's Opacity
        // applies the fade to everything drawn inside it.
        var layerParam = new LayerParameters
        {
            ContentBounds = new RawRectangleF(0, 0, windowExpandedRect.Width + 12, windowExpandedRect.Height + 12),
            LayerOptions = LayerOptions.None,
            Opacity = opacity
        };

        renderTarget.UnitMode = UnitMode.Pixels;

        // When the image starts below the thumbnail's top, Copy blend writes the transparent brush
        // directly instead of blending it. This clears the band above the image across the layer's
        // width. SourceOver is restored right after.
        if (_imageLayer.DrawingLocation.Y > _zoomPreviewRect.Y)
        {
            var clearRect = new RectangleF(0, 0, layerParam.ContentBounds.Right, _imageLayer.DrawingLocation.Y - 1);
            renderTarget.PrimitiveBlend = PrimitiveBlend.Copy;
            renderTarget.FillRectangle(clearRect, _clearBrush);
            renderTarget.PrimitiveBlend = PrimitiveBlend.SourceOver;
        }

        renderTarget.PushLayer(ref layerParam, _zoomPreviewLayer);

        // Three translucent rectangles are drawn, first inset by 2 and then grown by 1.2 each
        // time. They overlap more toward the middle, so the shadow is darker there and softer at
        // its edge.
        _blackBrush.Opacity = DROP_SHADOW_OPACITY;
        shadowShiftedRect.Inflate(-2f, -2f);
        renderTarget.FillRectangle(shadowShiftedRect, _blackBrush);

        shadowShiftedRect.Inflate(1.2f, 1.2f);
        renderTarget.FillRectangle(shadowShiftedRect, _blackBrush);

        shadowShiftedRect.Inflate(1.2f, 1.2f);
        renderTarget.FillRectangle(shadowShiftedRect, _blackBrush);


        // Restores full opacity for the black frame stroke drawn below.
        _blackBrush.Opacity = 1f;
        renderTarget.FillRectangle(windowExpandedRect, _whiteBrush);

        var imageFull = _imageLayer.ThermalImageBitmapRotated;
        if (imageFull != null)
        {
            // Draws the whole image, washes it with 40% white, then redraws only the visible
            // section unwashed, using visibleImageSectionFull as the source rectangle.
            // NearestNeighbor keeps individual pixels crisp.
            renderTarget.DrawBitmap(imageFull, _zoomPreviewRect, 1, BitmapInterpolationMode.NearestNeighbor);
            renderTarget.FillRectangle(_zoomPreviewRect, _opaqueOverlayBrush);
            renderTarget.DrawBitmap(imageFull, visibleImageSection, 1, BitmapInterpolationMode.NearestNeighbor, visibleImageSectionFull);
        }

        renderTarget.DrawRectangle(_zoomPreviewRect, _blackBrush, 3f);
        renderTarget.DrawRectangle(visibleImageSection, _zoomedRegionBorderBrush, 2f);

        renderTarget.PopLayer();

        // Keeps a zoom-triggered fade-in from leaving the thumbnail visible while ShowPreview is
        // false.
        if (!ShowPreview)
        {
            _fadeMode = FadeModes.FadeOut;
        }
    }

    internal override void D2DRenderTargetChanged(DeviceContext deviceContext)
    {
        // Brushes and the layer belong to a device context, so the old ones are released before
        // new ones are created for the new context.
        DisposeResources();

        _imageLayer = this.GetLayerFromCollection<ThermalImageLayer>();
        if(_imageLayer == null)
        {
            // Every draw depends on the image layer for its size, zoom, visible section and
            // bitmap.
            throw new Exception("This layer requires ThermalImageLayer in the stack");
        }

        _whiteBrush = new SolidColorBrush(deviceContext, new RawColor4(0.9f, 0.9f, 0.9f, 0.95f));
        _blackBrush = new SolidColorBrush(deviceContext, new RawColor4(0.2f, 0.2f, 0.2f, 0.95f));
        // A fully transparent brush, used only with Copy blend to clear the band above the image.
        _clearBrush = new SolidColorBrush(deviceContext, new RawColor4(0, 0, 0, 0));
        _zoomedRegionBorderBrush = new SolidColorBrush(deviceContext, new RawColor4(0.7f, 0.2f, 0.2f, 0.95f));
        _opaqueOverlayBrush = new SolidColorBrush(deviceContext, new RawColor4(1f, 1f, 1f, 0.4f));
        _zoomPreviewLayer = new Layer(deviceContext);

        // Forces a frame so the preview is drawn with the new resources.
        _renderRequired = true;
    }

    internal override void OnMouseEvent(MouseEvent mouseEvent)
    {
        // Mouse input is ignored unless the image is zoomed in and the preview is shown.
        if (_zoomed && _showPreview)
        {
            // Press requires the button mask to be exactly the left button. Release clears the
            // drag once the left button is no longer in the mask.
            if (mouseEvent.EventType == MouseEvent.MouseEventType.Down && mouseEvent.ButtonMask == MouseEvent.MouseEventButtons.LeftButton)
                _clickDown = true;

            if (mouseEvent.EventType == MouseEvent.MouseEventType.Up && ((mouseEvent.ButtonMask & MouseEvent.MouseEventButtons.LeftButton) == 0))
                _clickDown = false;

            if (mouseEvent.EventType == MouseEvent.MouseEventType.Leave)
                _clickDown = false;

            // Inside the thumbnail, the event is consumed and a hand cursor is shown. Outside it,
            // any drag is cancelled.
            if (_zoomPreviewRect.Contains(mouseEvent.Location))
            {
                mouseEvent.Handled = true;
                mouseEvent.Cursor = Cursors.Hand;

                if (_clickDown)
                {
                    // Converts the pointer offset within the thumbnail to image coordinates.
                    // Example: a 180 px thumbnail of a 640 px wide image gives a scale of about
                    // 3.556, so offset (90,60) becomes image point (320, 213.3).
                    var prClickCenter = mouseEvent.Location - _zoomPreviewRect.Location;
                    // noting that the width of the rect _is_ the width of the base image * zoom mag = _ZoomPreviewRect.Width
                    var iCenterScale = _imageLayer.RotatedBaseImageSize.Width / _zoomPreviewRect.Width;

                    prClickCenter = prClickCenter * iCenterScale;

                    _imageLayer.ZoomAtImageXY(0, prClickCenter);
                }
            }
            else
            {
                _clickDown = false;
            }
        }
    }

    /// <summary>
    /// The fade direction stepped by D2DDraw.
    /// </summary>
    private enum FadeModes
    {
        None,
        FadeOut,
        FadeIn,
    }
}
