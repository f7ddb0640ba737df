namespace DalneTec.Common.Settings;

/// <summary>
/// How a logged tag's values are captured.
/// </summary>
public enum ValueCaptureStrategies
{
    Continuous
}
