/*
 * Hosts the tiles of a glass display, where one live tile built around a
 * GlassBatchControlViewModel is created at construction and shown maximized. Display settings are
 * read once from the stored control setting for the view id. UpdateControlSetting and Dispose
 * write them back as XML. Any application setting change only re-raises GlassViews.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DalneTec.Common;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views.Glass;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.Glass
{
    public class GlassTileControlViewModel : BindableBase, IDisposable
    {
        private readonly ObservableCollection<GlassTileView> _glassViews;
        private readonly string _viewId;
        private readonly SettingsBase _settings;
        private bool _disposed;
        private readonly GlassVideoDisplaySettings _displaySettings;

        public GlassTileControlViewModel(string viewId)
        {
            _viewId = viewId;
            _glassViews = new ObservableCollection<GlassTileView>();
            _settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>();
            _settings.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;
            // Parsed once. Later changes to _displaySettings persist only when
            // UpdateControlSetting or Dispose writes them back.
            _displaySettings = GlassVideoDisplaySettings.FromString(_settings.DisplaySettings.GetControlSetting(_viewId).Value);
            CreateGlassViews();
        }

        private void ApplicationSettings_SettingChanged(object sender, SettingChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(GlassViews));
        }


        private void CreateGlassViews()
        {
            // Existing tiles are disposed and cleared first, so calling this again still leaves a
            // single live tile.
            DestroyGlassViews();
            _glassViews.Add(new GlassTileView(StringResources.GlassTileControl_LiveTile, new GlassBatchControlViewModel(_viewId, _displaySettings.GlassDisplayLiveSettings)));
            // The tile just added is the only one, so FirstOrDefault is never null here.
            _glassViews.FirstOrDefault().IsMaximized = true;
            RaisePropertyChanged(nameof(GlassViews));
        }

        public ObservableCollection<GlassTileView> GlassViews
        {
            get { return _glassViews; }
        }

        internal void UpdateControlSetting()
        {
            if (_settings != null)
            {
                _settings.DisplaySettings.UpdateControlSetting(new DalneTec.Common.Settings.SimpleConfiguration(_viewId, _displaySettings.AsXml().ToString()));
            }
        }

        public void Dispose()
        {
            // The flag makes Dispose run once. A second call neither disposes tiles again nor
            // writes the settings again.
            if (!_disposed)
            {
                _disposed = true;
                DestroyGlassViews();
                if (_settings != null)
                {
                    _settings.DisplaySettings.UpdateControlSetting(new DalneTec.Common.Settings.SimpleConfiguration(_viewId, _displaySettings.AsXml().ToString()));
                    _settings.DisplaySettings = _settings.DisplaySettings;  // this is so user setting service get updated
                    _settings.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;
                }
            }
        }

        /// <summary>
        /// Each tile is disposed before the collection is cleared, and null entries are skipped.
        /// </summary>
        private void DestroyGlassViews()
        {
            if (_glassViews != null && _glassViews.Any())
            {
                foreach (var cameraView in _glassViews)
                {
                    cameraView?.Dispose();
                }

                _glassViews.Clear();
            }
        }
    }

}
