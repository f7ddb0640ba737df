/*
 * Shows a hover label over the thermal image: once the mouse rests for about 300 ms, it draws a
 * line from the cursor to a boxed label. The label gives the image pixel coordinates and the
 * temperature there in the chosen units. When the cursor is on an ROI whose linked ROI has a
 * lookup table, it adds that ROI's temperature too. OnMouseEvent tracks the cursor and restarts a
 * stopwatch and a one-shot timer whose callback only flags a render; D2DDraw turns the label on
 * once the stopwatch passes the timeout. GenerateText queues text changes and D2DDraw builds them
 * through GenerateTextNow. D2DRenderTargetChanged must run before drawing: it finds the required
 * sibling thermal layer and the optional ROI layer, then creates the brushes and text objects.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.UI.Wpf.D2D.Roi;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;
using static System.Environment;
using Color = SharpDX.Color;
using Factory = SharpDX.DirectWrite.Factory;
using FontStyle = SharpDX.DirectWrite.FontStyle;
using TextAntialiasMode = SharpDX.Direct2D1.TextAntialiasMode;

namespace DalneTec.UI.Wpf.D2D;

internal sealed class TemperatureValuePreviewLayer : D2DLayer
{
    #region Constants

    /// <summary>
    /// Rest time in ms before the label appears; also the length of continuous fast movement after
    /// which it is hidden again.
    /// </summary>
    private const int HOVER_TIMEOUT_MS = 300;
    /// <summary>
    /// Distance in render pixels from the cursor to the label corner, and the margin kept from the
    /// image's right and bottom edges.
    /// </summary>
    private const int TEXT_OFFSET = 15;
    #endregion
    #region Fields

    private DalneTec.Common.Imaging.ImageFrame? _temperatureFrame;
    private TemperatureUnits _displayUnits;
    private readonly Stopwatch _waitTimer = new();
    /// <summary>
    /// Read through RequiresRender; set by the timer callback, by mouse events and by D2DDraw
    /// itself when it needs another pass.
    /// </summary>
    private bool _renderRequired;
    private bool _canShowTextImg;
    /// <summary>
    /// Cleared while the ROI layer is in an edit mode other than View, Move or Resize.
    /// </summary>
    private bool _canShowTextRoi = true;
    private bool _showText;
    private bool _hasRoiLayer;
    private string _previewText = "";
    private string _unitText = "";
    /// <summary>
    /// Set together with _redrawTextGetRoi by GenerateText and consumed by the next D2DDraw.
    /// </summary>
    private bool _redrawText;
    private bool _redrawTextGetRoi;
    /// <summary>
    /// Milliseconds of uninterrupted fast movement; gaps over 30 ms or slow moves reset it.
    /// </summary>
    private int _moveTime;
    private RoiViewEditLayer? _roiLayer;
    private ThermalImageLayer? _thermalLayer;
    /// <summary>
    /// Cursor position in image pixels, snapped to the pixel centre (x.5) while over the image.
    /// </summary>
    private Vector2 _imgCursorLocation;
    private Factory? _dwFactory;
    private TextFormat? _textFormat;
    private TextLayout? _textLayout;
    private SolidColorBrush? _textBrush;
    private SolidColorBrush? _lineBrush;
    private readonly Timer _enableTextTimer;
    /// <summary>
    /// ROI under the cursor from the last lookup, reused when text is built without a fresh lookup.
    /// </summary>
    private RenderableRoi? _hoverRoi;
    #endregion

    #region Properties
    public override bool Visible { get; set; }
    public float FontSize { get; set; } = 12f;
    public string FontFamily { get; set; } = null!;

    public DalneTec.Common.Imaging.ImageFrame? TemperatureFrame
    {
        get => _temperatureFrame;
        set
        {
            _temperatureFrame = value;
            // The label is refreshed only while shown; a hidden label is rebuilt when it next
            // appears.
            if (_showText)
            {
                GenerateText();
            }
        }
    }

    public TemperatureUnits DisplayUnits
    {
        get => _displayUnits;
        set
        {
            _displayUnits = value;
            // Kelvin gets no degree sign; every other unit is its enum name prefixed with °.
            _unitText = (DisplayUnits != TemperatureUnits.K ? @"°" : "") + DisplayUnits;
        }
    }

    public override bool RequiresRender => _renderRequired;
    #endregion

    public TemperatureValuePreviewLayer()
    {
        // Created unarmed; OnMouseEvent arms it as a one-shot with Change(HOVER_TIMEOUT_MS, -1).
        _enableTextTimer = new Timer(TimerCallback);
    }

    private void TimerCallback(object? o)
    {
        // Runs on a thread-pool thread and only flags a render, so D2DDraw gets a chance to check
        // the elapsed hover time.
        _renderRequired = true;
    }

    internal override void D2DDraw(DeviceContext deviceContext)
    {
        // Cleared first so that requests set further down in this pass survive it.
        _renderRequired = false;
        if (!_canShowTextImg || !_canShowTextRoi) return;
        if (!_showText)
        {
            // The stopwatch restarts on every move, so this passes only after 300 ms without
            // movement; the text is queued and another pass requested to draw it.
            if (_waitTimer.ElapsedMilliseconds > HOVER_TIMEOUT_MS)
            {
                _showText = true;
                GenerateText(true);
                _renderRequired = true;
            }

            return;
        }

        //update temperature value at location
        if (TemperatureFrame == null) return;
        // Queued text is built here, on the render pass, before its layout is measured.
        if (_redrawText)
        {
            _redrawText = false;
            GenerateTextNow(_redrawTextGetRoi);
        }

        var renderXY = _thermalLayer!.GetRenderXYFromImageXY(_imgCursorLocation);

        deviceContext.PushAxisAlignedClip((RawRectangleF)_thermalLayer.DrawingLocation, AntialiasMode.PerPrimitive);

        var layout = _textLayout!;
        var metrics = layout.Metrics;


        var imageBoundRect = _thermalLayer.VisibleImageRenderLocation;

        var anchorPoint1 = new Vector2(TEXT_OFFSET, TEXT_OFFSET);
        var anchorPoint2 = new Vector2(TEXT_OFFSET, TEXT_OFFSET);
        // Flip the label left when it would cross the right edge less the margin. Example: cursor
        // at X 500, text 80 wide, right edge 560: 580 > 545, so the dot goes to 485 and the text
        // spans 405 to 485.
        if (renderXY.X + metrics.Width > imageBoundRect.Right - TEXT_OFFSET)
        {
            anchorPoint1.X = -anchorPoint1.X;
            anchorPoint2.X = -anchorPoint2.X - metrics.Width;
        }

        // Same flip upwards, using the label height and the bottom edge.
        if (renderXY.Y + metrics.Height > imageBoundRect.Bottom - TEXT_OFFSET)
        {
            anchorPoint1.Y = -anchorPoint1.Y;
            anchorPoint2.Y = -anchorPoint2.Y - metrics.Height;
        }

        var cursorDotPoint = renderXY + anchorPoint1;
        var textPoint = renderXY + anchorPoint2;

        _lineBrush!.Opacity = 1f;

        //draw line from cursor position to text
        _lineBrush.Color = Color.Black;
        // A 3 px black line under the 2 px WhiteSmoke line drawn below gives an outlined
        // connector.
        deviceContext.DrawLine(renderXY,
            cursorDotPoint,
            _lineBrush, 3f);
        var textRect = new RectangleF(textPoint.X, textPoint.Y, metrics.Width, metrics.Height);
        var textRectBorder1 = textRect;
        // Two nested boxes: the inner one, 2 px larger than the text, is filled; the outer, 4 px
        // larger, gets the black border.
        textRectBorder1.Inflate(2, 2);
        var textRectBorder2 = textRectBorder1;
        textRectBorder2.Inflate(2, 2);
        deviceContext.DrawRectangle(textRectBorder2, _lineBrush, 2f);

        _lineBrush.Color = Color.WhiteSmoke;
        deviceContext.DrawLine(renderXY,
            cursorDotPoint,
            _lineBrush, 2f);

        // The brush is WhiteSmoke by now; 80% opacity lets the image show faintly behind the black
        // text.
        _lineBrush.Opacity = .8f;
        deviceContext.FillRectangle(textRectBorder1, _lineBrush);

        deviceContext.TextAntialiasMode = TextAntialiasMode.Grayscale;
        deviceContext.DrawTextLayout(textPoint, layout, _textBrush);
        deviceContext.PopAxisAlignedClip();
    }


    /// <summary>
    /// Only flags the work; if several calls arrive before a draw, the last getRoi value is used.
    /// </summary>
    private void GenerateText(bool getRoi = false)
    {
        _redrawTextGetRoi = getRoi;
        _redrawText = true;
    }

    /// <param name="getRoi">for performance scenarios, provide the cached roi on move</param>
    private void GenerateTextNow(bool getRoi = false)
    {
        // Truncates to the pixel index, since the stored location sits at x.5.
        var x = (int)_imgCursorLocation.X;
        var y = (int)_imgCursorLocation.Y;


        //get value

        //get temperature using calibration info
        var tempInK = TemperatureFrame!.GetDeciKAtLocation(x, y) / 10.0;
        // Frame values are tenths of a kelvin, e.g. 2950 becomes 295.0 K before conversion to the
        // display units.
        var tempConverted = TemperatureConverter.ConvertValue(tempInK, TemperatureUnits.K, DisplayUnits);
        var textBuilder = new StringBuilder($"X: {(int)_imgCursorLocation.X}, Y: {(int)_imgCursorLocation.Y}{NewLine}T: {tempConverted:N1}{_unitText}");

        if (_hasRoiLayer)
        {
            // With getRoi false the ROI from the previous lookup is reused; either way the result
            // is cached.
            var roi = getRoi ? _roiLayer!.GetFirstRoiAtLocation(_imgCursorLocation) : _hoverRoi;
            _hoverRoi = roi;

            if (roi?.LinkedRoi != null && roi.LinkedRoi.MetaData.FrameLUT != null)
            {
                // Row-major index: FrameWidth 640, x 10 and y 2 give 1290. An out-of-range index
                // drops the ROI line.
                var index = (y * TemperatureFrame.MetaData.FrameWidth) + x;
                if (index >= 0 && index < TemperatureFrame.FrameData.Length)
                {
                    // The raw integrated value goes through the linked ROI's own table rather than
                    // the frame's calibration.
                    tempInK = roi.LinkedRoi.MetaData.FrameLUT.GetTemperatureDeciK(TemperatureFrame.FrameData.IntegratedRawValues[index]) / 10.0;
                    tempConverted = TemperatureConverter.ConvertValue(tempInK, TemperatureUnits.K, DisplayUnits);
                    textBuilder.Append($"{NewLine}{roi.LinkedRoi.DisplayName}: {tempConverted:N1}{_unitText}");
                }
            }
        }

        _previewText = textBuilder.ToString();
        //redraw text layout
        if (_dwFactory == null) return;
        //redraw layout
        _textLayout?.Dispose();
        // 1000×1000 is only the layout bound; D2DDraw sizes the label box from the measured
        // metrics.
        _textLayout = new TextLayout(_dwFactory, _previewText, _textFormat, 1000, 1000);
    }

    internal override void D2DRenderTargetChanged(DeviceContext deviceContext)
    {
        // Releases the previous target's resources and unhooks the old ROI layer before looking it
        // up again, so the handler is never attached twice.
        DisposeResources();

        //test to see if we have roi layer
        _roiLayer = GetLayerFromCollection<RoiViewEditLayer>();
        _hasRoiLayer = _roiLayer != null;
        _thermalLayer = GetLayerFromCollection<ThermalImageLayer>();
        if (_thermalLayer == null)
        {
            // D2DDraw and OnMouseEvent use the thermal layer without null checks.
            throw new Exception("Thermal Layer is required");
        }

        if (_hasRoiLayer)
        {
            _roiLayer!.EditModeChanged += _roiLayer_EditModeChanged;
            // Applies the current mode at once instead of waiting for the next change.
            _roiLayer_EditModeChanged(_roiLayer.EditMode);
        }
        else
        {
            _canShowTextRoi = true;
        }

        //draw a thin line from cursor to text showing value
        _lineBrush = new SolidColorBrush(deviceContext, Color.Red);
        _textBrush = new SolidColorBrush(deviceContext, Color.Black);

        //get device access
        _dwFactory = new Factory();
        _textFormat = new TextFormat(_dwFactory, FontFamily, FontWeight.SemiBold, FontStyle.Normal, FontSize);
        // Queues the first text; it is built on the next draw.
        GenerateText(true);
    }

    private void _roiLayer_EditModeChanged(RoiViewEditLayer.RoiEditModes newMode)
    {
        switch (newMode)
        {
            case RoiViewEditLayer.RoiEditModes.View:
            case RoiViewEditLayer.RoiEditModes.Move:
            case RoiViewEditLayer.RoiEditModes.Resize:
                _canShowTextRoi = true;
                break;
            default:
                _canShowTextRoi = false;
                break;
        }
    }


    internal override void OnMouseEvent(MouseEvent mouseEvent)
    {
        //if we left the control, hide the overlay
        if (mouseEvent.EventType == MouseEvent.MouseEventType.Leave)
        {
            // A render is requested only if a label was on screen, so it gets erased.
            _renderRequired |= _showText;
            _showText = false;
            _canShowTextImg = false;
        }

        if (mouseEvent.EventType != MouseEvent.MouseEventType.Move) return;
        //if we are moving, tell the timer it is okay to display messages again
        var ms = (int)_waitTimer.ElapsedMilliseconds;
        // A gap over 30 ms since the last move starts a new movement run; otherwise the gap adds
        // to the run.
        if (ms > 30)
        {
            //reset move time
            _moveTime = 0;
        }
        else
        {
            _moveTime += ms;
        }

        // After more than 300 ms of continuous fast movement the label hides until the cursor
        // rests again.
        if (_moveTime > HOVER_TIMEOUT_MS)
        {
            _showText = false;
        }

        _waitTimer.Restart();
        // Re-arms the one-shot timer so a render is requested 300 ms after the last move, when
        // D2DDraw can show the label.
        _enableTextTimer.Change(HOVER_TIMEOUT_MS, -1);

        //test to see if we have moved enough to hide the text

        var lastLocation = _imgCursorLocation;

        //test mouse entry
        _canShowTextImg = _thermalLayer!.IsOverImage(mouseEvent.Location, out _imgCursorLocation);

        //correct with rotations
        _imgCursorLocation = _thermalLayer.GetImageXYFromRotatedXY(_imgCursorLocation);

        _showText &= _canShowTextImg;

        // Squared speed in image pixels per ms; slow creeping resets the run so the label stays
        // up.
        if (((_imgCursorLocation - lastLocation) / ms).LengthSquared() < .005f)
        {
            _moveTime = 0;
            //movement was not enough, make sure the overlay is still showing
        }

        if (_canShowTextImg)
        {
            //showing text requires a render, to remove it
            _renderRequired |= _showText;

            //work to determine what location in temperature array for frametemps 
            _imgCursorLocation = new Vector2((int)_imgCursorLocation.X, (int)_imgCursorLocation.Y) + .5f;
        }

        if (_showText)
        {
            //Update uses thermal image as bounds.
            GenerateText(true);
        }
    }

    /// <summary>
    /// Also runs at every render-target change, so everything disposed here is re-created in
    /// D2DRenderTargetChanged.
    /// </summary>
    private void DisposeResources()
    {
        if (_roiLayer != null)
        {
            _roiLayer.EditModeChanged -= _roiLayer_EditModeChanged;
        }

        _lineBrush?.Dispose();
        _dwFactory?.Dispose();
        _textFormat?.Dispose();
        _textBrush?.Dispose();
        _textLayout?.Dispose();
    }

    public override void Dispose()
    {
        DisposeResources();
        // The timer outlives render targets, so it is disposed only here.
        _enableTextTimer.Dispose();
    }
}
