using DalneTec.Common.Imaging;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DXGI;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Bitmap = SharpDX.Direct2D1.Bitmap;
using Color = SharpDX.Color;

namespace DalneTec.UI.Wpf.D2D;

/*********************************************************************
 * 
 * What we have is three coordinate systems
 *  Image Raw     - unrotated unscaled original thermal image - image index size thermalImageSize
 *  Image Rotated - This is the total actual image size after rotation 
 *  Screen        - The coordinate system of the output screen.
 * 
 *  * Set Zooom Properties 
 *  1. zoomLevel = 1, location.width or height = 0 are the default, 
 *     Changing the zoomlevel calculates a new location with zoomLevelChanged Flag set -> layout()
 *         location width and height are zero and layout will fill screen or fit height to keep aspect
 *         location x and y define the upper left zoomed image coord from which to start rendering in an unrotated world
 *         
 *  2. Rotation basically changes the image size on screen after zoom
 *      layoutsizechanged flag -> layout()
 *  3  Zoom Levels from 1 upwards are in steps of 0.25 and have a maximum level of 10
 * 
 * Layout calculates whats shown on screen - it only needs to occur if zoomLevelChanged is true or LayoutSizeChanged is true
 * LayoutSizeChanged is true if there are different Device IO panes or the window resizes etc. and would require new layout
 * 
 * Layout Process
 * 1. Allow a max display image size.
 *  1.1 Its a rotated image size and depends on rotation setting
 *  1.2 Shrink X,Y to keep aspect ratio and fit screen
 *      determine a scale factor    baseToTargetScale from image to the screen
 *      determine a inverse scale   targetToBaseScale from screen to the base
 *        
 * 2. Create the color bitmap if required
 * 3. Copy to color bitmap if new image or buffer update
 * 5. What are the max image dimensions now
 *          w = rotatedImageSize(w) / scale; gives us max width we can draw
 *          h = rotatedImageSize(h) / scale; max height 
 *          Clip
 * 6. Get rendertarget limits
 *          x = 0, y = 0, rw = w, rh = h
 *          if rw > w
 *             x = (rw - w)/2
 *             rw = w
 *          if rh > h
 *             y = (rh - h)/2
 *             rh = h
 * 7.  Zoom
 *      The current display area is scaled by zoomscale from 6 - this can push us outside the rendervalid area
 * 8. Checks zoomedLocation is within the rotated image size, if not, rotatedzoomed is moved inside and zoomLocationChanged event fired
 * 9. Finds the drawing location which is where we draw our image size display area
 *          (rotatedzoomed*scale)
 *          if zoomlevel is 1 - we have to start from a 0,0 in rotated space
 * 
 * REALIGN
 * -------
 * Every time we pan or clip, we need to update the scrollbars etc. This is really complicated.
 * We take the zoomed rotated working frame and compare it back into the image array index space
 * Once in thermalarray index space, we can then use that to work out the scrollbars (our viewport is bounded to this region)
 * 
 * Mouse Input
 * -----------
 * 1. Transform Coords to rotated inator
 * 2. Convert to basesize coords
 * 3. adjust for zoom
 * 
 * Setup
 * -----
 * All these parameters are setup in the ThermalImageDevicePanel/ThermalDeviceView and synchronised with the 2Dview of a single device
 * These properties prevent any viewer side updates
 ************************************************************************/

public sealed class ThermalImageLayer : D2DLayer
{
    /// <summary>
    /// Zoom moves in quarter steps, so from 1.0 the levels are 1.25, 1.5 and so on, up to
    /// ZoomMaxLimit.
    /// </summary>
    private const float ZoomLevelStep = 0.25f;
    private const float ZoomMaxLimit = 10.0f;
    /// <summary>
    /// Idle period in milliseconds. The timer is one-shot and each mouse event pushes it back by
    /// this much.
    /// </summary>
    private const int MouseIdleTime = 5000;

