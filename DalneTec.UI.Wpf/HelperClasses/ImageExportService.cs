using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Enums;

namespace DalneTec.UI.Wpf.HelperClasses;

/// <summary>
/// Service for exporting thermal images with consistent settings across the application
/// </summary>
public class ImageExportService(IViewService viewService) : IImageExportService
{
    // Export configuration
    private const float DefaultScale = 3.0f;
    /// <summary>
    /// These defaults are used when no live view supplies settings. The auto-adjust path keeps
    /// scale 3 and no rotation.
    /// </summary>
    private const double DefaultRotation = 0.0;

    // Services
    private readonly IViewService _viewService = viewService;

    /// <summary>
    /// Settings used during image export
    /// </summary>
    private class ExportSettings
    {
        public float Scale { get; set; }
        public double Rotation { get; set; }
        public PaletteSettings? Palette { get; set; }
    }

    /// <summary>
    /// Saves a thermal image using optimal settings from the UI
    /// </summary>
    public bool SaveThermalImage(string fileName, string formatExtension,
        ImageFrame frame, PaletteSettings? paletteSettings, DeviceConfiguration? deviceConfig)
    {
        // Every failure is logged and reported as false, so callers never see an exception from
        // the export.
        try
        {
            // Check for null frame first
            if (!ValidateInputs(fileName, frame))
            {
                return false;
            }

            // Get optimal export settings from UI if available
            ExportSettings settings = GetExportSettings(frame, paletteSettings, deviceConfig);

            // Determine image format
            FrameImageFormat imageFormat = ParseImageFormat(formatExtension);

            // Perform the actual export
            ExportThermalImage.SaveThermalImage(
                fileName,
                imageFormat,
                frame,
                settings.Palette,
                deviceConfig,
                settings.Rotation,
                settings.Scale);

            return true;
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), $"Error saving thermal image: {fileName}", ex, "SaveThermalImage");
            return false;
        }
    }

    /// <summary>
    /// Checks frame before frame.MetaData. A null frame, an empty file name or missing metadata is
    /// logged, and the export is not attempted.
    /// </summary>
    private bool ValidateInputs(string fileName, ImageFrame? frame)
    {
        if (frame == null)
        {
            ErrorLogService.Error(GetType(), "Cannot save thermal image: frame is null", "ValidateInputs");
            return false;
        }

        if (string.IsNullOrEmpty(fileName))
        {
            ErrorLogService.Error(GetType(), "Cannot save thermal image: fileName is empty", "ValidateInputs");
            return false;
        }

        if (frame.MetaData == null)
        {
            ErrorLogService.Error(GetType(), "Cannot save thermal image: frame metadata is null", "ValidateInputs");
            return false;
        }

        return true;
    }

    /// <summary>
    /// The live view of the named device takes precedence for palette, rotation and scale.
    /// Otherwise the palette range is fitted to the frame's temperatures.
    /// </summary>
    private ExportSettings GetExportSettings(ImageFrame frame, PaletteSettings? paletteSettings, DeviceConfiguration? deviceConfig)
    {
        ExportSettings settings = new()
        {
            Scale = DefaultScale,
            Rotation = DefaultRotation,
            Palette = paletteSettings
        };

        // Without a device name there is no live view to look up.
        if (deviceConfig == null || string.IsNullOrEmpty(deviceConfig.DeviceName))
        {
            return ApplyAutoAdjustment(settings, frame, paletteSettings);
        }

        // Try to get settings from UI
        if (_viewService?.GetImagerLiveView(deviceConfig.DeviceName) is IPaletteConfiguration paletteConfig)
        {
            ApplyUISettings(settings, paletteConfig);
        }
        else
        {
            // If no UI settings available, apply auto-adjustment
            ApplyAutoAdjustment(settings, frame, paletteSettings);
        }

        return settings;
    }

    /// <summary>
    /// Palette and rotation change only when the view returns them. Scale is always replaced by the
    /// view's value.
    /// </summary>
    private static void ApplyUISettings(ExportSettings settings, IPaletteConfiguration paletteConfig)
    {
        // Get palette settings from UI
        if (paletteConfig.GetPaletteSettings() is PaletteSettings palette)
        {
            settings.Palette = palette;
        }

        // Get rotation information from UI
        if (paletteConfig.GetRotationAndFlipInformation() is RotationAndFlipInfo rotationInfo)
        {
            settings.Rotation = rotationInfo.RotationAngle;
        }

        // Get display scale from UI
        settings.Scale = paletteConfig.GetDisplayScale();
    }

    /// <summary>
    /// A palette passed in is modified in place, so the caller's PaletteSettings object ends up
    /// with the frame's range.
    /// </summary>
    private static ExportSettings ApplyAutoAdjustment(ExportSettings settings, ImageFrame frame, PaletteSettings? paletteSettings)
    {
        // Use frame metadata to auto-adjust palette if available
        if (frame.MetaData != null)
        {
            if (paletteSettings == null)
            {
                paletteSettings = new PaletteSettings();
            }

            // Set min/max palette range based on frame data
            paletteSettings.PaletteRangeMinC = (int)frame.MetaData.MinTempC;
            // The int casts truncate toward zero: 36.8 °C becomes 36 and -4.7 °C becomes -4.
            paletteSettings.PaletteRangeMaxC = (int)frame.MetaData.MaxTempC;

            settings.Palette = paletteSettings;
        }

        return settings;
    }

    private static FrameImageFormat ParseImageFormat(string formatExtension)
    {
        // The extension must include the leading dot. Null, ".tif" or "png" without a dot all give
        // PNG.
        return formatExtension?.ToLowerInvariant() switch
        {
            ".png" => FrameImageFormat.PNG,
            ".jpg" or ".jpeg" => FrameImageFormat.JPEG,
            ".bmp" => FrameImageFormat.BMP,
            _ => FrameImageFormat.PNG // Default to PNG
        };
    }
}
