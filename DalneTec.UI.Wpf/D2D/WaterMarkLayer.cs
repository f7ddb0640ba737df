/*
 * Draws translucent white text in the top-left corner of the render target, showing a basic-mode
 * label, a pre-release version of the entry assembly, or both on two lines. Create decides the
 * text once and returns null when there is nothing to show, so callers must check for null.
 * D2DRenderTargetChanged must run before anything appears, because it builds the text format,
 * layout and brush that D2DDraw needs. Until then, or after a failed build, drawing does nothing.
 */
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using System;
using System.Reflection;
using SharpDX.Mathematics.Interop;

namespace DalneTec.UI.Wpf.D2D;

internal class WaterMarkLayer : D2DLayer
{
    private const string DebugBuildText = "DEBUG BUILD - INTERNAL USE ONLY";

    private SharpDX.DirectWrite.Factory _dwFactory;
    private TextFormat _textFormat;
    private SolidColorBrush _brush;
    private TextLayout _textLayout;
    private readonly string _watermarkText;
    /// <summary>
    /// Always true, so the watermark is drawn again on every render pass.
    /// </summary>
    public override bool RequiresRender => true;
    public override bool Visible { get; set; } = true;

    private WaterMarkLayer(string watermarkText)
    {
        _watermarkText = watermarkText;
    }

    public static WaterMarkLayer Create(bool isBasicMode)
    {
        string watermarkText = GetWatermarkText(isBasicMode);
        if (!string.IsNullOrEmpty(watermarkText))
        {
            return new WaterMarkLayer(watermarkText);
        }
        // A null result means no watermark layer is created at all.
        return null; 
    }

    private static string GetWatermarkText(bool isBasicMode)
    {
        string assemblyVersion = GetAssemblyVersion();

        if (!string.IsNullOrEmpty(assemblyVersion))
        {
            return isBasicMode
                ? $"{DalneTec.UI.Wpf.Resources.StringResources.BasicMode}\n{assemblyVersion}"
                : assemblyVersion;
        }

        // Without a pre-release version, only basic mode yields text; otherwise the result is
        // null.
        return isBasicMode ? DalneTec.UI.Wpf.Resources.StringResources.BasicMode : null;
    }

    private static string GetAssemblyVersion()
    {
        try
        {
            var attribute = Assembly.GetEntryAssembly()?.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                as AssemblyInformationalVersionAttribute[];

            if (attribute?.Length > 0)
            {
                string version = attribute[0].InformationalVersion;

                // Only a pre-release version is returned
                if (version.Contains("beta", StringComparison.CurrentCultureIgnoreCase) ||
                    version.Contains("alpha", StringComparison.CurrentCultureIgnoreCase))
                {
                    return version;
                }
            }
        }
        catch (Exception)
        {
        }

        // Reached when there is no entry assembly, no attribute, a release version, or an
        // exception.
        return null; 
    }

    internal override void D2DDraw(DeviceContext deviceContext)
    {
        // Skips drawing when the resources were never built or their build failed.
        if (string.IsNullOrEmpty(_watermarkText) || _textLayout == null || _brush == null)
            return;

        try
        {
            deviceContext.DrawTextLayout(
                new RawVector2(10f, 10f),
                _textLayout,
                _brush
                );
        }
        catch (Exception)
        {
        }
    }


    internal override void D2DRenderTargetChanged(DeviceContext deviceContext)
    {
        DisposeResources();
        try
        {
            Size2 p = deviceContext.PixelSize;

            _dwFactory = new SharpDX.DirectWrite.Factory(SharpDX.DirectWrite.FactoryType.Shared);
            // The font scales with the target's pixel height; for example, 1080 pixels gives a
            // size of 54.
            float fontSize = p.Height / 20f;

            _textFormat = new TextFormat(_dwFactory, "Arial", FontWeight.Bold, FontStyle.Normal, fontSize);
            _brush = new SolidColorBrush(deviceContext, new Color4(1f, 1f, 1f, 0.6f));
            // The text is laid out within a 500 by 100 box at the scaled font size.
            _textLayout = new TextLayout(_dwFactory, _watermarkText, _textFormat, 500f, 100f);
        }
        catch (Exception)
        {
            // Clears any partly created objects, so D2DDraw finds nulls and draws nothing.
            DisposeResources();
        }
    }

    internal override void OnMouseEvent(MouseEvent mouseEvent) { }

    private void DisposeResources()
    {
        // Each field is set to null after disposal, so a second call disposes nothing twice.
        _textLayout?.Dispose(); _textLayout = null;
        _textFormat?.Dispose(); _textFormat = null;
        _brush?.Dispose(); _brush = null;
        _dwFactory?.Dispose(); _dwFactory = null;
    }

    public override void Dispose() => DisposeResources();
}
