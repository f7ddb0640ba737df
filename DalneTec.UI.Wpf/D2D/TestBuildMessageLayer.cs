/*
 * Draws the assembly version string in a pink brush at the top-left of the thermal image area,
 * clipped to that area. D2DRenderTargetChanged rebuilds the brushes and the text layout for each
 * new device context. It records them in a set that is disposed and emptied on the next change and
 * on Dispose, while the DirectWrite factory lives as long as the layer. The layer is always
 * visible, never requests a render and ignores the mouse.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;
using Color = SharpDX.Color;
using Factory = SharpDX.DirectWrite.Factory;
using FontStyle = SharpDX.DirectWrite.FontStyle;
using FontFamily = System.Drawing.FontFamily;

namespace DalneTec.UI.Wpf.D2D;
internal class TestBuildMessageLayer : D2DLayer
{
    /// <summary>
    /// Everything tied to the current device context; the set is locked while it is disposed.
    /// </summary>
    private readonly HashSet<IDisposable> _disposableD2dItems = new();
    private readonly Factory _factory = new();
    private bool _disposed;

    private SolidColorBrush? _fontBrush1;
    private SolidColorBrush? _fontBrush2;
    private ThermalImageLayer? _imageLayer;

    private TextLayout? _textLayout;

    public override bool Visible
    {
        get => true;
        set { }
    }

    public override bool RequiresRender => false;

    public override void Dispose()
    {
        // Repeated Dispose calls do nothing; drawing and target changes also stop once this is
        // set.
        if (_disposed) return;
        _disposed = true;
        DisposeD2dItems();
        _factory.Dispose();
    }

    private void DisposeD2dItems()
    {
        lock (_disposableD2dItems)
        {
            foreach (var item in _disposableD2dItems)
            {
                item.Dispose();
            }

            _disposableD2dItems.Clear();
        }
    }

    internal override void D2DDraw(DeviceContext deviceContext)
    {
        if (_disposed) return;
        // Drawing waits until D2DRenderTargetChanged has created the resources and looked up the
        // thermal layer.
        if (_fontBrush1 == null) return;
        if (_imageLayer == null) return;
        var renderLocation = _imageLayer.DrawingLocation;

        deviceContext.PushAxisAlignedClip((RawRectangleF)renderLocation, AntialiasMode.PerPrimitive);
        // Text starts at the image's top-left, but never closer than 10 px to the control's
        // top-left corner.
        var location = Vector2.Max(renderLocation.TopLeft, new Vector2(10, 10));
        deviceContext.DrawTextLayout(location, _textLayout!, _fontBrush1);
        deviceContext.PopAxisAlignedClip();
    }

    internal override void D2DRenderTargetChanged(DeviceContext deviceContext)
    {
        if (_disposed) return;
        DisposeD2dItems();
        _fontBrush1 = new SolidColorBrush(deviceContext, new RawColor4(1f, .4f, .7f, 1f));
        _fontBrush2 = new SolidColorBrush(deviceContext, new RawColor4(0f, .6f, .3f, 1f));

        _disposableD2dItems.Add(_fontBrush1);
        _disposableD2dItems.Add(_fontBrush2);
        // Font height is a sixteenth of the target height, e.g. a 600 px high target gives 37.5.
        var textFormat = new TextFormat(_factory, FontFamily.GenericMonospace.Name, FontWeight.Normal, FontStyle.Normal, deviceContext.Size.Height / 16);
        _disposableD2dItems.Add(textFormat);
        // The layout is bounded by the whole target size.
        var textLayout = new TextLayout(_factory, D2DLayeredControl.GetAssemblyVersion(), textFormat, deviceContext.Size.Width, deviceContext.Size.Height);
        _disposableD2dItems.Add(textLayout);
        _textLayout = textLayout;
        _imageLayer = GetLayerFromCollection<ThermalImageLayer>();
    }

    internal override void OnMouseEvent(MouseEvent mouseEvent)
    {
    }
}
