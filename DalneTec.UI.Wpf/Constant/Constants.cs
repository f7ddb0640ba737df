/*
 * String constants that name the application's views. Each control name is a suffix that gets
 * "SDS_" for a live view identifier and "SDSPlayer_" for a playback one. All identifiers are
 * constant interpolated strings, so each is fixed at compile time and follows any change to its
 * control-name constant. SdsViewNamePatterns holds fourteen entries: seven live identifiers, each
 * followed by a literal name starting with "SDS_Playback".
 */
namespace DalneTec.UI.Wpf.Constant;

public static class Constants
{
    /// <summary>
    /// The connecting string
    /// </summary>
    public const string ConnectingString = "Connecting";
    
    /// <summary>
    /// Each control name feeds both a live and a playback identifier below, so renaming one changes
    /// two identifiers.
    /// </summary>
    public const string LiveVideoControlName = "ImagerLive";
    
    public const string LiveTrendControlName = "LiveTrendView";
    
    public const string HistogramControlName = "LiveHistogramView";
    
    public const string SimpleSteelControlName = "LiveSimpleSteelView";
    
    public const string SimpleSlagControlName = "LiveSimpleSlagView";
    
    public const string GaugeSteelControlName = "LiveSteelGaugeView";
    
    public const string GaugeSlagControlName = "LiveSlagGaugeView";
    
    public const string LiveProgressBarControlName = "LiveProgressBarView";

    public const string SimpleTapTemperatureControlName = "LiveSimpleTapTemperatureView";
    
    /// <summary>
    /// This name and the next lack the "Live" prefix most others carry, so the identifier becomes
    /// "SDS_SimpleTapNumberView".
    /// </summary>
    public const string SimpleTapNumberControlName = "SimpleTapNumberView";
    
    public const string SimpleSteelTemperatureControlName = "SimpleSteelTemperatureView";

    public const string UserDataGridControlName = "UserDataGridView";
    
    /// <summary>
    /// The live video view identifier
    /// </summary>
    public const string LiveVideoViewID = $"SDS_{LiveVideoControlName}";
    
    /// <summary>
    /// Live identifiers are "SDS_" plus the control name, here "SDS_LiveTrendView".
    /// </summary>
    public const string LiveTrendViewID = $"SDS_{LiveTrendControlName}";
    
    public const string LiveHistogramViewID = $"SDS_{HistogramControlName}";
    
    /// <summary>
    /// The constant says SimpleValue but the text does not: this one is "SDS_LiveSimpleSteelView".
    /// </summary>
    public const string LiveSimpleValueSteelViewID = $"SDS_{SimpleSteelControlName}";
    
    public const string LiveSimpleValueSlagViewID = $"SDS_{SimpleSlagControlName}";
    
    public const string LiveGaugeSteelViewID = $"SDS_{GaugeSteelControlName}";
    
    public const string LiveGaugeSlagViewID = $"SDS_{GaugeSlagControlName}";
    
    public const string LiveProgressBarViewID = $"SDS_{LiveProgressBarControlName}";

    /// <summary>
    /// Comes out as "SDS_LiveSimpleTapTemperatureView", so search by the text, not by the
    /// constant's name.
    /// </summary>
    public const string LiveTapTemperatureViewID = $"SDS_{SimpleTapTemperatureControlName}";
    
    public const string LiveTapNumberViewID = $"SDS_{SimpleTapNumberControlName}";
    
    public const string LiveSteelTemperatureViewID = $"SDS_{SimpleSteelTemperatureControlName}";

    public const string LiveUserDataGridViewID = $"SDS_{UserDataGridControlName}";
    
    /// <summary>
    /// The playback video view identifier
    /// </summary>
    public const string PlaybackVideoViewID = $"SDSPlayer_{LiveVideoControlName}";
    
    /// <summary>
    /// Playback identifiers put "SDSPlayer_" before the same names, here "SDSPlayer_LiveTrendView",
    /// so the Live in the text stays.
    /// </summary>
    public const string PlaybackTrendViewID = $"SDSPlayer_{LiveTrendControlName}";
    
    public const string PlaybackHistogramViewID = $"SDSPlayer_{HistogramControlName}";
    
    public const string PlaybackSimpleValueSteelViewID = $"SDSPlayer_{SimpleSteelControlName}";
    
    public const string PlaybackSimpleValueSlagViewID = $"SDSPlayer_{SimpleSlagControlName}";
    
    public const string PlaybackGaugeSteelViewID = $"SDSPlayer_{GaugeSteelControlName}";
    
    public const string PlaybackGaugeSlagViewID = $"SDSPlayer_{GaugeSlagControlName}";
    
    public const string PlaybackProgressBarViewID = $"SDSPlayer_{LiveProgressBarControlName}";
    
    public const string PlaybackTapTemperatureViewID = $"SDSPlayer_{SimpleTapTemperatureControlName}";
    
    public const string PlaybackTapNumberViewID = $"SDSPlayer_{SimpleTapNumberControlName}";
    
    public const string PlaybackSteelTemperatureViewID = $"SDSPlayer_{SimpleSteelTemperatureControlName}";
    
    public const string PlaybackUserDataGridViewID = $"SDSPlayer_{UserDataGridControlName}";

    /// <summary>
    /// The SDS view name list
    /// </summary>
    public static readonly string[] SdsViewNamePatterns =
    {
        LiveVideoViewID,
        "SDS_PlaybackImagerView",
        LiveTrendViewID,
        "SDS_PlaybackTrendView",
        LiveSimpleValueSlagViewID,
        "SDS_PlaybackSimpleSlagView",
        LiveSimpleValueSteelViewID,
        "SDS_PlaybackSimpleSteelView",
        LiveGaugeSteelViewID,
        "SDS_PlaybackSlagGaugeView",
        LiveGaugeSlagViewID,
        "SDS_PlaybackSteelGaugeView",
        LiveHistogramViewID,
        "SDS_PlaybackHistogramView"
    };
}
