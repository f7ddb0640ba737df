using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;

namespace DalneTec.Common
{
    /// <summary>
    /// Looks up configurable views by device name, id or display kind, and raises pane events so a
    /// host can add or remove view controls. Raising an event with no handler subscribed changes no
    /// pane.
    /// </summary>
    public interface IViewService
    {
        /// <summary>
        /// Returns the first active view of type IConfigurableView.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public IConfigurableView GetImagerLiveView(string deviceName);

        /// <summary>
        /// Returns a view that matches the given identification.
        /// </summary>
        /// <param name="viewId"></param>
        /// <returns></returns>
        public IConfigurableView ResolveView(string viewId);

        /// <summary>
        /// Returns the active views of type IConfigurableView for given DisplayView.
        /// </summary>
        /// <param name="displayView"></param>
        /// <returns></returns>
        public IEnumerable<IConfigurableView> GetActiveViewsByType(DisplayView displayView);

        /// <summary>
        /// Event that can be hooked for adding view to pane.
        /// </summary>
        event Action<ContentControl, ViewConfiguration> AddViewsToPane;

        /// <summary>
        /// Event that can be hooked for removing view to pane.
        /// </summary>
        event Action<ViewConfiguration> RemoveViewFromPane;

    }
}
