using DalneTec.Common.AoiAlarms;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api.Level2;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace DalneTec.Devices.Eber.Api;
/// <summary>
/// Per-camera settings plus calibration, saved as Eber_&lt;mac&gt;.xml and Eber_&lt;mac&gt;.cal in
/// a settings folder.
/// </summary>
internal class Settings
{
    /// <summary>
    /// Files with any other version are ignored by FromXml and the defaults are returned instead.
    /// </summary>
    private const int SettingsVersion = 2;
    private int _manualMtu;
    private int _manualTimeout;
    private int _manualIPD;

    public Settings(Cameras cameraType, CameraSettings cameraSettings) : this(cameraType, cameraSettings, EberResolution.Resolution656x494, 0, BackgroundMode.AirTemperature, 1.0, 30, ExposureMode.FixedExposure, 1400)
    {
        // Defaults are 656x494 at 30 fps; NirvanaPv2 and NirvanaSCL replace those here after the
        // chained constructor has run.
        if (cameraType == Cameras.NirvanaPv2)
        {
            ResolutionMode = EberResolution.Resolution1968x1476;
            FrameRate = 15;
        }
        else if (CameraType == Cameras.NirvanaSCL)
        {
            ResolutionMode = EberResolution.Resolution656x492;
            FrameRate = 36;
        }
    }

    /// <summary>
    /// Stored calibration reference; a Nir2K calibration loads only when the given label matches
    /// it, so an empty value matches only an empty label.
    /// </summary>
    private string _nir2kHash = "";
    public Settings(Cameras cameraType, CameraSettings cameraSettings, EberResolution resolutionMode, double backgroundTempC, BackgroundMode bgMode, double emissivity, double frameRate, ExposureMode exposureMode, double maxTargetTemp)
    {
        CameraType = cameraType;
        CameraSettings = cameraSettings;
        ResolutionMode = resolutionMode;
        BackgroundTemperatureC = backgroundTempC;
        BackgroundMode = bgMode;
        Emissivity = emissivity;
        FrameRate = frameRate;
        ExposureMode = exposureMode;
        MaxTargetTemperatureC = maxTargetTemp;
        Calibration = new CalibrationSettings(CameraType);

        if (cameraType == Cameras.NirvanaPv2)
        {
            // Every NirvanaPv2 construction replaces any ambient alarm configuration already held
            // by the given CameraSettings, including one just read from XML.
            CameraSettings.AmbientAlarmConfiguration = new AlarmConfiguration(AlarmParameter.Temperature, 75, 70, 0, -1);
        }
    }

    public Cameras CameraType { get; private set; }
    public CameraSettings CameraSettings { get; set; }
    public EberResolution ResolutionMode { get; set; }
    public double BackgroundTemperatureC { get; set; }
    public BackgroundMode BackgroundMode { get; set; }
    public double Emissivity { get; set; }
    public double FrameRate { get; set; }
    public ExposureMode ExposureMode { get; set; }
    public double MaxTargetTemperatureC { get; set; }
    public CalibrationSettings Calibration { get; set; }

    /// <summary>
    /// Manually override the default MTU setting.
    /// </summary>
    public int OverrideMtu
    {
        get => _manualMtu;
        set
        {
            _manualMtu = value;
            // Zero means no override and is kept as is; any other value is clamped, so 100 becomes
            // 400 and 20000 becomes 9000.
            if (_manualMtu == 0)
                return;

            _manualMtu = Math.Clamp(_manualMtu, 400, 9000);
        }
    }

    /// <summary>
    /// Manually override the default timeout setting - this is the time to receive a full frame's worth of image packets
    /// </summary>
    public int OverrideTimeout
    {
        get => _manualTimeout;
        set
        {
            _manualTimeout = value;
            // Zero means no override; other values are clamped to 300..10000, so 50 becomes 300.
            if (_manualTimeout == 0)
                return;

            _manualTimeout = Math.Clamp(_manualTimeout, 300, 10000);
        }
    }