    private Bitmap _thermalImage;
    private Bitmap1 _thermalImageRotated;
    private Size2 _thermalImageSize = Size2.Zero;
    private Size2 _rotatedThermalImageSize;
    private readonly object _imageLock = new object();
    private Size2F _renderTargetSize;
    private bool _disposed;
    private int[] _colourImageBuffer;
    /// <summary>
    /// Maps every possible 16-bit raw value to a packed 32-bit BGRA colour. 65536 entries means any
    /// ushort sample indexes it without a bounds check.
    /// </summary>
    public int[] PaletteLUT { get; } = new int[65536];
    private bool _imageUpdate;
    private RectangleF _drawLocation; //rotated region to draw
    private RectangleF _baseLayout; //size of rotated thermalImageBitmap when layout was called
    private RectangleF _visibleImageSection;
    private RectangleF _zoomedLocation; //zoomed location
    private Vector2 _pendingImageMove;
    private RectangleF _visibleImageRenderLocation;
    private bool _zoomedOut;
    private bool _layoutSizesChanged;
    private bool _layoutChanged;
    private bool _mouseDrag;
    private bool _rotationChanged;
    private bool _renderRequired;
    private bool overImg;
    private Vector2 _dragStart;
    private float _zoomLevel = 1.0f;
    private float _zoomedLayoutToImageScale;
    private float _imageToZoomedLayoutScale;
    private float _imageToBaseLayoutScale;
    private ImageRotations _imageRotation = ImageRotations.Rotation0;
    private Matrix3x2 _rotationMatrix;
    private Matrix3x2 _rotationMatrixInverse;
    private Vector2 _cursorLocation;
    private Brush dotBrush;
    private System.Threading.Timer _timer;
    private ImageAlignment _imageAlignment = ImageAlignment.Centre;


    public delegate void CursorChangedDelegate(bool overImage, string deviceName);

    public delegate void ZoomLevelChangedDelegate(ThermalImageLayer layer, float zoomLevel);

    public delegate void ZoomLocationChangedDelegate(ThermalImageLayer layer, RectangleF zoomedLocation);

    public delegate void RotationChangedDelegate(ThermalImageLayer layer, ImageRotations rotation);

    public delegate void LayoutChangedDelegate(string deviceName);

    public delegate void MouseIdleStateUpdatedDelegate(string deviceName);


    public event ZoomLevelChangedDelegate? ZoomLevelChanged;
    public event ZoomLocationChangedDelegate? ZoomLocationChanged;
    public event RotationChangedDelegate RotationChanged;
    public event CursorChangedDelegate? OnCursorChanged;
    public event LayoutChangedDelegate? OnLayoutChanged;
    public event MouseIdleStateUpdatedDelegate? OnMouseIdleUpdated;
    public override bool Visible { get; set; }
    public string DeviceName { get; set; }
    public bool AllowMouseWheelZoom { get; set; } = false;

    public enum ImageRotations
    {
        Rotation0 = 0,
        Rotation90 = 90,
        Rotation180 = 180,
        Rotation270 = 270
    }

    public enum ImageAlignment
    {
        Left,
        Centre
    }

    public ThermalImageLayer()
    {
        // One-shot timer with period Infinite. It fires once after MouseIdleTime unless
        // OnMouseEvent re-arms it first.
        _timer = new System.Threading.Timer(TimerCallback, null, MouseIdleTime, Timeout.Infinite);
    }

    public override bool RequiresRender => _renderRequired;

    public float ZoomLevel
    {
        get => _zoomLevel;
        set
        {
            if (_zoomLevel == value) return;
            float Old = _zoomLevel;
            _zoomLevel = value;

            // Values just above 1 snap to 1, so float drift from repeated 0.25 steps cannot leave
            // the zoom a hair above the fully zoomed-out level.
            if (_zoomLevel < 1.001f)
            {
                _zoomLevel = 1.0f;
            }

            if (_zoomLevel > ZoomMaxLimit)
            {
                _zoomLevel = ZoomMaxLimit;
            }

            // Zooming out can leave old pixels outside the smaller draw area, so the next draw
            // clears the target first.
            if (_zoomLevel < Old)
                _zoomedOut = true;

            _layoutChanged = true;
            _renderRequired = true;
            ZoomLevelChanged?.Invoke(this, _zoomLevel);
        }
    }

