/*
 * Keeps one RtspStreamProcessor for each camera URI in a concurrent dictionary. Processors are
 * created on first request and disposed when removed or when everything is stopped. The class also
 * answers which devices exist through the device service.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api;

namespace DalneTec.Streaming.Processors.Rtsp
{
    public class StreamManager
    {
        private readonly bool _isHardwareAccelerationDisabled;
        private readonly ConcurrentDictionary<string, RtspStreamProcessor> _processors;
        private readonly DeviceService _deviceService;
        private readonly VideoService _videoService;

        public StreamManager(DeviceService deviceService, VideoService videoService, bool isHardwareAccelerationDisabled)
        {
            _isHardwareAccelerationDisabled = isHardwareAccelerationDisabled;
            _processors = new ConcurrentDictionary<string, RtspStreamProcessor>();
            _deviceService = deviceService;
            _videoService = videoService;
        }

        public RtspStreamProcessor GetOrCreateProcessor(string uri)
        {
            // The URI is both the dictionary key and the processor's CameraName, which
            // RemoveProcessor relies on to find the entry again.
            return _processors.GetOrAdd(uri, key => new RtspStreamProcessor(_deviceService, _videoService, key, _isHardwareAccelerationDisabled));
        }

        public void RemoveProcessor(RtspStreamProcessor processor)
        {
            if (processor == null)
            {
                return;
            }

            // Lookup goes through CameraName, which equals the key the processor was created
            // under.
            ShutdownProcessor(processor.CameraName);
        }

        public void StopAll()
        {
            // Iterates over a snapshot of the keys, since entries are removed during the loop.
            foreach (string key in _processors.Keys.ToList())
            {
                ShutdownProcessor(key);
            }
        }

        public string GetDefaultFirstDevice()
        {
            // Returns the first device's name, or null when no devices are reported.
            return _deviceService.GetDevicesInformation().Select(x => x.Name).ToList().FirstOrDefault();
        }

        public bool IsDeviceAvailable(string deviceName)
        {
            return _deviceService.GetDevicesInformation().Any(device => device.Name == deviceName);
        }

        private void ShutdownProcessor(string uri)
        {
            // TryRemove makes a second removal of the same URI a no-op, and disposal errors are
            // swallowed so StopAll always reaches the remaining processors.
            if (_processors.TryRemove(uri, out var processor))
            {
                try
                {
                    processor.Dispose();
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
