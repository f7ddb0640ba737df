/*
 * Tracks nested views hosted inside other active views and keeps them in step with the persisted
 * NestedViewSettings. At construction, views are rebuilt from settings by finding each parent host
 * in ViewService; afterwards they are created, shown or removed under one lock. Each settings
 * change restarts a one-second DispatcherTimer, so a burst of changes ends in a single write when
 * it ticks. ShowPane raises ShowNestedViewPane outside the lock, and Dispose stops the timer and
 * disposes every tracked view.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DalneTec.Common;
using System.Windows.Threading;

namespace DalneTec.UI.Wpf;

public class NestedViewService : IDisposable
{
    private readonly SettingsBase _settings;
    private readonly DispatcherTimer _saveSettingsTimer;
    private readonly ViewService _viewService;

    public event Action<NestedViewConfiguration> ShowNestedViewPane;

    /// <summary>
    /// Maps each configuration to the control created for it. Configurations are the keys, so a
    /// lookup by view id has to scan the entries.
    /// </summary>
    private readonly Dictionary<NestedViewConfiguration, IConfigurableView> _activeViews = [];
    private readonly object _syncRoot = new();

    public NestedViewService(SettingsBase settings, ViewService viewService)
    {
        _settings = settings;
        _viewService = viewService;
        // Runs before the timer is created; RestoreViews never calls SaveSettings, so it does not
        // touch the null timer.
        RestoreViews();
        
        _saveSettingsTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _saveSettingsTimer.Tick += SaveSettingsTimer_Tick;
    }

    private void RestoreViews()
    {
        // ToList snapshots the saved list before iterating. Configurations whose parent host is
        // not active, or whose host returns no control, stay in settings but are not tracked.
        foreach (var nestedViewConfiguration in _settings.NestedViewSettings.Views.ToList())
        {
            var viewHost = GetViewHost(nestedViewConfiguration.ParentViewId);
            if (viewHost != null)
            {
                var control = viewHost.CreateControl(nestedViewConfiguration);
                if(control is not null)
                {
                    _activeViews.Add(nestedViewConfiguration, control);
                }
            }
        }
    }

    /// <summary>
    /// Debounces saves: stopping and restarting resets the one-second wait, so three changes 0.5 s
    /// apart lead to one save 1 s after the last.
    /// </summary>
    private void SaveSettings()
    {
        _saveSettingsTimer.Stop();
        _saveSettingsTimer.Start();
    }

    private void SaveSettingsTimer_Tick(object sender, EventArgs e)
    {
        _saveSettingsTimer.Stop();
        // The write is done by assigning NestedViewSettings its own current value through the
        // setter.
        _settings.NestedViewSettings = _settings.NestedViewSettings;
    }

    /// <summary>
    /// Searches ViewService's active views in turn for an INestedViewHost with a matching ViewId
    /// and returns null when none is active.
    /// </summary>
    private INestedViewHost GetViewHost(string parentViewId)
    {
        foreach (var configurableView in _viewService.ActiveViews.Values)
        {
            if (configurableView is INestedViewHost viewHost && viewHost.ViewId == parentViewId) return viewHost;
        }

        return null;
    }

    /// <summary>
    /// Returns null when the parent host is missing, the host makes no control, or settings reject
    /// the configuration. In the last case the new control is disposed so it is not left alive
    /// untracked.
    /// </summary>
    public IConfigurableView CreateView(NestedViewConfiguration nestedViewConfiguration)
    {
        lock (_syncRoot)
        {
            var viewHost = GetViewHost(nestedViewConfiguration.ParentViewId);
            if (viewHost == null) return null;

            var control = viewHost.CreateControl(nestedViewConfiguration);
            if (control == null) return null;

            if (!_settings.NestedViewSettings.AddView(nestedViewConfiguration))
            {
                control.Dispose();
                return null;
            }

            // The view is tracked only after settings accept it, which keeps _activeViews and the
            // settings list in agreement.
            _activeViews.Add(nestedViewConfiguration, control);
            SaveSettings();

            return control;
        }
    }

    public IConfigurableView ResolveView(string viewId)
    {
        lock (_syncRoot)
        {
            foreach (var configurableView in _activeViews.Values)
            {
                if (configurableView.ViewConfiguration.ViewId == viewId)
                {
                    return configurableView;
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Marks the configuration enabled and returns false if no tracked view has this id. The event
    /// is raised after the lock is released, so handlers do not run while it is held.
    /// </summary>
    public bool ShowPane(string viewId)
    {
        NestedViewConfiguration viewConfiguration;
        lock (_syncRoot)
        {
            viewConfiguration = _activeViews.Keys.FirstOrDefault(x => x.ViewId == viewId);

            if (viewConfiguration == null) return false;

            viewConfiguration.IsEnabled = true;
        }

        ShowNestedViewPane?.Invoke(viewConfiguration);
        return true;
    }

    /// <summary>
    /// Disposes the view even when it is not tracked. When it is found, the entry is removed from
    /// both the dictionary and settings and a save is scheduled. Keys are copied first so an entry
    /// can be removed inside the loop.
    /// </summary>
    public void RemoveView(IConfigurableView view)
    {
        if (view == null) return;
        
        lock (_syncRoot)
        {
            view.Dispose();
            foreach (var key in _activeViews.Keys.ToArray())
            {
                if (_activeViews[key] == view)
                {
                    _activeViews.Remove(key);
                    _settings.NestedViewSettings.RemoveView(key);
                    SaveSettings();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Removes all the nested dock panes from the given host.
    /// </summary>
    /// <param name="removeControlSettings">When true, removes the control settings for the views from the host.</param>
    public void RemoveAllViewsFromHost(INestedViewHost host, bool removeControlSettings = false)
    {
        lock (_syncRoot)
        {
            // Matches are collected first because entries cannot be removed from the dictionary
            // while it is being enumerated.
            var configurationsToRemove = new List<NestedViewConfiguration>();

            foreach (var kvp in _activeViews)
            {
                if (kvp.Key.ParentViewId == host.ViewId)
                {
                    configurationsToRemove.Add(kvp.Key);
                }
            }

            foreach (var config in configurationsToRemove)
            {
                _activeViews[config]?.Dispose();
                _activeViews.Remove(config);

                _settings.NestedViewSettings.RemoveView(config);
                // Optionally also drops the display settings stored under the view's id.
                if (removeControlSettings) _settings.DisplaySettings.RemoveControlSetting(config.ViewId);
            }

            // A save is scheduled even when no view matched.
            SaveSettings();
        }
    }

    private bool _disposed = false;
    public void Dispose()
    {
        lock (_syncRoot)
        {
            // Second and later calls return at once.
            if (_disposed) return;
            _disposed = true;

            _saveSettingsTimer.Stop();
            _saveSettingsTimer.Tick -= SaveSettingsTimer_Tick;
            
            // Views are disposed, but their configurations remain in NestedViewSettings. A save
            // still pending on the stopped timer never runs.
            foreach (var view in _activeViews.Values)
            {
                view.Dispose();
            }
            _activeViews.Clear();
        }
        
        GC.SuppressFinalize(this);
    }
}