    public ImageRotations ImageRotation
    {
        get => _imageRotation;
        set
        {
            if (_imageRotation == value) return;
            _imageRotation = value;
            SetRotationMatrix();
            _rotationChanged = true;
            _layoutSizesChanged = true;
            _layoutChanged = true;
            _zoomedOut = true;
            _renderRequired = true;
            RotationChanged?.Invoke(this, _imageRotation);
        }
    }

    public ImageAlignment ZoomedOutAlignment
    {
        get => _imageAlignment;
        set
        {
            _imageAlignment = value;
            _layoutChanged = true;
            _renderRequired = true;
        }
    }

    public Size2 BaseImageSize => _thermalImageSize;
    public Size2 RotatedBaseImageSize => _rotatedThermalImageSize;
    public RectangleF VisibleImageSection
    {
        get => _visibleImageSection;
    }

    public RectangleF VisibleImageRenderLocation
    {
        get => _visibleImageRenderLocation;
    }

    public Bitmap ThermalImageBitmap
    {
        get => _thermalImage;
    }

    public Bitmap1 ThermalImageBitmapRotated 
    {
        get => _thermalImageRotated;
    }

    public float ScaleImageToDraw => _imageToZoomedLayoutScale;
    public float ScaleDrawToImage => _zoomedLayoutToImageScale;
    public RectangleF DrawingLocation => _drawLocation;

    public Size2F RenderTargetSize => _renderTargetSize;

    /// <summary>
    /// Runs under _imageLock so a frame arriving from another thread cannot swap the buffer or
    /// sizes mid-draw.
    /// </summary>
    internal override void D2DDraw(DeviceContext deviceContext)
    {
        _renderRequired = false;
        lock (_imageLock)
        {
            // Layout must run before the bitmaps are created, because it sets
            // _rotatedThermalImageSize, which the rotated bitmap uses.
            if (_layoutChanged || _layoutSizesChanged)
            {
                Layout();
            }

            if (_thermalImage == null)
            {
                // No frame has arrived yet, so there is nothing to allocate or draw.
                if (_thermalImageSize.Width == 0) return;
                var bitmapProperties = new BitmapProperties
                {
                    DpiX = 96.0f,
                    DpiY = 96.0f,
                    PixelFormat = new SharpDX.Direct2D1.PixelFormat(Format.B8G8R8A8_UNorm, SharpDX.Direct2D1.AlphaMode.Ignore)
                };

                _thermalImage = new Bitmap(deviceContext, _thermalImageSize, bitmapProperties);
            }

            // Any new rotated bitmap starts empty, so the image update is forced to repaint it
            // from the source frame.
            if (_thermalImageRotated == null || _rotationChanged)
            {
                _rotationChanged = false;
                _thermalImageRotated?.Dispose();
                var bitmapProperties = new BitmapProperties1
                {
                    DpiX = 96.0f,
                    DpiY = 96.0f,
                    BitmapOptions = BitmapOptions.Target,
                    PixelFormat = new SharpDX.Direct2D1.PixelFormat(Format.B8G8R8A8_UNorm, SharpDX.Direct2D1.AlphaMode.Ignore)
                };

                _thermalImageRotated = new Bitmap1(deviceContext, _rotatedThermalImageSize, bitmapProperties);
                _imageUpdate = true;
            }

            if (_imageUpdate)
            {
                _imageUpdate = false;
                // Stride is 4 bytes per BGRA pixel times the width. _colourImgPtr must point to a
                // buffer of exactly _thermalImageSize pixels.
                _thermalImage.CopyFromMemory(_colourImgPtr, (4 * _thermalImageSize.Width));
                var target = deviceContext.Target;
                // The frame is drawn once through the rotation matrix into an offscreen target.
                // Each later draw only scales that rotated bitmap and does not rotate again.
                deviceContext.Target = _thermalImageRotated;
                deviceContext.Transform = _rotationMatrix;
                deviceContext.DrawBitmap(_thermalImage, 1f, BitmapInterpolationMode.NearestNeighbor);
                deviceContext.Transform = Matrix3x2.Identity;
                // Restores the caller's target so the screen draw that follows lands on the real
                // render target.
                deviceContext.Target = target;
            }

            if (_zoomedOut)
            {
                _zoomedOut = false;
                deviceContext.Clear(new Color(0,0,0,0));
            }

            // Clips to the draw rectangle so a zoomed bitmap larger than the view is cut at its
            // bounds.
            deviceContext.PushAxisAlignedClip(_drawLocation, AntialiasMode.PerPrimitive);
            deviceContext.DrawBitmap(_thermalImageRotated, _drawLocation, 1f, BitmapInterpolationMode.NearestNeighbor);
            deviceContext.PopAxisAlignedClip();
        }
    }