    /// <summary>
    /// Manually override the default inter-packet delay. This is the pause in microseconds between the end of one image packet and the start of the next one.
    /// </summary>
    public int OverrideInterPacketDelay
    {
        get => _manualIPD;
        set
        {
            _manualIPD = value;
            // Zero means no override; negative values become 0 and values above 6000 become 6000.
            if (_manualIPD == 0)
                return;

            _manualIPD = Math.Clamp(_manualIPD, 0, 6000);
        }
    }

    /// <summary>
    /// Try to find Nirvana calibration details in the specified folder by trieving a file based on the specified MAC address. 
    /// Additionally for Nir2K, it is required for the calibration file's hash value to match the specified userLabel.
    /// </summary>
    /// <param name="settingsPath">Folder containing the calibration file</param>
    /// <param name="macAddress">Base of the filename to load, should be the device's MAC address</param>
    /// <returns>True if calibration found and read</returns>
    public bool TryLoadCalibration(string userLabel, string settingsPath, string macAddress)
    {
        // The Nirvana type reads calibration using the label alone and always reports success,
        // without the folder or file.
        if (CameraType == Cameras.Nirvana) //Called from discovery process
        {
            Calibration.ReadCalibration(userLabel, ResolutionMode);
            return true;
        }

        // The label check comes before any file access, so a mismatched label never touches the
        // disk.
        if (userLabel != _nir2kHash)
            return false;

        string filePath = Path.Combine(settingsPath, $"Eber_{macAddress}.cal");
        if (!File.Exists(filePath))
            return false;

        try
        {
            byte[] calibrationData = File.ReadAllBytes(filePath);
            ReadCalibration(calibrationData, ResolutionMode);
        }
        catch (Exception)
        {
            // Any read or parse failure reports no calibration rather than throwing.
            return false;
        }
        return true;
    }

    /// <summary>
    /// Read calibration from a calibration file array
    /// </summary>
    /// <param name="calibrationData">Binary array containing stored calibration data</param>
    /// <param name="resolutionMode">Resolution setting of the camera</param>
    public void ReadCalibration(byte[] calibrationData, EberResolution resolutionMode)
    {
        Calibration.ReadCalibration(calibrationData, resolutionMode);
        // The camera type is taken from the calibration data, replacing whatever type this object
        // was built with.
        CameraType = Calibration.CameraType;
        if (CameraType == Cameras.NirvanaSCL)
            ResolutionMode = EberResolution.Resolution656x492;  //only mode option for SCL - will stop trace clipping in the Camera Settings screen
    }

