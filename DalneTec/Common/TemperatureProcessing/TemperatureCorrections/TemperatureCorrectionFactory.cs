using DalneTec.Common.Enumerations;

namespace DalneTec.Common.TemperatureProcessing.TemperatureCorrections;

/// <summary>
/// Picks the temperature correction of a camera type; null for a camera whose correction is not
/// held here.
/// </summary>
public static class TemperatureCorrectionFactory
{
    public static TemperatureCorrection GetTemperatureCorrectionInstance(Cameras cameraType, string calLabel1,
        string calLabel2, int imageWidth, int imageHeight) =>
        cameraType switch
        {
            Cameras.ARCBorescope => new WDRBorescopeTemperatureCorrection(),
            _ => null
        };
}