    /// <summary>
    /// Screen to rotated-image pixels. Example: drawLocation.X=-200, scale 0.5, screen x=100 gives
    /// (100+200)*0.5=150.
    /// </summary>
    public Vector2 GetRotatedImageXYFromRenderXY(Vector2 location)
    {
        var x2 = (location.X - _drawLocation.X) * ScaleDrawToImage;
        var y2 = (location.Y - _drawLocation.Y) * ScaleDrawToImage;
        return new Vector2((float)x2, (float)y2);
    }

    public Vector2 GetImageXYFromRenderXY(Vector2 location)
    {
        return GetImageXYFromRotatedXY(GetRotatedImageXYFromRenderXY(location));
    }

    public Vector2 GetImageXYFromRotatedXY(Vector2 location)
    {
        return Matrix3x2.TransformPoint(_rotationMatrixInverse, location);
    }

    /// <summary>
    /// Inverse of GetImageXYFromRenderXY: rotate first, then scale and offset into screen space.
    /// </summary>
    public Vector2 GetRenderXYFromImageXY(Vector2 location)
    {
        var rotated = RotateToImageRotation(location);
        rotated.X = rotated.X * _imageToZoomedLayoutScale + _drawLocation.X;
        rotated.Y = rotated.Y * _imageToZoomedLayoutScale + _drawLocation.Y;
        return rotated;
    }

    /// <summary>
    /// Rotation can swap which corner is top-left, so the rectangle is rebuilt from the min corner
    /// and the absolute size.
    /// </summary>
    public RectangleF GetImageRectFromRenderRect(RectangleF rect)
    {
        var c1 = GetImageXYFromRenderXY(rect.TopLeft);
        var c2 = GetImageXYFromRenderXY(rect.BottomRight);
        var rtl = Vector2.Min(c1, c2);
        var br = Vector2.Abs(c2 - c1);
        return new RectangleF(rtl.X, rtl.Y, br.X, br.Y);
    }

    public RectangleF GetRenderRectFromImageRect(RectangleF rect)
    {
        var c1 = GetRenderXYFromImageXY(rect.TopLeft);
        var c2 = GetRenderXYFromImageXY(rect.BottomRight);
        var rtl = Vector2.Min(c1, c2);
        var br = Vector2.Abs(c2 - c1);
        return new RectangleF(rtl.X, rtl.Y, br.X, br.Y);
    }

    public bool IsOverImage(Vector2 location, out Vector2 rotatedImageLocation)
    {
        rotatedImageLocation = GetRotatedImageXYFromRenderXY(location);

        // Bounds are inclusive at 0 and exclusive at the rotated width and height, so the point
        // always indexes a valid rotated pixel.
        return rotatedImageLocation.X < 0 | rotatedImageLocation.Y < 0 ||
               rotatedImageLocation.X >= _rotatedThermalImageSize.Width ||
               rotatedImageLocation.Y >= _rotatedThermalImageSize.Height
            ? false
            : true;
    }

    public void SetZoomProperties(RectangleF zoomedLocation, double imageRotation, float zoomLevel)
    {
        // Writes the fields directly, skipping the ZoomLevel setter, so no ZoomLevelChanged event
        // echoes back to the synchronising host. It also skips that setter's clamping.
        _zoomLevel = zoomLevel;
        _zoomedLocation = zoomedLocation;
        _layoutChanged = true;
        _renderRequired = true;
        // The double is turned into text and parsed as an enum name or number. Only 0, 90, 180 or
        // 270 parse to a defined rotation.
        ImageRotation = (ImageRotations)Enum.Parse(typeof(ImageRotations), imageRotation.ToString());
    }

