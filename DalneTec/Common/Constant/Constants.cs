/*
 * Shared constants: name separators, timestamp formats for file and export names, file extensions,
 * tag name prefixes and suffixes, default numeric values, view and device limits, and the data
 * root folder.
 */
namespace DalneTec.Common.Constant;

public static class Constants
{
    public const string Underscore = "_";
    public const string Hyphen = "-";
    /// <summary>
    /// The format uses no colons or slashes, so it can be placed directly in file names; the hour
    /// is 24-hour based (HH).
    /// </summary>
    public const string DateTimeFileFormat = "yyyy-MM-dd_HH-mm-ss";
    /// <summary>
    /// Adds six fractional-second digits, so names created within the same second still differ.
    /// </summary>
    public const string DateMilliSecFileFormat = "yyyy-MM-dd-HH-mm-ss-ffffff";
    public const string Archive = "Archive";
    public const string DateTimeExportFileFormat = "yyyy-MM-dd";
    public const int B2TLUT_SIZE = 65536;
    public const string DefaultReferenceImageFileName = "CurrentReferenceImage";
    public const int SLAG_INFO_BYTE_SIZE = 55;
    public const string ImgxExt = ".imgx";
    public const string LipsImgExt = ".img";
    public const string LipsErfExt = ".erf";
    public const string ErfxExt = ".erfx";
    public const string RoiConfigExt = ".landroi";
    public const string TagPrefixApplication = "Application";
    public const string TagPrefixTriggers = "Triggers";
    public const string TagPrefixUserData = "UserData";
    public const string TagPrefixProcessControl = "Process";
    public const string SDSUserDataTagName = "UserData";
    public const string SDSTapNumberTagName = "TapNumber";
	public const string SDS_PLAYER_NAME = "SDSPlayer";

    public const string SDSTagPostfix = "-SDS";
    public const string SDSLiveViewPrefix = "SDS";

    public const double DEF_STEEL_EMIS_ON_SLAG = 0.35;
    public const double DEF_SLAG_EMIS_ON_SLAG = 0.85;
    public const double DEF_STEEL_EMIS_ON_STEEL = 0.35;
    public const double DEF_SLAG_EMIS_ON_STEEL = 0.85;  
    public const double DEF_STEEL_ON_SLAG = 0.89;
    public const double DEF_SLAG_ON_SLAG = 0.89;
    public const double DEF_STEEL_ON_STEEL = 0.89;
    public const double DEF_SLAG_ON_STEEL = 0.87;

    public const string GlassHistoryImagesSubFolderName = "Glass";
    public const string GlassSegmentationTraditionalModel = "TRADITIONAL MODEL";
    public const float ELLIPSE_RADIUS = 6;
    /// <summary>
    /// Computed once when the class is first used. The trailing backslash lets a relative path be
    /// appended directly.
    /// </summary>
    public static readonly string SolutionRootPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\DalneTec\\";
    /// <summary>
    /// Lists the four extensions in the order ErfxExt, LipsErfExt, ImgxExt, LipsImgExt; code that
    /// iterates over it sees them in this order.
    /// </summary>
    public static readonly string[] Extensions = { ErfxExt, LipsErfExt, ImgxExt, LipsImgExt };
    public const string VirtualDeviceIdentity = "FileBasedDevice";
    public const int MAX_PLAYER_VIEWS = 4;
    public const int MAX_PLAYER_DEVICES = 5;
    public const string DefaultPlayerDeviceName = "Player";
    
}
