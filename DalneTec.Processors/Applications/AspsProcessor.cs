/*
 * Watches one named device's video stream and turns each frame into a width-by-height grid of
 * Celsius temperatures. A wedge detector reduces the grid to a line, and the zone alarms compute
 * per-zone temperatures from that line. Each detected line is appended to a timestamped product
 * file, and the results are published as tags. The constructor must parse settings and run
 * Initialise before AddTags, because AddTags reads the zone list. One lock covers setting the
 * camera, settings reloads and frame processing, so a reload cannot swap the detector or zones
 * partway through a frame.
 */
using System;
using System.IO;
using System.Linq;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings.ASPS;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors.Applications.ASPS;
using DalneTec.DALTATO.Common;
using DalneTec.Tags;
using CommonServiceLocator;

namespace DalneTec.Processors.Applications
{
  public class AspsProcessor : IVideoObserver, IDisposable
  {
    #region Constructors

    public AspsProcessor(string deviceName, CameraBase camera)
    {
      _deviceName = deviceName;
      _videoService = ServiceLocator.Current.GetInstance<VideoService>();
      SetVideoReceiver();
      _videoService.VideoServerChanged += OnVideoServerChanged;

      _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
      _settings.ApplicationSettings.SettingChanged += OnSettingChanged;
      // FromString can yield null, and the code then falls back to default settings.
      _aspsSettings = AspsSettings.FromString(_settings.ApplicationSettings.GetSetting(AspsSettings.SettingsName).Value) ?? new AspsSettings();
      Initialise();

      SetCamera(camera);
      AddTags();
    }

    #endregion

    #region Private methods

    private void Initialise()
    {
      // The detector and zones are rebuilt on every call, both at construction and under the lock
      // on each settings reload.
      _wedgeDetection = new WedgeDetection(_aspsSettings.Wedge);
      _alarms = new ZonesAndAlarms(_aspsSettings);

      string productDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"DalneTec");
      if (!Directory.Exists(productDirectory))
        Directory.CreateDirectory(productDirectory);

      // Each call names a new file from the current time to the second, so every settings reload
      // starts a new product file unless it falls within the same second.
      _productFilePath = Path.Combine(productDirectory, string.Format("Product_{0:yyyyMMddHHmmss}", DateTime.Now));
    }

    private void SetCamera(CameraBase camera)
    {
      // With no camera the width stays 0, and OnVideoUpdate skips every frame.
      if (camera == null)
        return;

      lock (_videoUpdateLock)
      {
        _camera = camera;
        // The resolution array holds the width at index 0 and the height at index 1.
        _imageWidth = _camera.GetCameraResolution()[0];
        _imageHeight = _camera.GetCameraResolution()[1];
      }
    }

    /// <summary>
    /// Tags are numbered from 1. If the previous count was 2 and there are now 4 zones,
    /// Temperature3, Alarm3, Temperature4 and Alarm4 are added. Going from 4 back to 2 removes
    /// those same four tags.
    /// </summary>
    private void AddTags(int previousZoneCount = 0)
    {
      _tagCreator = ServiceLocator.Current.GetInstance<TagCreator>();

      _tagCreator.AddTag(
        new TagId(_deviceName, "LineOK"),
        "Wedge line detected",
        false,
        false,
        true,
        TagAccess.Read,
        TagStatus.DataTag,
        true,
        true);

      if (_alarms.Zones.Count > previousZoneCount)
      {
        for (int zoneNumber = previousZoneCount; zoneNumber < _alarms.Zones.Count; zoneNumber++)
        {
          var zone = _alarms.Zones[zoneNumber];
          // The tag's range comes from the zone's lower and upper temperature limits.
          _tagCreator.AddTag(new TagId(_deviceName, string.Format("Temperature{0}", zoneNumber + 1)),
            string.Format("Temperature {0}", zoneNumber + 1),
            zone.TLower,
            zone.TUpper,
            -1,
            TagAccess.Read,
            TagStatus.DataTag,
            true,
            true);

          _tagCreator.AddTag(new TagId(_deviceName, string.Format("Alarm{0}", zoneNumber + 1)),
            string.Format("Alarm {0}", zoneNumber + 1),
            false,
            true,
            false,
            TagAccess.Read,
            TagStatus.DataTag,
            true,
            true);
        }
      }
      else if (_alarms.Zones.Count < previousZoneCount)
      {
        for (int t = _alarms.Zones.Count; t < previousZoneCount; t++)
        {
          _tagCreator.RemoveTag(new TagId(_deviceName, string.Format("Temperature{0}", t + 1)));
          _tagCreator.RemoveTag(new TagId(_deviceName, string.Format("Alarm{0}", t + 1)));
        }
      }
    }

