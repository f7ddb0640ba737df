namespace DalneTec.Devices.Api.Level2;

/// <summary>
///     Camera features extension class
/// </summary>
public static class CameraFeaturesExt
{
    /// <summary>
    ///     Extension method to detect camera features
    /// </summary>
    /// <param name="flag">Feature flags to check</param>
    /// <param name="featureFlags">Feature flags to look for</param>
    public static bool HasFeature(this CameraFeatureFlags flag, CameraFeatureFlags featureFlags) => (flag & featureFlags) == featureFlags;
}
