/*
 * Keeps a thread-safe registry of video servers keyed by device name. Lookups return null for an
 * unknown, null or empty name. Registration is idempotent per name, and registering or
 * unregistering a server raises VideoServerChanged with that name.
 */
using DalneTec.Devices.Api.Level2;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DalneTec.Devices.Api
{
    public class VideoService
    {
        private readonly ConcurrentDictionary<string, Level2.VideoServer> _videoServers;
        public event EventHandler<VideoServerChangedEventArgs> VideoServerChanged;
 
        public VideoService()
        {
            _videoServers = new ConcurrentDictionary<string, VideoServer>();
        }

        public IEnumerable<Level2.VideoServer> VideoServers => _videoServers.Values;

        /// <summary>
        /// The empty check comes before TryGetValue, because a null key would make the dictionary
        /// throw.
        /// </summary>
        public Level2.VideoServer GetVideoServer(string deviceName)
        {
            if (!string.IsNullOrEmpty(deviceName))
            {
                if (_videoServers.TryGetValue(deviceName, out var videoServer))
                {
                    return videoServer;
                }
            }
            return null;
        }
        public VideoReceiver GetVideoReceiver(string deviceName)
        {
            if (!string.IsNullOrEmpty(deviceName))
            {
                if (_videoServers.TryGetValue(deviceName, out var videoServer))
                {
                    return videoServer.VideoReceiver;
                }
            }
            return null;
        }

        /// <summary>
        /// An already registered name returns the existing server and raises no event. Only a newly
        /// created server triggers VideoServerChanged. A null host Name throws from the dictionary.
        /// </summary>
        public Level2.VideoServer RegisterVideoServer(IVideoHost videoHost)
        {
            var deviceName = videoHost.Name;
            if (_videoServers.ContainsKey(deviceName))
            {
                return _videoServers[deviceName];
            }

            var videoServer = new VideoServer(videoHost);
            _videoServers.TryAdd(deviceName, videoServer);
            OnVideoServerChanged(deviceName);
            return videoServer;
        }

        public void UnRegisterVideoServer(string deviceName)
        {
            // An unknown name does nothing. On removal, the receiver is uninitialized before
            // listeners hear of the change.
            if (_videoServers.TryRemove(deviceName, out var videoServer))
            {
                videoServer.VideoReceiver.UnInitializeReceiver();
                OnVideoServerChanged(deviceName);
            }
        }

        private void OnVideoServerChanged(string deviceName)
        {
            // Raised synchronously on the caller's thread; with no handlers attached, nothing
            // happens.
            VideoServerChanged?.Invoke(this, new VideoServerChangedEventArgs(deviceName));
        }
    }
}
