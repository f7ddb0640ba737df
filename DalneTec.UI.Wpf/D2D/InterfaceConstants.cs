/*
 * Central table of limits, pixel sizes, opacities, colours and dash patterns for the Direct2D
 * overlay layers; the colours are converted once from SharpDX named colours to Color4 when the
 * type is initialised.
 */
using SharpDX;
using SharpDX.Mathematics.Interop;

namespace DalneTec.UI.Wpf.D2D
{
    internal static class InterfaceConstants
    {
        /// <summary>
        /// RoiBehaviourCreate compares the current ROI count against this and, at 100 or more,
        /// raises its limit-exceeded event instead of finishing a new ROI.
        /// </summary>
        public const int MaxRoiPerDevice = 100;
        public const int FontSizeMinPt = 5;
        public const int FontSizeMaxPt = 18;
        public const int MaxRoiNameChars = 15;
        public const float IconPadding = 3f;
        public const float NodeSize = 6f;
        public const float NodeHighlightOffset = 3f;

        public const float BackgroundFadeMaxAlpha = 0.35f;
        public const float MultiSelectDarkenOpacity = 0.1f;

        /// <summary>
        /// High and low variants share one colour (yellow for warn, red for alarm), so colour alone
        /// does not show which limit was crossed.
        /// </summary>
        public static readonly Color4 IconColourNormal = (Color4)Color.Green;
        public static readonly Color4 IconColourHighWarn = (Color4)Color.Yellow;
        public static readonly Color4 IconColourLowWarn = (Color4)Color.Yellow;
        public static readonly Color4 IconColourHighAlarm = (Color4)Color.Red;
        public static readonly Color4 IconColourLowAlarm = (Color4)Color.Red;

        public static readonly Color4 RoiLineColourHighWarn = (Color4)Color.Yellow;
        public static readonly Color4 RoiLineColourLowWarn = (Color4)Color.Yellow;
        public static readonly Color4 RoiLineColourHighAlarm = (Color4)Color.Red;
        public static readonly Color4 RoiLineColourLowAlarm = (Color4)Color.Red;
        public static readonly Color4 RoiLineColourRolloverHighlight = (Color4)Color.CornflowerBlue;
        public static readonly Color4 RoiLineColourCreateOrSelected = (Color4)Color.Orange;
        public static readonly Color4 RoiGuidelinesColour = (Color4)Color.LightBlue;
        public static readonly Color4 RoiMultiselectBoxColour = (Color4)Color.DodgerBlue;

        public static readonly float[] RoiGuidelineDashStyle = { 6f, 10f };
        public static readonly float[] RoiLabelHintingDashStyle = { 2f, 3f };
    }
}
