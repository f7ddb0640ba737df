/*
 * Builds the plugin list for one camera view. The constructor resolves the event aggregator and
 * SettingsBase from the service locator once, and throws InvalidOperationException if SettingsBase
 * comes back null, so the plugins it creates are handed those same instances. Each call creates
 * seven plugins common to all views, then appends recording and full-screen plugins for live views
 * or a playback control plugin for playback views.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Interfaces;
using Prism.Events;
using System;
using System.Collections.Generic;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// Creates the standard set of plugins for a video display.
    /// </summary>
    internal class PluginFactory : IPluginFactory
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly SettingsBase _settingsBase;
        public PluginFactory()
        {
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            _settingsBase = ServiceLocator.Current.GetInstance<SettingsBase>()
                ?? throw new InvalidOperationException("SettingsBase service is not registered.");
        }

        /// <summary>
        /// Returns all video display rendering plugins for a single camera view.
        /// </summary>
        public IEnumerable<IVideoDisplayPlugin> CreatePlugins(
            VideoDisplayControlSettingsBase displaySettings,
            DeviceConfiguration deviceConfiguration)
        {
            // Treated as a live view, so the viewId check never applies and the result holds the
            // recording and full-screen plugins.
            return CreatePlugins(displaySettings, deviceConfiguration, viewId: null, DisplayView.ImagerLive);
        }

        public IEnumerable<IVideoDisplayPlugin> CreatePlugins(VideoDisplayControlSettingsBase displaySettings, DeviceConfiguration deviceConfiguration,string viewId,DisplayView viewType)
        {
            // A missing ApplicationSettings counts as not basic mode.
            var isBasicMode = _settingsBase.ApplicationSettings?.IsBasicMode ?? false;
            // Only ImagerPlayer counts as playback; every other DisplayView value gets the live
            // plugins.
            var isPlayback = viewType == DisplayView.ImagerPlayer;
            var plugins = new List<IVideoDisplayPlugin>
            {
                new PaletteControlPlugin(displaySettings, true),
                new ZoomRotatePlugin(displaySettings, _settingsBase),
                new RoiControlPlugin(displaySettings, _eventAggregator, _settingsBase),
                new TemperaturePreviewPlugin(_settingsBase),
                new AnalysisGridControlPlugin(deviceConfiguration.DeviceName, true),
                new MinMaxMarkerPlugin(displaySettings, isBasicMode),
                new CameraControlPlugin(displaySettings,_settingsBase,isPlayback)
            };
            if (!isPlayback)
            {
                plugins.Add(new RecordingControlPlugin(deviceConfiguration.DeviceName, displaySettings, _eventAggregator, isBasicMode));
                plugins.Add(new FullScreenViewPlugin(deviceConfiguration.DeviceName, isBasicMode));
            }

            if (isPlayback)
            {
                // A null or empty viewId throws here, after the common plugins were already built,
                // so no list is returned for such a call.
                ArgumentException.ThrowIfNullOrEmpty(viewId);
                plugins.Add(new PlaybackControlPlugin(displaySettings, viewId, deviceConfiguration.DeviceName, _settingsBase, _eventAggregator));
            }
            return plugins;
        }
    }
}