    public unsafe void SetThermalImage(ImageFrame frame)
    {
        // The frame buffers stay locked until the colourised copy is done, then they are released
        // below.
        int u = frame.LockBuffers();

        lock (_imageLock)
        {
            if (_thermalImageSize.Width != frame.MetaData.FrameWidth ||
                _thermalImageSize.Height != frame.MetaData.FrameHeight)
            {
                _thermalImageSize = new Size2(frame.MetaData.FrameWidth, frame.MetaData.FrameHeight);
                // Allocated on the pinned object heap so the array never moves and the pointer
                // taken next stays valid after the fixed block ends.
                _colourImageBuffer = GC.AllocateArray<int>(frame.MetaData.FrameWidth * frame.MetaData.FrameHeight, true);

                fixed (int* pixels = _colourImageBuffer)
                {
                    _colourImgPtr = (IntPtr)pixels;
                } 

                //force recalc of the bitmap sizes
                _thermalImage?.Dispose();
                _thermalImage = null;
                _rotationChanged = true;
                _layoutSizesChanged = true;
                _layoutChanged = true;
                // The rotation translations depend on the image width and height, so the matrix is
                // rebuilt for the new size.
                SetRotationMatrix();
            }

            ColouriseImage(frame);

            _imageUpdate = true;
            _renderRequired = true;
        }
        frame.ReleaseLock(u);
    }

    public void ForceRedraw()
    {
        _renderRequired = true;
    }

    public void ZoomAtViewCentre(int steps)
    {
        if (!CanZoomSteps(steps)) return;
        lock (_imageLock)
        {
            // The new rect is measured only for its size. Centring keeps the same midpoint: half
            // the width and height difference becomes the pan.
            RectangleF newRect = GetZoomedImageRect(ZoomLevel + (float)steps * ZoomLevelStep, new Vector2());
            var x = (_zoomedLocation.Width - newRect.Width) / 2;
            var y = (_zoomedLocation.Height - newRect.Height) / 2;
            _pendingImageMove = new Vector2(x, y);
            ZoomLevel += (float)steps * ZoomLevelStep;
            _layoutChanged = true;
        }
    }

    //this assumes that to preserve the cursor area, we should not change the zoom rect left or top which will
    //result in a different image cursor location
    public void ZoomAtImageXY(int steps, Vector2 location)
    {
        if (!CanZoomSteps(steps)) return;
        lock (_imageLock)
        {
            RectangleF newRect = GetZoomedImageRect(ZoomLevel + (float)steps * ZoomLevelStep, new Vector2());
            // These are the X and Y in the Actual Image Coordinates that we want to stay where the user clicked
            var x = location.X - newRect.Width / 2;
            var y = location.Y - newRect.Height / 2;
            // Pan that puts the target image point at the centre of the new zoomed rect.
            _pendingImageMove = new Vector2(x - _zoomedLocation.X, y - _zoomedLocation.Y);
            ZoomLevel += (float)steps * ZoomLevelStep;
            _layoutChanged = true;
        }
    }


    public void ZoomAtCursor(int steps)
    {
        if (!CanZoomSteps(steps)) return;
        lock (_imageLock)
        {
            // Only zooms when the last known cursor position lies over the image, because the
            // cursor ratio needs a point inside the rect.
            if (!IsOverImage(_cursorLocation, out var rotLocation)) 
                return;

            RectangleF newRect = GetZoomedImageRect(ZoomLevel + (float)steps * ZoomLevelStep, new Vector2());
            //ratio of cursor position compared to original width
            var cursorRatioX = (rotLocation.X - _zoomedLocation.X) / _zoomedLocation.Width;
            // These are the X and Y in the Actual Image Coordinates that we want to stay where the user clicked
            var x = rotLocation.X - (newRect.Width * cursorRatioX);
            var cursorRatioY = (rotLocation.Y - _zoomedLocation.Y) / _zoomedLocation.Height;
            // These are the X and Y in the Actual Image Coordinates that we want to stay where the user clicked
            var y = rotLocation.Y - (newRect.Height * cursorRatioY);
            _pendingImageMove = new Vector2(x - _zoomedLocation.X, y - _zoomedLocation.Y);
            ZoomLevel += (float)steps * ZoomLevelStep;
        }
    }