    private void UpdateTags(bool haveLine)
    {
      // With no line, only LineOK is cleared, and the zone tags keep their last values.
      if (!haveLine)
      {
        _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "LineOK"), false);
        return;
      }

      _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "LineOK"), true);
      for (int zoneNumber = 0; zoneNumber < _alarms.Zones.Count; zoneNumber++)
      {
        var zone = _alarms.Zones[zoneNumber];
        _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, string.Format("Temperature{0}", zoneNumber + 1)), zone.Temperature);
        _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, string.Format("Alarm{0}", zoneNumber + 1)), zone.Alarm);
      }
    }

    private void SetVideoReceiver()
    {
      // The previous subscription is released before subscribing again. If the service has no
      // receiver for this device, none is held.
      _videoReceiver?.Dispose();
      _videoReceiver = null;

      var receiver = _videoService.GetVideoReceiver(_deviceName);
      if (receiver != null)
        _videoReceiver = receiver.SubscribeObserver(this);
    }

    void OnVideoServerChanged(object sender, VideoServerChangedEventArgs e)
    {
      // Only a change to this processor's own device triggers a resubscription.
      if (e.Name == _deviceName)
        SetVideoReceiver();
    }

    private void OnSettingChanged(object sender, SettingChangedEventArgs e)
    {
      lock (_videoUpdateLock)
      {
        // The old zone count is read before the settings are replaced, so AddTags can tell which
        // tags to add or remove.
        int zoneCount = _aspsSettings.Alarm.Zones.Count;

        _aspsSettings = AspsSettings.FromString(_settings.ApplicationSettings.GetSetting(AspsSettings.SettingsName).Value) ?? new AspsSettings();

        Initialise();

        AddTags(zoneCount);
      }
    }

    #endregion

    #region Video interface

    public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
    {
      lock (_videoUpdateLock)
      {
        // The frame is stored even when processing is skipped below.
        _imageFrame = imageFrame;

        if (_wedgeDetection == null)
          return;
        if (_imageWidth == 0)
          return;

        if (_temperatureData == null)
        {
          // The buffer is allocated on the first processed frame and reused for later frames.
          _temperatureData = new float[_imageWidth, _imageHeight];
        }

        // Pixels are read row by row. With a width of 320, pixel (5, 2) is read at index 2*320+5 =
        // 645.
        int pixelIndex = 0;
        for (int y = 0; y < _imageHeight; y++)
        {
          for (int x = 0; x < _imageWidth; x++)
          {
            _temperatureData[x, y] = _imageFrame.FrameData[pixelIndex++, TemperatureUnits.C];
          }
        }

        float[] line = _wedgeDetection.GetLineFromFrame(_temperatureData);

        // A null result means no wedge line was found in this frame.
        if (line == null)
        {
          UpdateTags(false);
          return;
        }

        _alarms.CalculateTemperatures(line);

        ProductWriter.AppendLine(line, _productFilePath);

        UpdateTags(true);
      }
    }

    #endregion

    #region IDisposable implementation

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The flag makes repeated calls do nothing. The event handlers are detached whether or not
    /// isDisposing is set.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
      if (_alreadyDisposed)
        return;

      if (isDisposing)
      {
        _videoReceiver?.Dispose();
        _videoReceiver = null;
      }

      _settings.ApplicationSettings.SettingChanged -= OnSettingChanged;
      _videoService.VideoServerChanged -= OnVideoServerChanged;

      _alreadyDisposed = true;
    }

    #endregion

    #region Private members

    private bool _alreadyDisposed;

    /// <summary>
    /// Serialises camera changes, settings reloads and frame handling.
    /// </summary>
    private readonly object _videoUpdateLock = new object();

    private TagCreator _tagCreator;

    private readonly string _deviceName;
    private readonly VideoService _videoService;
    private IDisposable _videoReceiver;
    private CameraBase _camera;

    // Image parameters set when camera set
    private int _imageWidth;
    private int _imageHeight;
    private ImageFrame _imageFrame;

    private readonly SettingsBase _settings;
    private AspsSettings _aspsSettings;

    private WedgeDetection _wedgeDetection;
    private ZonesAndAlarms _alarms;
    private float[,] _temperatureData;

    private string _productFilePath;

    #endregion
  }
}
