/*
 * Describes one measured region, turns its shape into the flat pixel indices it covers, and gives
 * its XML form. Every shape setter goes through SetShape, which sets IsRoiPixelsCalculationNeeded.
 * GeneratePixelList then rebuilds Pixels for a given image size and clears the flag, choosing by
 * RoiType between a single point, line sampling and an area scan. The reading tags are built on
 * each access from DeviceName and Name, so renaming with SetCustomRoiIdName moves every tag. AsXml
 * and FromXml use the same element names, and FromXml assigns the shape through the setters, so a
 * loaded region starts with its pixels unbuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using DalneTec.Common.AoiAlarms;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;

namespace DalneTec.Common.Roi
{
    /// <summary>
    /// A region of a camera's image whose temperatures are measured: its shape in image pixels,
    /// its emissivity, background and limits, and the tags that publish its readings. A rectangle
    /// or ellipse is placed by Position (top left), Width and Height and turned by RotationAngle
    /// (degrees) about its centre; a line runs from ConnectionStartPoint to ConnectionEndPoint; a
    /// polyline or free form follows ConnectionPoints.
    /// </summary>
    public class RegionOfInterest
    {
        public RegionOfInterest(string id, int number, string deviceName, RoiType roiType, string name = null)
        {
            Id = id;
            Number = number;
            DeviceName = deviceName;
            RoiType = roiType;
            // Without a given name the region is named after its number: number 3 gives "ROI3",
            // and so tags such as "ROI3Min".
            Name = name ?? "ROI" + number;
            // DisplayName starts as Name but is kept apart from it, so later display changes leave
            // Name and the tag names alone.
            DisplayName = Name;
            // MetaData is made once here with a reference back to this region and has no setter.
            MetaData = new RoiMetaData(this);
            // The label gets its own copy of the display name at construction.
            RoiLabel = new RoiLabel { DisplayName = DisplayName };
        }

        public string Id { get; }
        public int Number { get; }
        public string DeviceName { get; }
        /// <summary>
        /// Name changes only here and through SetCustomRoiIdName, and every reading tag is derived
        /// from it.
        /// </summary>
        public string Name { get; private set; }
        public string DisplayName { get; set; }
        public RoiType RoiType { get; set; }
        public RoiApplicationType RoiApplicationType { get; set; }
        public bool IsDynamicRoi { get; set; }
        /// <summary>
        /// The region a tracking function moves other regions after.
        /// </summary>
        public bool IsTargetRoi { get; set; }
        public Color DisplayColor { get; set; } = Colors.White;
        public bool ShowRoi { get; set; } = true;
        public bool ShowRoiMinMax { get; set; }
        public RoiLabel RoiLabel { get; set; }
        /// <summary>
        /// Where the label stands, kept in the label.
        /// </summary>
        public Point LabelPoint { get => RoiLabel.Position; set => RoiLabel.Position = value; }
        /// <summary>
        /// The region's place in the lists it is shown in, apart from its number.
        /// </summary>
        public int Index { get; set; }
        public RoiLabelType RoiLabelType { get; set; }
        public bool IsRoiTemperatureSelected { get; set; }
        public AlarmParameter RoiTemperatureParameter { get; set; }

        /// <summary>
        /// The markers ProfileMarker1 to 5 of the profile view; a wedge profile marks its leading,
        /// centre and trailing points on the region's pixels in the first three.
        /// </summary>
        public ProfileMarker[] ProfileMarkers { get; set; } = Enumerable.Range(1, 5).Select(i => new ProfileMarker { Name = "ProfileMarker" + i }).ToArray();

        /// <summary>
        /// Backing fields for the shape properties, so their setters can route through SetShape.
        /// </summary>
        private Point _position;
        private double _width;
        private double _height;
        private double _rotationAngle;
        private Point _connectionStartPoint;
        private Point _connectionEndPoint;
        /// <summary>
        /// Starts as an empty list, so a polyline or free form with no points yields no pixels
        /// instead of failing.
        /// </summary>
        private List<Point> _connectionPoints = new List<Point>();

        // Setting the shape marks the pixel list for rebuilding.
        public Point Position { get => _position; set => SetShape(ref _position, value); }
        public double Width { get => _width; set => SetShape(ref _width, value); }
        public double Height { get => _height; set => SetShape(ref _height, value); }
        public double RotationAngle { get => _rotationAngle; set => SetShape(ref _rotationAngle, value); }
        public Point ConnectionStartPoint { get => _connectionStartPoint; set => SetShape(ref _connectionStartPoint, value); }
        public Point ConnectionEndPoint { get => _connectionEndPoint; set => SetShape(ref _connectionEndPoint, value); }
        /// <summary>
        /// Adding to or editing this list in place does not pass SetShape; only assigning a new
        /// list marks Pixels for rebuilding.
        /// </summary>
        public List<Point> ConnectionPoints { get => _connectionPoints; set => SetShape(ref _connectionPoints, value); }

        public RoiMetaData MetaData { get; }
        /// <summary>
        /// Both alarm configurations start as fresh defaults; FromXml replaces them with the stored
        /// ones.
        /// </summary>
        public AlarmConfiguration AlarmConfig { get; set; } = new AlarmConfiguration();
        public RocAlarmConfiguration RocAlarmConfig { get; set; } = new RocAlarmConfiguration();

        public RoiEmissivityMode RoiEmissivityMode { get; set; }
        /// <summary>
        /// Defaults to 1.0 until UpdateEmissivityAndBackgroundValues, SetEmissivity or FromXml sets
        /// it.
        /// </summary>
        public double Emissivity { get; set; } = 1.0;
        public string RoiEmissivityReferenceId { get; set; }
        public TagId RoiEmissivityReferenceTagId { get; set; }

        public RoiBackgroundMode RoiBackgroundMode { get; set; }
        public float BackgroundTemperature { get; set; }
        public string RoiBackgroundReferenceId { get; set; }
        public TagId RoiBackgroundReferenceTagId { get; set; }

        /// <summary>
        /// Set through SetExternalTemperature, and neither written by AsXml nor read by FromXml.
        /// </summary>
        public float ExternalTemperature { get; set; }

        public bool IsCorrectionHighThreshold { get; set; }
        /// <summary>
        /// Thresholds are whole numbers, written to and read from XML next to their switches.
        /// </summary>
        public int CorrectionHighThresholdC { get; set; }
        public bool IsCorrectionLowThreshold { get; set; }
        public int CorrectionLowThresholdC { get; set; }
        public bool IsLevelTemperatureEnabled { get; set; }
        public double LevelTemperatureC { get; set; }
        public ROILevelTemperatureType LevelTemperatureType { get; set; }

        /// <summary>
        /// Each of these builds a new TagId from DeviceName and Name plus a fixed suffix: device
        /// "Cam1" and name "ROI3" give TagId("Cam1", "ROI3Min").
        /// </summary>
        public TagId MinTagId => GetTagId("Min");
        public TagId MeanTagId => GetTagId("Mean");
        public TagId MaxTagId => GetTagId("Max");
        public TagId EmissivityTagId => GetTagId("Emissivity");
        public TagId BackgroundTempTagId => GetTagId("BackgroundTemp");
        public TagId ExternalTemperatureTagId => GetTagId("ExternalTemperature");
        public TagId HighAlarmTagId => GetTagId("HighAlarm");
        public TagId HighWarningTagId => GetTagId("HighWarning");
        public TagId LowWarningTagId => GetTagId("LowWarning");
        public TagId LowAlarmTagId => GetTagId("LowAlarm");
        public TagId RocValueTagId => GetTagId("RocValue");
        public TagId RocRisingAlarmTagId => GetTagId("RocRisingAlarm");
        public TagId RocFallingAlarmTagId => GetTagId("RocFallingAlarm");
        public TagId ROILevelTemperatureAboveTagId => GetTagId("ROILevelTemperatureAbove");
        public TagId ROILevelTemperatureBelowTagId => GetTagId("ROILevelTemperatureBelow");

        /// <summary>
        /// Flat indices (y * width + x) of the image pixels inside the region, built by
        /// GeneratePixelList.
        /// </summary>
        public int[] Pixels { get; private set; }

        /// <summary>
        /// The pixels a dynamic region measures at present, set by the function that moves it.
        /// </summary>
        public int[] CalculatedPixels { get; set; }

        /// <summary>
        /// Set when the shape or the image size changed, so the next GeneratePixelList rebuilds Pixels.
        /// </summary>
        public bool IsRoiPixelsCalculationNeeded { get; set; } = true;

        /// <summary>
        /// The emissivity reference tag as its "Device_Tag" text; empty text clears it.
        /// </summary>
        public string RoiEmissivityReferenceTag
        {
            get => RoiEmissivityReferenceTagId?.ToString();
            set => RoiEmissivityReferenceTagId = string.IsNullOrEmpty(value) ? null : TagId.TagIdFromString(value);
        }

        /// <summary>
        /// The background counterpart of RoiEmissivityReferenceTag: null or empty text clears the
        /// tag id; other text is parsed by TagId.TagIdFromString.
        /// </summary>
        public string RoiBackgroundReferenceTag
        {
            get => RoiBackgroundReferenceTagId?.ToString();
            set => RoiBackgroundReferenceTagId = string.IsNullOrEmpty(value) ? null : TagId.TagIdFromString(value);
        }

        /// <summary>
        /// Writes the corrections, display and label settings edited for the region in one step.
        /// </summary>
        public void UpdateEmissivityAndBackgroundValues(RoiEmissivityMode emissivityMode, double emissivity, string emissivityReferenceId,
            RoiBackgroundMode backgroundMode, float backgroundTemperature, string backgroundReferenceId, bool showRoi, bool showRoiMinMax,
            bool isRoiTemperatureSelected, AlarmParameter roiTemperatureParameter, Color displayColor, string displayName, RoiLabelType roiLabelType,
            bool isCorrectionHighThreshold, int correctionHighThresholdC, bool isCorrectionLowThreshold, int correctionLowThresholdC,
            bool isLevelTemperatureEnabled, double levelTemperatureC, ROILevelTemperatureType levelTemperatureType)
        {
            // Only plain settings are assigned here, no shape, so Pixels stays valid; the
            // reference tag ids and the label are left as they are.
            RoiEmissivityMode = emissivityMode;
            Emissivity = emissivity;
            RoiEmissivityReferenceId = emissivityReferenceId;
            RoiBackgroundMode = backgroundMode;
            BackgroundTemperature = backgroundTemperature;
            RoiBackgroundReferenceId = backgroundReferenceId;
            ShowRoi = showRoi;
            ShowRoiMinMax = showRoiMinMax;
            IsRoiTemperatureSelected = isRoiTemperatureSelected;
            RoiTemperatureParameter = roiTemperatureParameter;
            DisplayColor = displayColor;
            DisplayName = displayName;
            RoiLabelType = roiLabelType;
            IsCorrectionHighThreshold = isCorrectionHighThreshold;
            CorrectionHighThresholdC = correctionHighThresholdC;
            IsCorrectionLowThreshold = isCorrectionLowThreshold;
            CorrectionLowThresholdC = correctionLowThresholdC;
            IsLevelTemperatureEnabled = isLevelTemperatureEnabled;
            LevelTemperatureC = levelTemperatureC;
            LevelTemperatureType = levelTemperatureType;
        }

        /// <summary>
        /// Names the region, and so its tags, by the given name instead of its number.
        /// </summary>
        public void SetCustomRoiIdName(string name) => Name = name;

        public void SetEmissivity(double value) => Emissivity = value;

        /// <summary>
        /// The double is narrowed to float, so digits beyond float precision are lost.
        /// </summary>
        public void SetBackgroundTemperature(double value) => BackgroundTemperature = (float)value;

        /// <summary>
        /// Stored as float like the background temperature.
        /// </summary>
        public void SetExternalTemperature(double value) => ExternalTemperature = (float)value;

        /// <summary>
        /// The flag is set on every assignment, even one with an unchanged value, so the next
        /// GeneratePixelList always rebuilds.
        /// </summary>
        private void SetShape<T>(ref T field, T value)
        {
            field = value;
            IsRoiPixelsCalculationNeeded = true;
        }

        /// <summary>
        /// The reading name is appended directly to Name, with no separator.
        /// </summary>
        private TagId GetTagId(string reading) => new TagId(DeviceName, Name + reading);

        /// <summary>
        /// The method never compares width and height with the last build, so a caller whose image
        /// size changed must set IsRoiPixelsCalculationNeeded first, or the old Pixels are kept.
        /// </summary>
        public void GeneratePixelList(int width, int height)
        {
            if (!IsRoiPixelsCalculationNeeded && Pixels != null)
                return;

            // A SortedSet drops the pixel shared by two joined polyline segments and leaves Pixels
            // in ascending index order.
            var pixels = new SortedSet<int>();
            void Add(int x, int y)
            {
                // Points outside the image are dropped silently; inside a 640 pixel wide image,
                // (10, 2) becomes 2 * 640 + 10 = 1290.
                if (x >= 0 && y >= 0 && x < width && y < height)
                    pixels.Add(y * width + x);
            }

            switch (RoiType)
            {
                case RoiType.Point:
                    // The position is cut to whole pixels by truncation, not rounding.
                    Add((int)Position.X, (int)Position.Y);
                    break;
                case RoiType.Line:
                    AddLine(ConnectionStartPoint, ConnectionEndPoint, Add);
                    break;
                case RoiType.Polyline:
                    // Each segment joins a point to the one before it; fewer than two points give
                    // no pixels.
                    for (var i = 1; i < ConnectionPoints.Count; i++)
                        AddLine(ConnectionPoints[i - 1], ConnectionPoints[i], Add);
                    break;
                default:
                    // Rectangles, ellipses, free forms and any other type not named above are
                    // scanned as areas.
                    AddArea(Add);
                    break;
            }

            // The new array replaces Pixels entirely, and clearing the flag lets later calls
            // return at once.
            Pixels = pixels.ToArray();
            IsRoiPixelsCalculationNeeded = false;
        }

        private static void AddLine(Point start, Point end, Action<int, int> add)
        {
            // One sample per pixel along the longer axis: (0,0) to (4,2) gives steps 4, t = 0,
            // 0.25, 0.5, 0.75 and 1, and since Math.Round sends midpoints to even, the points
            // (0,0), (1,0), (2,1), (3,2) and (4,2).
            var steps = (int)Math.Ceiling(Math.Max(Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y)));
            for (var i = 0; i <= steps; i++)
            {
                // A zero-length line has steps 0, adds its start point once and avoids a division
                // by zero.
                var t = steps == 0 ? 0 : (double)i / steps;
                add((int)Math.Round(start.X + t * (end.X - start.X)), (int)Math.Round(start.Y + t * (end.Y - start.Y)));
            }
        }

        /// <summary>
        /// Every pixel whose centre lies inside a rectangle, an ellipse or a free form.
        /// </summary>
        private void AddArea(Action<int, int> add)
        {
            // The centre of the unrotated box is the point the rotation turns about.
            var centre = new Point(Position.X + Width / 2, Position.Y + Height / 2);
            // The angle is negated so that turning a pixel by it undoes the region's rotation.
            var angle = -RotationAngle * Math.PI / 180;
            // Half the diagonal reaches every corner at any rotation: a 6 by 8 box gives reach 5,
            // so the scan covers centre plus or minus 5 both ways.
            var reach = RoiType == RoiType.FreeForm ? 0 : Math.Sqrt(Width * Width + Height * Height) / 2;
            var corners = RoiType == RoiType.FreeForm
                ? ConnectionPoints
                : new List<Point> { new Point(centre.X - reach, centre.Y - reach), new Point(centre.X + reach, centre.Y + reach) };
            // Only a free form with no points gets here with no corners; the other shapes always
            // have two.
            if (corners.Count == 0)
                return;

            // The scan box runs from the truncated minimum to the rounded-up maximum, both
            // inclusive, over the free form's points or the two reach corners.
            for (var y = (int)corners.Min(p => p.Y); y <= (int)Math.Ceiling(corners.Max(p => p.Y)); y++)
            for (var x = (int)corners.Min(p => p.X); x <= (int)Math.Ceiling(corners.Max(p => p.X)); x++)
            {
                // Each pixel is tested at its centre: pixel (2,3) at (2.5, 3.5).
                var px = x + 0.5;
                var py = y + 0.5;
                if (RoiType == RoiType.FreeForm)
                {
                    // A free form ignores Position, Width, Height and RotationAngle and uses only
                    // its point list.
                    if (IsInsidePolygon(ConnectionPoints, px, py))
                        add(x, y);
                    continue;
                }

                // The pixel centre in the shape's own axes, relative to its centre.
                var dx = (px - centre.X) * Math.Cos(angle) - (py - centre.Y) * Math.Sin(angle);
                // At RotationAngle 90, a pixel centre 2 to the right of the centre gives dx 0 and
                // dy -2, so it is checked against the height.
                var dy = (px - centre.X) * Math.Sin(angle) + (py - centre.Y) * Math.Cos(angle);
                // With a 4 by 2 unrotated shape at (0,0), pixel (3,1) gives dx 1.5 and dy 0.5:
                // inside the rectangle, and inside the ellipse since 0.5625 + 0.25 <= 1; edges
                // count as inside.
                var inside = RoiType == RoiType.Ellipse
                    ? Math.Pow(dx / (Width / 2), 2) + Math.Pow(dy / (Height / 2), 2) <= 1
                    : Math.Abs(dx) <= Width / 2 && Math.Abs(dy) <= Height / 2;
                if (inside)
                    add(x, y);
            }
        }

        /// <summary>
        /// Even-odd test of the point against the polygon.
        /// </summary>
        public static bool IsInsidePolygon(IReadOnlyList<Point> polygon, double x, double y)
        {
            // Empty polygons give false, since the loop never runs.
            var inside = false;
            // j trails i and starts at the last point, so the edge from the last point back to the
            // first closes the polygon.
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                Point a = polygon[i], b = polygon[j];
                // A crossing counts when the edge straddles y and meets it right of x; the
                // straddle test also skips horizontal edges, so b.Y - a.Y is never zero. For
                // square (0,0), (4,0), (4,4), (0,4) and point (1,2), only the edge at x = 4
                // counts, so the point is inside.
                if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// DeviceName, Pixels, CalculatedPixels, the dynamic and target flags, Index,
        /// ProfileMarkers and ExternalTemperature are not written. Points use the invariant culture
        /// and DisplayColor its #AARRGGBB text. A null reference tag id becomes an empty element.
        /// </summary>
        public XElement AsXml()
        {
            return new XElement("RegionOfInterest",
                new XElement("Id", Id),
                new XElement("Number", Number),
                new XElement("RoiType", RoiType),
                new XElement("Name", Name),
                new XElement("DisplayName", DisplayName),
                new XElement("RoiApplicationType", RoiApplicationType),
                new XElement("DisplayColor", DisplayColor.ToString()),
                new XElement("ShowRoi", ShowRoi),
                new XElement("ShowRoiMinMax", ShowRoiMinMax),
                RoiLabel.AsXml(),
                new XElement("RoiLabelType", RoiLabelType),
                new XElement("IsRoiTemperatureSelected", IsRoiTemperatureSelected),
                new XElement("RoiTemperatureParameter", RoiTemperatureParameter),
                new XElement("Position", Position.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("Width", Width),
                new XElement("Height", Height),
                new XElement("RotationAngle", RotationAngle),
                new XElement("ConnectionStartPoint", ConnectionStartPoint.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("ConnectionEndPoint", ConnectionEndPoint.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("ConnectionPoints", ConnectionPoints.Select(p => new XElement("Point", p.ToString(System.Globalization.CultureInfo.InvariantCulture)))),
                AlarmConfig.AsXml(),
                RocAlarmConfig.AsXml(),
                new XElement("RoiEmissivityMode", RoiEmissivityMode),
                new XElement("Emissivity", Emissivity),
                new XElement("RoiEmissivityReferenceId", RoiEmissivityReferenceId),
                new XElement("RoiEmissivityReferenceTagId", RoiEmissivityReferenceTagId?.ToString()),
                new XElement("RoiBackgroundMode", RoiBackgroundMode),
                new XElement("BackgroundTemperature", BackgroundTemperature),
                new XElement("RoiBackgroundReferenceId", RoiBackgroundReferenceId),
                new XElement("RoiBackgroundReferenceTagId", RoiBackgroundReferenceTagId?.ToString()),
                new XElement("IsCorrectionHighThreshold", IsCorrectionHighThreshold),
                new XElement("CorrectionHighThresholdC", CorrectionHighThresholdC),
                new XElement("IsCorrectionLowThreshold", IsCorrectionLowThreshold),
                new XElement("CorrectionLowThresholdC", CorrectionLowThresholdC),
                new XElement("IsLevelTemperatureEnabled", IsLevelTemperatureEnabled),
                new XElement("LevelTemperatureC", LevelTemperatureC),
                new XElement("LevelTemperatureType", LevelTemperatureType));
        }

        /// <summary>
        /// The region described by the element, placed on the given device.
        /// </summary>
        public static RegionOfInterest FromXml(XElement element, string deviceName)
        {
            // Text gives null for a missing element and empty text for an empty one.
            string Text(string name) => (string)element.Element(name);
            // Empty or missing reference tag elements come back as null, matching what AsXml wrote
            // for a null tag id.
            TagId Tag(string name) => string.IsNullOrEmpty(Text(name)) ? null : TagId.TagIdFromString(Text(name));
            // The numeric, boolean and enum elements must be present, since their casts and
            // Enum.Parse throw on a missing element. A missing Name falls back to "ROI" plus the
            // number through the constructor.
            return new RegionOfInterest(Text("Id"), (int)element.Element("Number"), deviceName,
                Enum.Parse<RoiType>(Text("RoiType")), Text("Name"))
            {
                // The stored DisplayName and label replace the ones the constructor made, and the
                // shape setters in this initializer leave the pixels marked for rebuilding.
                DisplayName = Text("DisplayName"),
                RoiApplicationType = Enum.Parse<RoiApplicationType>(Text("RoiApplicationType")),
                DisplayColor = (Color)ColorConverter.ConvertFromString(Text("DisplayColor")),
                ShowRoi = (bool)element.Element("ShowRoi"),
                ShowRoiMinMax = (bool)element.Element("ShowRoiMinMax"),
                RoiLabel = RoiLabel.FromXml(element.Element("RoiLabel")),
                RoiLabelType = Enum.Parse<RoiLabelType>(Text("RoiLabelType")),
                IsRoiTemperatureSelected = (bool)element.Element("IsRoiTemperatureSelected"),
                RoiTemperatureParameter = Enum.Parse<AlarmParameter>(Text("RoiTemperatureParameter")),
                Position = Point.Parse(Text("Position")),
                Width = (double)element.Element("Width"),
                Height = (double)element.Element("Height"),
                RotationAngle = (double)element.Element("RotationAngle"),
                ConnectionStartPoint = Point.Parse(Text("ConnectionStartPoint")),
                ConnectionEndPoint = Point.Parse(Text("ConnectionEndPoint")),
                ConnectionPoints = element.Element("ConnectionPoints").Elements().Select(x => Point.Parse(x.Value)).ToList(),
                AlarmConfig = AlarmConfiguration.FromXml(element.Element("Alarm")),
                RocAlarmConfig = RocAlarmConfiguration.FromXml(element.Element("RocAlarm")),
                RoiEmissivityMode = Enum.Parse<RoiEmissivityMode>(Text("RoiEmissivityMode")),
                Emissivity = (double)element.Element("Emissivity"),
                RoiEmissivityReferenceId = Text("RoiEmissivityReferenceId"),
                RoiEmissivityReferenceTagId = Tag("RoiEmissivityReferenceTagId"),
                RoiBackgroundMode = Enum.Parse<RoiBackgroundMode>(Text("RoiBackgroundMode")),
                BackgroundTemperature = (float)element.Element("BackgroundTemperature"),
                RoiBackgroundReferenceId = Text("RoiBackgroundReferenceId"),
                RoiBackgroundReferenceTagId = Tag("RoiBackgroundReferenceTagId"),
                IsCorrectionHighThreshold = (bool)element.Element("IsCorrectionHighThreshold"),
                CorrectionHighThresholdC = (int)element.Element("CorrectionHighThresholdC"),
                IsCorrectionLowThreshold = (bool)element.Element("IsCorrectionLowThreshold"),
                CorrectionLowThresholdC = (int)element.Element("CorrectionLowThresholdC"),
                IsLevelTemperatureEnabled = (bool)element.Element("IsLevelTemperatureEnabled"),
                LevelTemperatureC = (double)element.Element("LevelTemperatureC"),
                LevelTemperatureType = Enum.Parse<ROILevelTemperatureType>(Text("LevelTemperatureType"))
            };
        }
    }
}