    public void ResetZoom()
    {
        lock (_imageLock)
        {
            ZoomLevel = 1;
        }
    }

    private Size2 RotateToImageRotation(Size2 size)
    {
        if (_imageRotation == ImageRotations.Rotation90 || _imageRotation == ImageRotations.Rotation270)
            return new Size2(size.Height, size.Width);
        return size;
    }

    private Vector2 RotateToImageRotation(Vector2 vector)
    {
        return Matrix3x2.TransformPoint(_rotationMatrix, vector);
    }

    /// <summary>
    /// The 90° and 270° offsets move the rotated image back into positive coordinates. For example,
    /// 90° maps (0,0) to (Height,0).
    /// </summary>
    private void SetRotationMatrix()
    {
        //matrix is a 3x3 axis and offset transformation matrix
        //[X] = [cos sin ox][x]
        //[Y] = [-sin cos oy][y]
        //[0] = [0     0 1][1]

        //transposing this into our 2x2 Matrix
        //_ = [a c][x]
        //  = [b d][y]
        //a = cos
        //b = -sin
        //c = sin
        //d = cos

        switch (_imageRotation)
        {
            case ImageRotations.Rotation0:
                _rotationMatrix.M11 = 1f;
                _rotationMatrix.M12 = 0f;

                _rotationMatrix.M21 = (float)0;
                _rotationMatrix.M22 = 1f;

                _rotationMatrix.TranslationVector = new Vector2(0.0f, 0.0f);
                break;
            case ImageRotations.Rotation90:
                _rotationMatrix.M11 = (float)0;
                _rotationMatrix.M12 = 1f;

                _rotationMatrix.M21 = -1f;
                _rotationMatrix.M22 = (float)0;
                
                _rotationMatrix.TranslationVector = new Vector2((float)_thermalImageSize.Height, 0.0f);
                break;
            case ImageRotations.Rotation180:
                _rotationMatrix.M11 = (float)-1;
                _rotationMatrix.M12 = 0;

                _rotationMatrix.M21 = (float)0;
                _rotationMatrix.M22 = (float)-1;

                _rotationMatrix.TranslationVector = new Vector2((float)_thermalImageSize.Width, (float)_thermalImageSize.Height);
                break;
            case ImageRotations.Rotation270:
                _rotationMatrix.M11 = (float)0;
                _rotationMatrix.M12 = (float)-1;

                _rotationMatrix.M21 = (float)1;
                _rotationMatrix.M22 = (float)0;

                _rotationMatrix.TranslationVector = new Vector2(0, (float)_thermalImageSize.Width);
                break;
        }

        // The inverse maps rotated coordinates back to raw image coordinates for the input
        // conversions.
        _rotationMatrixInverse = _rotationMatrix;
        _rotationMatrixInverse.Invert();
    }

    /// <summary>
    /// Clears _pendingImageMove as a side effect, so any pending pan is used once, by whichever
    /// caller builds the next rect.
    /// </summary>
    private RectangleF GetZoomedImageRect(float zoomLevel, Vector2 offset)
    {
        var scale = _imageToBaseLayoutScale / zoomLevel;
        RectangleF rect = new();
        rect.Location += offset;
        _pendingImageMove.X = 0f;
        _pendingImageMove.Y = 0f;
        rect.Width = _renderTargetSize.Width * scale;
        rect.Height = _renderTargetSize.Height * scale;
        // At zoom 1 the offset is ignored, so the fully zoomed-out view always starts at the image
        // origin.
        if (!CanZoomSteps(-1))
        {
            rect.X = 0;
            rect.Y = 0;
        }

        return rect;
    }

