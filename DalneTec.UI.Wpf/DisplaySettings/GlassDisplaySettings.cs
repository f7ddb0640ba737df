/*
 * Holds the visibility switches and colors for a glass batch view: the batch overlay and its
 * lines, the matrix text, and which columns, titles and totals a batch table shows. FromString and
 * FromXml rebuild an instance from a GlassBatchDisplay element, and AsXml and AsString write it
 * back. OverlayColor is fixed at construction and FromXml always supplies
 * ConstantColors.OverlayColor, so the OverlayColor element AsXml writes is not read back;
 * BatchOverlayColor is not serialized at all.
 */
namespace DalneTec.UI.Wpf.DisplaySettings;

#region

using System.Windows.Media;
using System.Xml.Linq;
using Brushes = System.Windows.Media.Brushes;
using Colors = System.Windows.Media.Colors;
using ColorConverter = System.Windows.Media.ColorConverter;
using Common.Settings.Glass;

#endregion

public class GlassDisplaySettings
{
    #region Constructors

    /// <summary>
    /// Defaults in parameter order: overlay on, constant overlay color, matrix off, batch table on,
    /// batch percent on, foam percent and the three temperature columns off, black matrix text,
    /// table titles and totals on.
    /// </summary>
    public GlassDisplaySettings()
        : this(true, ConstantColors.OverlayColor, false, true,
            true, false,
            false, false,
            false, Colors.Black, true,
            true) { }

    #endregion

    #region Overlay Settings

    public bool ShowBatchOverlay { get; set; }

    public Color OverlayColor { get; }

    public Color BatchOverlayColor { get; set; }

    /// <summary>
    /// These two lines and the matrix font are not constructor parameters; FromXml sets them
    /// afterwards and treats their elements as optional.
    /// </summary>
    public bool ShowMarkerline { get; set; } = true;
    public bool ShowBatchline { get; set; } = true;

    #endregion

    #region Matrix Settings

    public bool ShowMatrix { get; set; }
    /// <summary>
    /// Stored under the element name MatrixTextFont in XML.
    /// </summary>
    public int MatixTextFont { get; set; } = 12;

    #endregion

    #region Batch Table Settings
    public bool ShowBatchTable { get; set; }

    public bool ShowBatchPercent { get; set; }

    public bool ShowFoamPercent { get; set; }

    public bool ShowMaxTemp { get; set; }
    public bool ShowMeanTemp { get; set; }
    public bool ShowMinTemp { get; set; }

    public Color MatrixTextColor { get; set; }

    public bool ShowTableTitles { get; set; }

    public bool ShowTableTotals { get; set; }

    #endregion

    #region Constructors

    public GlassDisplaySettings(
        bool showBatchOverlay, Color overlayColor, bool showMatrix, bool showBatchTable, bool showBatchPercent,
        bool showFoamPercent,  bool showMaxTemp, bool showMeanTemp, bool showMinTemp,
        Color matrixTextColor, bool showTableTitles, bool showTableTotals)
    {
        ShowBatchOverlay = showBatchOverlay;
        OverlayColor = overlayColor;
        ShowMatrix = showMatrix;
        ShowBatchTable = showBatchTable;
        ShowBatchPercent = showBatchPercent;
        ShowFoamPercent = showFoamPercent;
        ShowMaxTemp = showMaxTemp;
        ShowMeanTemp = showMeanTemp;
        ShowMinTemp = showMinTemp;
        MatrixTextColor = matrixTextColor;
        ShowTableTitles = showTableTitles;
        ShowTableTotals = showTableTotals;
    }

    #endregion

    #region Public Methods

    public static GlassDisplaySettings FromString(string settings)
    {
        // Blank input gives the defaults; other text must be well-formed XML or XElement.Parse
        // throws.
        if (string.IsNullOrWhiteSpace(settings))
        {
            return new GlassDisplaySettings();
        }

        return FromXml(XElement.Parse(settings));
    }

    public string AsString()
    {
        return AsXml().ToString(SaveOptions.DisableFormatting);
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// A null root gives the defaults. Otherwise the ten bool elements passed to the constructor
    /// are required, since an explicit bool cast throws when its element is missing.
    /// </summary>
    internal static GlassDisplaySettings FromXml(XElement settingsRoot)
    {
        if (settingsRoot == null)
        {
            return new GlassDisplaySettings();
        }

        var settings = new GlassDisplaySettings(
            (bool)settingsRoot.Element("ShowBatchOverlay"),
            ConstantColors.OverlayColor,
            (bool)settingsRoot.Element("ShowMatrix"),
            (bool)settingsRoot.Element("ShowBatchTable"),
            (bool)settingsRoot.Element("ShowBatchPercent"),
            (bool)settingsRoot.Element("ShowFoamPercent"),
            (bool)settingsRoot.Element("ShowMaxTemp"),
            (bool)settingsRoot.Element("ShowMeanTemp"),
            (bool)settingsRoot.Element("ShowMinTemp"),
            (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("MatrixTextColor")),
            (bool)settingsRoot.Element("ShowTableTitles"),
            (bool)settingsRoot.Element("ShowTableTotals")
        );

        settings.ShowMarkerline = settingsRoot.Element("ShowMarkerline") != null
            ? (bool)settingsRoot.Element("ShowMarkerline")
            : true;
        settings.ShowBatchline = settingsRoot.Element("ShowBatchline") != null
            ? (bool)settingsRoot.Element("ShowBatchline")
            : true;
        // Absent elements fall back to the initializer defaults: both lines shown and font size
        // 12.
        settings.MatixTextFont = settingsRoot.Element("MatrixTextFont") != null
            ? (int)settingsRoot.Element("MatrixTextFont")
            : 12;
        return settings;
    }

    internal XElement AsXml()
    {
        // GlassBatchDisplay is the child name GlassVideoDisplayControlSettings.FromXml looks up
        // when loading.
        return new XElement("GlassBatchDisplay",
            new XElement("ShowBatchOverlay", ShowBatchOverlay),
            new XElement("OverlayColor", OverlayColor.ToString()),
            new XElement("ShowMarkerline", ShowMarkerline),
            new XElement("ShowBatchline", ShowBatchline),
            new XElement("ShowMatrix", ShowMatrix),
            new XElement("ShowBatchTable", ShowBatchTable),
            new XElement("ShowBatchPercent", ShowBatchPercent),
            new XElement("ShowFoamPercent", ShowFoamPercent),
            new XElement("ShowMaxTemp", ShowMaxTemp),
            new XElement("ShowMeanTemp", ShowMeanTemp),
            new XElement("ShowMinTemp", ShowMinTemp),
            new XElement("MatrixTextColor", MatrixTextColor),
            new XElement("ShowTableTitles", ShowTableTitles),
            new XElement("ShowTableTotals", ShowTableTotals),
            new XElement("MatrixTextFont", MatixTextFont)
            );
    }

    #endregion
}
