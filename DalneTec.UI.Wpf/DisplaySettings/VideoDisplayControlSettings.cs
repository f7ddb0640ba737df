/*
 * Holds the display state of a video view (analysis strip, rotation and flips, zoom region, panel
 * visibility, palette, playback, ROI and user-defined configurations) and moves it to and from
 * XML. The abstract base keeps the shared properties and does the shared XML reading and writing;
 * the live and playback subclasses each add one settings object that supplies the integration and
 * filter values. Writing goes AsString → subclass AsXml → ApplyAsXml, and reading goes FromString
 * → subclass FromXml → base FromXml(settings, root), with the subclass object read before the
 * shared fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings
{
    /// <summary>
    /// Subclasses must supply the integration and filter values and the XML root; the base fills in
    /// every shared child element through ApplyAsXml.
    /// </summary>
    public abstract class VideoDisplayControlSettingsBase
    {
        /// <summary>
        /// Implementations forward to the subclass's own settings object, so these values are not
        /// stored in the base.
        /// </summary>
        public abstract bool IsImageIntegration { get; }
        public abstract ushort IntegrationFrames { get; }
        public abstract bool IsFilterAbove { get; }
        public abstract int FilterAbove { get; }
        public abstract bool IsFilterBelow { get; }
        public abstract int FilterBelow { get; }
        /// <summary>
        /// Each implementation builds its own root element and its extra child, then calls
        /// ApplyAsXml to add the shared elements.
        /// </summary>
        internal abstract XElement AsXml();

        /// <summary>
        /// Stores every argument unchanged; nothing is checked here, and the nested settings
        /// objects are kept by reference.
        /// </summary>
        protected VideoDisplayControlSettingsBase(bool showAnalysis, double analysisHeight, double imageRotation, bool isXFlipped, bool isYFlipped, int imageTransformY, int imageTransformX, bool showHighLowMarks, bool showZoomPanel, bool showFileInformation, float zoomValue, int zoomX, int zoomY, int zoomWidth, int zoomHeight, bool showPalettePanel, bool showRoiPanel, bool showNucPanel, bool showPlayControls, bool isLooped, bool showFullScreen, string saveFramePath, bool isShowCrossCursor, bool isDetectionWindowEnable, Common.Settings.PaletteSettings paletteSettings, PlaybackSettings playbackSettings, RoiSettings roiSettings, AnalysisSettings analysisSettings, Common.Settings.RoiConfiguration roiConfiguration, UserDefinedConfigurationList userDefinedConfigurations)
        {
            ShowAnalysis = showAnalysis;
            AnalysisHeight = analysisHeight;
            ImageRotation = imageRotation;
            IsXFlipped = isXFlipped;
            IsYFlipped = isYFlipped;
            ImageTransformY = imageTransformY;
            ImageTransformX = imageTransformX;
            ShowHighLowMarks = showHighLowMarks;
            ShowZoomPanel = showZoomPanel;
            ShowFileInformationPanel = showFileInformation;
            ZoomValue = zoomValue;
            ZoomX = zoomX;
            ZoomY = zoomY;
            ZoomWidth = zoomWidth;
            ZoomHeight = zoomHeight;
            ShowPalettePanel = showPalettePanel;
            ShowRoiPanel = showRoiPanel;
            ShowNucPanel = showNucPanel;
            ShowPlayControls = showPlayControls;
            IsLooped = isLooped;
            SaveFramePath = saveFramePath;
            PaletteSettings = paletteSettings;
            PlaybackSettings = playbackSettings;
            RoiSettings = roiSettings;
            AnalysisSettings = analysisSettings;
            UserDefinedConfigurations = userDefinedConfigurations;
            ShowFullScreen = showFullScreen;
            IsShowCrossCursor = isShowCrossCursor;
            IsDetectionWindowEnable = isDetectionWindowEnable;
            RoiConfiguration = roiConfiguration;
        }

        /// <summary>
        /// Supplies defaults such as analysis height 160, rotation 0, transforms 1 and 1, zoom
        /// value 1 with a 656 by 494 region at 0,0, play controls shown, and an empty save path.
        /// The subclasses' constructors reach this implicitly, and FromXml then keeps these values
        /// for any optional element it finds missing.
        /// </summary>
        public VideoDisplayControlSettingsBase() : this(false, 160, 0, false, false, 1, 1, false, false,
            false, 1, 0, 0, 656, 494, false, false, false,
            true, false, false, "", false, false, new Common.Settings.PaletteSettings(), new PlaybackSettings(), new RoiSettings(), new AnalysisSettings(), new Common.Settings.RoiConfiguration(), new UserDefinedConfigurationList())
        {
        }

        public bool ShowAnalysis { get; set; }
        public double AnalysisHeight { get; set; }
        public double ImageRotation { get; set; }
        public bool IsXFlipped { get; set; }
        public bool IsYFlipped { get; set; }
        public int ImageTransformY { get; set; }
        public int ImageTransformX { get; set; }
        public bool ShowHighLowMarks { get; set; }
        public bool ShowZoomPanel { get; set; }
        public bool ShowFileInformationPanel { get; set; }
        public float ZoomValue { get; set; }
        public int ZoomX { get; set; }
        public int ZoomY { get; set; }
        /// <summary>
        /// These are doubles, while the constructor takes ints, so the defaults 656 and 494 are
        /// widened on assignment.
        /// </summary>
        public double ZoomWidth { get; set; }
        public double ZoomHeight { get; set; }
        public bool ShowPalettePanel { get; set; }
        public bool ShowRoiPanel { get; set; }
        public bool ShowNucPanel { get; set; }
        public bool ShowPlayControls { get; set; }
        public bool IsLooped { get; set; }
        public string SaveFramePath { get; set; }
        public Common.Settings.PaletteSettings PaletteSettings { get; set; }
        public PlaybackSettings PlaybackSettings { get; set; }
        public RoiSettings RoiSettings { get; set; }
        public AnalysisSettings AnalysisSettings { get; set; }
        public UserDefinedConfigurationList UserDefinedConfigurations { get; set; }
        public bool ShowFullScreen { get; set; }
        /// <summary>
        /// FullScreenHeight, IsZoomed and ForceZoomRedraw are neither written by ApplyAsXml nor
        /// read by FromXml, so they exist only in memory.
        /// </summary>
        public int FullScreenHeight { get; set; }
        public bool IsZoomed { get; set; }
        public bool ForceZoomRedraw { get; set; }
        public bool IsShowCrossCursor { get; set; }
        public bool IsDetectionWindowEnable { get; set; }
        public Common.Settings.RoiConfiguration RoiConfiguration { get; set; }

        public string AsString()
        {
            // DisableFormatting writes the XML with no indentation or line breaks, giving a
            // single-line string that FromString can parse back.
            return AsXml().ToString(SaveOptions.DisableFormatting);
        }


        /// <summary>
        /// Fills an existing object instead of creating one, so the subclass can set its own
        /// settings first. Elements read with a plain cast (ShowAnalysis, ImageRotation, the flips,
        /// ShowHighLowMarks, ShowZoomPanel, the zoom fields, ShowPalettePanel, ShowRoiPanel) are
        /// required: casting a missing element to a value type throws ArgumentNullException. Every
        /// other element is optional and falls back as shown.
        /// </summary>
        public static void FromXml(VideoDisplayControlSettingsBase settings, XElement settingsRoot)
        {
            settings.ShowAnalysis = (bool)settingsRoot.Element("ShowAnalysis");
            // When AnalysisHeight is absent, the value already on the object is kept, which is 160
            // for a newly built instance.
            var analysisHeightElement = settingsRoot.Element("AnalysisHeight");
            if (analysisHeightElement != null)
            {
                settings.AnalysisHeight = (double)analysisHeightElement;
            }

            // Rotation and both flips must be read before the transform fallbacks below, which
            // depend on them.
            settings.ImageRotation = (double)settingsRoot.Element("ImageRotation");
            settings.IsXFlipped = (bool)settingsRoot.Element("IsXFlipped");
            settings.IsYFlipped = (bool)settingsRoot.Element("IsYFlipped");

            // Without a stored ImageTransformY, the value is derived from the flips. At rotation 0
            // or 180, or with both or neither flip set, Y is -1 only when X is flipped. Otherwise
            // the sign is inverted: rotation 90 with only X flipped gives Y = 1.
            var imageTransformYElement = settingsRoot.Element("ImageTransformY");
            if (imageTransformYElement != null)
            {
                settings.ImageTransformY = (int)imageTransformYElement;
            }
            else
            {
                if (settings.ImageRotation == 0.0 || settings.ImageRotation == 180.0 ||
                    settings.IsXFlipped && settings.IsYFlipped || !settings.IsXFlipped && !settings.IsYFlipped)
                {
                    settings.ImageTransformY = settings.IsXFlipped ? -1 : 1;
                }
                else
                {
                    settings.ImageTransformY = settings.IsXFlipped ? 1 : -1;
                }
            }

            // Mirrors the Y fallback with the flips swapped. Rotation 0 with only X flipped gives
            // X = 1; rotation 90 with only X flipped gives X = -1; both flips set gives X = -1 at
            // any rotation.
            var imageTransformXElement = settingsRoot.Element("ImageTransformX");
            if (imageTransformXElement != null)
            {
                settings.ImageTransformX = (int)imageTransformXElement;
            }
            else
            {
                if (settings.ImageRotation == 0.0 || settings.ImageRotation == 180.0 ||
                    settings.IsXFlipped && settings.IsYFlipped || !settings.IsXFlipped && !settings.IsYFlipped)
                {
                    settings.ImageTransformX = settings.IsYFlipped ? -1 : 1;
                }
                else
                {
                    settings.ImageTransformX = settings.IsYFlipped ? 1 : -1;
                }
            }

            settings.ShowHighLowMarks = (bool)settingsRoot.Element("ShowHighLowMarks");
            settings.ShowZoomPanel = (bool)settingsRoot.Element("ShowZoomPanel");
            // Optional flags use a null check before the cast, so a missing element reads as false
            // instead of throwing.
            settings.ShowFileInformationPanel = settingsRoot.Element("ShowFileInformationPanel") != null &&
                                                (bool)settingsRoot.Element("ShowFileInformationPanel");
            settings.ZoomValue = (float)settingsRoot.Element("ZoomValue");
            settings.ZoomX = (int)settingsRoot.Element("ZoomX");
            settings.ZoomY = (int)settingsRoot.Element("ZoomY");
            settings.ZoomWidth = (double)settingsRoot.Element("ZoomWidth");
            settings.ZoomHeight = (double)settingsRoot.Element("ZoomHeight");
            settings.ShowPalettePanel = (bool)settingsRoot.Element("ShowPalettePanel");
            settings.ShowRoiPanel = (bool)settingsRoot.Element("ShowRoiPanel");
            settings.ShowNucPanel = settingsRoot.Element("ShowNucPanel") != null && (bool)settingsRoot.Element("ShowNucPanel");
            var showPlayControlsElement = settingsRoot.Element("ShowPlayControls");
            // Unlike the other optional flags, a missing ShowPlayControls reads as true, which
            // matches the constructor default.
            settings.ShowPlayControls = showPlayControlsElement == null || (bool)showPlayControlsElement;

            var isLoopedElement = settingsRoot.Element("IsLooped");
            if (isLoopedElement != null)
            {
                settings.IsLooped = (bool)isLoopedElement;
            }
            else
            {
                settings.IsLooped = false;
            }
            // A missing SaveFramePath becomes an empty string rather than null.
            settings.SaveFramePath = settingsRoot.Element("SaveFramePath") != null ? (string)settingsRoot.Element("SaveFramePath") : "";

            settings.PaletteSettings = Common.Settings.PaletteSettings.FromXml(settingsRoot.Element("PaletteSettings"));
            // Without a PlaybackSettings element, the object already on the instance is left in
            // place.
            if (settingsRoot.Element("PlaybackSettings") != null)
            {
                settings.PlaybackSettings = PlaybackSettings.FromXml(settingsRoot.Element("PlaybackSettings"));
            }

            settings.RoiSettings = RoiSettings.FromXml(settingsRoot.Element("RoiSettings"));
            settings.AnalysisSettings = AnalysisSettings.FromXml(settingsRoot.Element("AnalysisSettings"));
            settings.UserDefinedConfigurations = UserDefinedConfigurationList.FromXml(settingsRoot.Element("UserDefinedConfigurations"));
            settings.ShowFullScreen = settingsRoot.Element("ShowFullScreen") != null && (bool)settingsRoot.Element("ShowFullScreen");
            settings.IsShowCrossCursor = settingsRoot.Element("IsShowCrossCursor") != null && (bool)settingsRoot.Element("IsShowCrossCursor");
            settings.IsDetectionWindowEnable = settingsRoot.Element("IsDetectionWindowEnable") != null && (bool)settingsRoot.Element("IsDetectionWindowEnable");
            // When no RoiConfiguration element exists, the configuration is built from the
            // RoiSettings element instead, with the same "ImagePlayer" argument in both branches.
            settings.RoiConfiguration = settingsRoot.Element("RoiConfiguration") != null
                ? Common.Settings.RoiConfiguration.FromXml(settingsRoot.Element("RoiConfiguration"), "ImagePlayer")
                : Common.Settings.RoiConfiguration.FromXml(settingsRoot.Element("RoiSettings"), "ImagePlayer");
        }

        /// <summary>
        /// Appends the shared elements under the root the subclass created. FromXml looks each
        /// child up by name, so element order does not affect reading. Wrapping each nested AsXml
        /// result in new XElement adds a copy of that element to the tree.
        /// </summary>
        internal void ApplyAsXml(XElement root)
        {
            root.Add(
                new XElement("ShowAnalysis", ShowAnalysis),
                new XElement("AnalysisHeight", AnalysisHeight),
                new XElement("ImageRotation", ImageRotation),
                new XElement("IsXFlipped", IsXFlipped),
                new XElement("IsYFlipped", IsYFlipped),
                new XElement("ImageTransformY", ImageTransformY),
                new XElement("ImageTransformX", ImageTransformX),
                new XElement("ShowHighLowMarks", ShowHighLowMarks),
                new XElement("ShowZoomPanel", ShowZoomPanel),
                new XElement("ShowFileInformationPanel", ShowFileInformationPanel),
                new XElement("ZoomValue", ZoomValue),
                new XElement("ZoomX", ZoomX),
                new XElement("ZoomY", ZoomY),
                new XElement("ZoomWidth", ZoomWidth),
                new XElement("ZoomHeight", ZoomHeight),
                new XElement("ShowPalettePanel", ShowPalettePanel),
                new XElement("ShowRoiPanel", ShowRoiPanel),
                new XElement("ShowNucPanel", ShowNucPanel),
                new XElement("ShowPlayControls", ShowPlayControls),
                new XElement("IsLooped", IsLooped),
                new XElement("ShowFullScreen", ShowFullScreen),
                new XElement("SaveFramePath", SaveFramePath),
                new XElement("IsShowCrossCursor", IsShowCrossCursor),
                new XElement("IsDetectionWindowEnable", IsDetectionWindowEnable),
                new XElement(PaletteSettings.AsXml()),
                new XElement(PlaybackSettings.AsXml()),
                new XElement(RoiSettings.AsXml()),
                new XElement(AnalysisSettings.AsXml()),
                new XElement(RoiConfiguration.AsXml()),
                new XElement(UserDefinedConfigurations.AsXml()));
        }
    }

    /// <summary>
    /// Wraps the user-defined configurations so they can be written as, and rebuilt from, a single
    /// XML element.
    /// </summary>
    public class UserDefinedConfigurationList : IUserDefinedConfigurationList
    {
        public UserDefinedConfigurationList()
        {
            UserDefinedConfigurations = new List<UserDefinedConfiguration>();
        }

        public UserDefinedConfigurationList(List<UserDefinedConfiguration> userDefinedConfigurations)
        {
            // Keeps the given list by reference, so later changes to that list show through this
            // object.
            UserDefinedConfigurations = userDefinedConfigurations;
        }

        public IEnumerable<UserDefinedConfiguration> UserDefinedConfigurations { get; set; }

        public static UserDefinedConfigurationList FromXml(XElement tableRoot)
        {
            // Both a missing element and an element with no children produce an empty list, so
            // callers never see a null collection from here.
            if (tableRoot == null || !tableRoot.HasElements)
                return new UserDefinedConfigurationList();

            // Each child element is parsed whatever its name, and ToList runs every parse at once
            // rather than on each enumeration.
            return new UserDefinedConfigurationList(tableRoot.Elements().Select(x => UserDefinedConfiguration.FromXml(x)).ToList());
        }

        public XElement AsXml()
        {
            // Produces one child per configuration under a "UserDefinedConfigurations" element,
            // the name the base FromXml looks up.
            return new XElement("UserDefinedConfigurations", UserDefinedConfigurations.Select(x => x.AsXml()));
        }
    }

    /// <summary>
    /// Live-view settings, written under a "VideoDisplay" root, whose integration and filter values
    /// come from LiveImageSettings.
    /// </summary>
    public class VideoDisplayLiveControlSettings : VideoDisplayControlSettingsBase
    {
        /// <summary>
        /// Chains to the constructor below with a new LiveImageSettings; the base defaults are
        /// applied through the implicit base constructor call.
        /// </summary>
        public VideoDisplayLiveControlSettings()
            : this(new LiveImageSettings())
        {
        }

        public VideoDisplayLiveControlSettings(LiveImageSettings liveImageSettings)
        {
            LiveImageSettings = liveImageSettings;
        }

        public LiveImageSettings LiveImageSettings { get; set; }
        public override bool IsImageIntegration => LiveImageSettings.IsImageIntegrated;

        public override ushort IntegrationFrames => LiveImageSettings.IntegrationFrames;

        public override bool IsFilterAbove => LiveImageSettings.IsFilterAbove;

        public override int FilterAbove => LiveImageSettings.FilterAbove;

        public override bool IsFilterBelow => LiveImageSettings.IsFilterBelow;

        public override int FilterBelow => LiveImageSettings.FilterBelow;

        /// <summary>
        /// Null, empty or whitespace input gives a default instance; other text must be well-formed
        /// XML, or XElement.Parse throws. The root element's name is not checked.
        /// </summary>
        public static VideoDisplayLiveControlSettings FromString(string settings)
        {
            if (string.IsNullOrWhiteSpace(settings))
                return new VideoDisplayLiveControlSettings();

            return FromXml(XElement.Parse(settings));
        }

        /// <summary>
        /// LiveImageSettings is read first, then the two-argument base FromXml fills the shared
        /// fields on the same object.
        /// </summary>
        static VideoDisplayLiveControlSettings FromXml(XElement settingsRoot)
        {
            var settings = new VideoDisplayLiveControlSettings
            {
                LiveImageSettings = LiveImageSettings.FromXml(settingsRoot.Element("LiveImageSettings")),
            };

            FromXml(settings, settingsRoot);

            return settings;
        }

        internal override XElement AsXml()
        {
            // The LiveImageSettings element goes first under the root, followed by the shared
            // elements added by ApplyAsXml.
            var root = new XElement("VideoDisplay", new XElement(LiveImageSettings.AsXml()));
            ApplyAsXml(root);
            return root;
        }
    }

    /// <summary>
    /// Playback settings, written under a "VideoPlayback" root, whose integration and filter values
    /// come from its PlaybackSettings.
    /// </summary>
    public class VideoDisplayPlayBackControlSettings : VideoDisplayControlSettingsBase
    {
        public VideoDisplayPlayBackControlSettings()
            : this(new PlaybackSettings())
        {
        }

        public VideoDisplayPlayBackControlSettings(
            PlaybackSettings playbackSettings)
        {
            PlaybackSettings = playbackSettings;
        }

        public PlaybackSettings PlaybackSettings { get; set; }


        public override bool IsImageIntegration => PlaybackSettings.IsImageIntegrated;
        public override ushort IntegrationFrames => PlaybackSettings.IntegrationFrames;
        public override bool IsFilterAbove => PlaybackSettings.IsFilterAbove;
        public override int FilterAbove => PlaybackSettings.FilterAbove;
        public override bool IsFilterBelow => PlaybackSettings.IsFilterBelow;
        public override int FilterBelow => PlaybackSettings.FilterBelow;

        /// <summary>
        /// Same contract as the live FromString: blank input gives defaults, and malformed XML
        /// throws from XElement.Parse.
        /// </summary>
        public static VideoDisplayPlayBackControlSettings FromString(string settings)
        {
            if (string.IsNullOrWhiteSpace(settings))
                return new VideoDisplayPlayBackControlSettings();

            return FromXml(XElement.Parse(settings));
        }

        /// <summary>
        /// Starts from a default instance and replaces PlaybackSettings only when the element
        /// exists, then lets the base FromXml read the shared fields.
        /// </summary>
        static VideoDisplayPlayBackControlSettings FromXml(XElement settingsRoot)
        {
            var settings = new VideoDisplayPlayBackControlSettings();

            if (settingsRoot.Element("PlaybackSettings") != null)
            {
                settings.PlaybackSettings =
                    PlaybackSettings.FromXml(settingsRoot.Element("PlaybackSettings"));
            }


            FromXml(settings, settingsRoot);

            return settings;
        }

        internal override XElement AsXml()
        {
            // Writes this class's PlaybackSettings element first; ApplyAsXml then appends the
            // shared elements.
            var root = new XElement("VideoPlayback",
                new XElement(PlaybackSettings.AsXml()));

            ApplyAsXml(root);

            return root;
        }
    }
}