    /// <summary>
    /// Clamps the zoomed area to the rotated image bounds. Trimming a side sets _zoomedOut so that
    /// stale pixels are cleared.
    /// </summary>
    private RectangleF GetVisibleImageRect(RectangleF zoomedArea)
    {
        var zRect = zoomedArea;
        //slice off the right bits
        if (zRect.X + zRect.Width >= _rotatedThermalImageSize.Width)
        {
            zRect.Width -= zRect.X + zRect.Width - (float)_rotatedThermalImageSize.Width;
            _zoomedOut = true;
        }

        //slice off the bottom bits
        if (zRect.Y + zRect.Height >= _rotatedThermalImageSize.Height)
        {
            zRect.Height -= zRect.Y + zRect.Height - (float)_rotatedThermalImageSize.Height;
            _zoomedOut = true;
        }

        //slice off the left if required
        if (zRect.X < 0)
        {
            zRect.Width += zRect.X;
            zRect.X = 0;
            _zoomedOut = true;
        }

        //slice off the top if required
        if (zRect.Y < 0)
        {
            zRect.Height += zRect.Y;
            zRect.Y = 0;
            _zoomedOut = true;
        }

        return zRect;
    }


    private void Layout()
    {
        _layoutChanged = false;
        // Recomputed on every layout because the rotation may have swapped width and height.
        _rotatedThermalImageSize = RotateToImageRotation(_thermalImageSize);
        //calculate the bitmap bounds
        if (_layoutSizesChanged)
        {
            //get the bitmap scale size
            var scaleY = (float)_rotatedThermalImageSize.Height / (float)_rotatedThermalImageSize.Width;
            //fit to width (of the render target)
            float w = _renderTargetSize.Width * scaleY;
            float h = _renderTargetSize.Width;
            if (w > _renderTargetSize.Height)
            {
                //fit to height (of the render target)
                w = _renderTargetSize.Height;
                h = w / scaleY;
            }
            _baseLayout.Width = h;
            _baseLayout.Height = w;
            _layoutSizesChanged = false;
            _renderRequired = true;
            // Image pixels per screen pixel at zoom 1. For 320 wide drawn at 533.3, that is 0.6.
            _imageToBaseLayoutScale = _rotatedThermalImageSize.Width / h;
        }

        _zoomedLayoutToImageScale = _imageToBaseLayoutScale / ZoomLevel;
        // The pending pan from zoom or drag is applied here. GetZoomedImageRect then resets it.
        var moved = _zoomedLocation.Location + _pendingImageMove;
        var zoomedRect = GetZoomedImageRect(ZoomLevel, moved);
        _visibleImageSection = GetVisibleImageRect(zoomedRect);
        _zoomedLocation = zoomedRect;
        ZoomLocationChanged?.Invoke(this, _zoomedLocation);
        var scale = 1/_zoomedLayoutToImageScale;
        _imageToZoomedLayoutScale = scale;
        // The negative offset shifts the scaled bitmap so that the zoomed rect's origin lands at
        // screen 0,0.
        _drawLocation.X = -zoomedRect.X * scale;
        _drawLocation.Y = -zoomedRect.Y * scale;
        _drawLocation.Width = _baseLayout.Width * ZoomLevel;
        _drawLocation.Height = _baseLayout.Height * ZoomLevel;

        if (_imageAlignment == ImageAlignment.Centre)
        {
            // Centring only applies when fully zoomed out. When zoomed in, the pan fixes the
            // position.
            if (!CanZoomSteps(-1))
            {
                //just move the rotated rect by the excess.
                _drawLocation.X += (_renderTargetSize.Width - _drawLocation.Width)/2;
                _drawLocation.Y += (_renderTargetSize.Height - _drawLocation.Height)/2;
            }
        }

        var loc = _visibleImageSection.Location * scale + _drawLocation.Location;
        _visibleImageRenderLocation = new RectangleF(loc.X, loc.Y, _visibleImageSection.Width * scale, _visibleImageSection.Height * scale);
        OnLayoutChanged?.Invoke(DeviceName);
    }

    internal override void D2DRenderTargetChanged(DeviceContext deviceContext)
    {
        lock (_imageLock)
        {
            _renderTargetSize = deviceContext.Size;
            DisposeResources();
            dotBrush = new SolidColorBrush(deviceContext, Color.White);
            _layoutSizesChanged = true;
            SetRotationMatrix();
            _renderRequired = true;
            _zoomedOut = true;
        }
    }