    /// <summary>
    /// Save the specified calibration data in the nominated folder, keyed by the MAC address
    /// </summary>
    /// <param name="userLabel">Reference/certificate code for the specified calibration file.</param>
    /// <param name="calData">Calibration data</param>
    /// <param name="settingsPath">Folder to save the file in</param>
    /// <param name="macAddress">MAC address of the camera the cal belongs to (and is stored with)</param>
    public void SaveCalibration(string userLabel, byte[] calData, string settingsPath, string macAddress)
    {
        // The label is stored only once the write below succeeds.
        string filePath = Path.Combine(settingsPath, $"Eber_{macAddress}.cal");
        try
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                // The short pause gives the delete time to finish before the file is written
                // again.
                Thread.Sleep(100);
            }
            // A write error is logged and leaves the label unchanged.
            File.WriteAllBytes(filePath, calData);
            _nir2kHash = userLabel;
        }
        catch (Exception ex)
        {
            DalneTec.Common.ErrorLogService.Error(GetType(), "Error saving calibration", ex, nameof(SaveCalibration));
        }
    }

    /// <summary>
    /// Load settings from a file, if any
    /// </summary>
    /// <param name="settingsPath">Folder path where the settings file is saved</param>
    /// <param name="macAddress">MAC address of the camera, denoting this camera within a multi-camera application</param>
    /// <param name="defaults">Settings object to use where the settings file is not found or is corrupted</param>
    /// <returns>Settings loaded from a file, or defaults if not found or corrupted</returns>
    public static Settings FromFile(string settingsPath, string macAddress, Settings defaults)
    {
        if (string.IsNullOrWhiteSpace(settingsPath) || string.IsNullOrWhiteSpace(macAddress))
            return defaults;

        string filePath = Path.Combine(settingsPath, $"Eber_{macAddress}.xml");
        if (!File.Exists(filePath))
            return defaults;

        // A malformed XML file falls back to the defaults.
        XElement xmlToLoad;
        try
        {
            xmlToLoad = XElement.Load(filePath);
        }
        catch (System.Xml.XmlException)
        {
            return defaults;
        }
        return FromXml(xmlToLoad, defaults);
    }

    /// <summary>
    /// Load settings from XML
    /// </summary>
    /// <returns>Settings loaded from an object, or defaults if they do not exist</returns>
    public static Settings FromXml(XElement xSettings, Settings defaults)
    {
        // A missing or different Version falls back to the defaults.
        if ((int?)xSettings.Element("Version") != SettingsVersion)
            return defaults;

        // Enum values that fail to parse become the default value of their enum, not the values in
        // defaults.
        Enum.TryParse((string)xSettings.Element("CameraType")!, out Cameras cameraType);
        Enum.TryParse((string)xSettings.Element("ResolutionMode")!, out EberResolution resMode);
        Enum.TryParse((string)xSettings.Element("BgMode")!, out BackgroundMode bgMode);
        Enum.TryParse((string)xSettings.Element("ExposureMode")!, out ExposureMode exposureMode);

        Settings settings = new(cameraType, CameraSettings.FromXml(xSettings.Element("CameraSettings")!),
            resMode,
            (double)xSettings.Element("BgTemp")!,
            bgMode,
            (double)xSettings.Element("Emissivity")!,
            (double)xSettings.Element("FrameRate")!,
            exposureMode,
            (double)xSettings.Element("TargetTemp")!);
        // Older files without a hash keep an empty hash.
        var hashEle = xSettings.Element("CalibrationHash");
        if (hashEle != null)
            settings._nir2kHash = (string)hashEle;
        // Missing or non-numeric override values leave the new object's value unchanged, and
        // parsed values pass through the clamping setters.
        settings.OverrideMtu = (int.TryParse((string)xSettings.Element("OverrideMtu")!, out int res) ? res : settings.OverrideMtu);
        // The misspelled element name must match the one written by AsXml, or this override is
        // lost on reload.
        settings.OverrideInterPacketDelay = (int.TryParse((string)xSettings.Element("OverideInterPacketDelay")!, out res) ? res : settings.OverrideInterPacketDelay);
        settings.OverrideTimeout = (int.TryParse((string)xSettings.Element("OverrideTimeout")!, out res) ? res : settings.OverrideTimeout);
        return settings;
    }

    /// <summary>
    /// Save the settings into file in the specified folder
    /// </summary>
    /// <param name="settingsPath">Folder path to save thhe file in</param>
    /// <param name="macAddress">The filename will be based on the MAC address of the modified camera</param>
    public void ToFile(string settingsPath, string macAddress)
    {
        if (string.IsNullOrWhiteSpace(settingsPath) || string.IsNullOrWhiteSpace(macAddress))
            return;

        // The folder is created on demand, but XML write errors still reach the caller.
        if (!Directory.Exists(settingsPath))
            Directory.CreateDirectory(settingsPath);
        string filePath = Path.Combine(settingsPath, $"Eber_{macAddress}.xml");

        XElement xMinParams = AsXml();
        xMinParams.Save(filePath, SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// Save the current settings object to an XML element
    /// </summary>
    /// <returns>XElement containing the settings</returns>
    public XElement AsXml()
    {
        XElement xElements = new ("Settings",
            new XElement("Version", SettingsVersion),
            new XElement("CameraType", CameraType.ToString()),
            new XElement(CameraSettings.AsXml()),
            new XElement("ResolutionMode", ResolutionMode.ToString()),
            new XElement("BgTemp", BackgroundTemperatureC),
            new XElement("BgMode", BackgroundMode.ToString()),
            new XElement("Emissivity", Emissivity),
            new XElement("FrameRate", FrameRate),
            new XElement("ExposureMode", ExposureMode.ToString()),
            new XElement("TargetTemp", MaxTargetTemperatureC),
            new XElement("OverrideMtu", OverrideMtu),
            new XElement("OverrideTimeout", OverrideTimeout),
            new XElement("OverideInterPacketDelay", OverrideInterPacketDelay),
            new XElement("CalibrationHash", _nir2kHash));
        return xElements;
    }
}
