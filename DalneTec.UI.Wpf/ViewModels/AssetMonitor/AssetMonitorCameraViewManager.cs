/*
 * Keeps one camera view per enabled device and keeps the view settings in step with that list.
 * Rebuild keeps the view objects for devices that are still enabled, creates views for new
 * devices, and drops views for devices that are gone. Each dropped view has its settings entry
 * removed and its content disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.Views.AssetMonitor;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    /// <summary>
    /// Create/destroy camera views, ready to be bound to the AssetMonitorCameraTileViewModel
    /// </summary>
    public class AssetMonitorCameraViewManager : IDisposable
    {
        private bool _disposed = false;

        private List<AssetMonitorCameraView> _views = new List<AssetMonitorCameraView>();
        /// <summary>
        /// Each read returns a new copy, so callers may hold or change it without affecting the
        /// manager.
        /// </summary>
        public List<AssetMonitorCameraView> Views => new List<AssetMonitorCameraView>(_views);

        public void Clear()
        {
            foreach (var v in _views)
            {
                v.Content.Dispose();
            }
            _views.Clear();
        }

        public void Rebuild(SettingsBase settings)
        {
            var oldViews = _views;
            var newViews = new List<AssetMonitorCameraView>();

            //Load a view for each device
            foreach (DeviceConfiguration device in settings.DeviceSettings.Devices.Where(d => d.IsEnabled))
            {
                //Look for an existing view
                string deviceName = device.DeviceName;
                // Matching is by name only, so a reused view keeps the configuration it was first
                // created with.
                var v = oldViews.FirstOrDefault(c => c.CameraName == deviceName);
                if (v == null) //New view required
                {
                    var config = settings.ViewSettings.Views.Where(x => x.DeviceName == device.DeviceName).FirstOrDefault();
                    if (config == null)
                    {
                        // If a device has no stored view configuration, a camera view
                        // configuration is created for it and added to the settings. This means
                        // Rebuild can write to the settings passed in.
                        config = ViewConfiguration.CreateCustom(deviceName, DisplayView.Camera, deviceName);
                        settings.ViewSettings.AddView(config);
                    }

                    v = new AssetMonitorCameraView(config);
                }
                newViews.Add(v);
            }

            //Remove stale views
            foreach (var v in oldViews)
            {
                // For example, with old views A and B and enabled devices B and C, B is reused, C
                // is new, and only A reaches the removal below.
                if (newViews.Any(c => c.CameraName == v.CameraName)) continue;

                var config = settings.ViewSettings.Views.Where(x => x.DeviceName == v.CameraName).FirstOrDefault();
                if (config != null)
                {
                    settings.ViewSettings.RemoveView(config);
                }
                // Only the content is disposed here, while Dispose calls Dispose on the whole
                // view.
                v.Content.Dispose();
            }

            // Swapped in only after stale views are handled, because the loop above still walks
            // the old list.
            _views = newViews;
        }

        #region IDisposable methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _views.ForEach(v => v.Dispose());
            }

            _disposed = true;
        }

        #endregion
    }
}