    internal override void OnMouseEvent(MouseEvent mouseEvent)
    {
        overImg = IsOverImage(mouseEvent.Location, out var rotatedImageLocation);
        OnImageOverCursorChanged(overImg, DeviceName);

        if (!overImg)
        {
            mouseEvent.Cursor = Cursors.Arrow;
            _mouseDrag = false;
            return;
        }

        switch (mouseEvent.EventType)
        {
            case MouseEvent.MouseEventType.Leave:
            case MouseEvent.MouseEventType.Up:
                _mouseDrag = false;
                break;
            case MouseEvent.MouseEventType.Wheel:
                if (_mouseDrag) return;
                if (!AllowMouseWheelZoom) return;
                ZoomAtCursor(mouseEvent.Value > 0 ? 1 : -1);
                break;
            case MouseEvent.MouseEventType.Down:
                _mouseDrag = true;
                _dragStart = rotatedImageLocation;
                break;
            case MouseEvent.MouseEventType.Move:
                if (_mouseDrag)
                {
                    lock (_imageLock)
                    {
                        var dragLocation = GetRotatedImageXYFromRenderXY(mouseEvent.Location);
                        _pendingImageMove.X = -(dragLocation.X - _dragStart.X);
                        _pendingImageMove.Y = -(dragLocation.Y - _dragStart.Y);
                        _layoutChanged = true;
                        _renderRequired = true;
                    }
                }
                _cursorLocation = mouseEvent.Location;
                break;
        }
        
        if (ZoomLevel > 1.1f && _mouseDrag)
        {
            mouseEvent.Cursor = Cursors.ScrollAll;
        }
        else
        {
            mouseEvent.Cursor = Cursors.Cross;
        }

        //you're mouse was moving - so reset the idle timer with specified wait period
        _ = _timer?.Change(MouseIdleTime, Timeout.Infinite);
    }

    /// <summary>
    /// True only if the resulting level stays within 1 to ZoomMaxLimit. CanZoomSteps(-1) being
    /// false means the view is at zoom 1.
    /// </summary>
    private bool CanZoomSteps(int steps)
    {
        var v = ZoomLevel + (float)steps * ZoomLevelStep;
        if (v < 1f)
            return false;
        if (v > ZoomMaxLimit)
            return false;
        return true;
    }
    private IntPtr _colourImgPtr;

    private unsafe void ColouriseImage(ImageFrame frame)
    {
        //pin all our stuff
        GCHandle pinnedRawArray = GCHandle.Alloc(frame.FrameData.DeciKValues,GCHandleType.Pinned);
        GCHandle pinnedColArray = GCHandle.Alloc(PaletteLUT, GCHandleType.Pinned);
        var dest = _colourImageBuffer.Length;
        unsafe
        {
            ushort* rawP = (ushort*)pinnedRawArray.AddrOfPinnedObject();
            int* destP = (int*)_colourImgPtr;
            int* colP = (int*)pinnedColArray.AddrOfPinnedObject();
            {
                // Each raw ushort indexes the 65536-entry palette, one output pixel per raw
                // sample. This assumes the raw data holds at least as many samples as the buffer.
                for (var i = 0; i < dest; i++)
                {
                    destP[i] = colP[rawP[i]];
                }
            }
            pinnedRawArray.Free();
            pinnedColArray.Free();
        }
    }

    private void TimerCallback(object state)
    {
        OnMouseIdleUpdated?.Invoke(DeviceName);
    }

    private void OnImageOverCursorChanged(bool isOverImage, string deviceName)
    {
        OnCursorChanged?.Invoke(isOverImage, deviceName);
    }

    private void DisposeResources()
    {
        _thermalImage?.Dispose();
        _thermalImage = null;
        _thermalImageRotated?.Dispose();
        _thermalImageRotated = null;
        dotBrush?.Dispose();
    }


    public override void Dispose()
    {
        lock (_imageLock)
        {
            if (_disposed) return;
            _disposed = true;
            DisposeResources();
            _timer?.Dispose();
            _timer = null;
        }
    }
}
