namespace DalneTec.Devices.Api.Level2;

/// <summary>
/// Parses the SPOT+ spot mode.
/// </summary>
public static class SpotModeParser
{
    public class ModeFeatures
    {
        public bool DualDetector { get; set; }
        public bool ProvidesSignalPc { get; set; }
        public bool ProvidesEmissOut { get; set; }
    }

    /// <summary>
    /// Parses the specified mode number.
    /// </summary>
    /// <param name="modeNumber">The mode number.</param>
    public static ModeFeatures Parse(int modeNumber)
    {
        var features = new ModeFeatures();

        // Modes 1 and below have a single detector and 2 is dual only. Modes 3–6 add signal PC,
        // and from 7 emissivity output replaces signal PC.
        features.DualDetector = modeNumber > 1;
        features.ProvidesEmissOut = modeNumber > 6;
        features.ProvidesSignalPc = modeNumber > 2 && !features.ProvidesEmissOut;

        return features;
    }
}
