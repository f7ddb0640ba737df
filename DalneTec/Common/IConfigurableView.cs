using System;
using DalneTec.Common.Settings;

namespace DalneTec.Common
{
    /// <summary>
    /// Views that carry a ViewConfiguration and must be disposed by their owner.
    /// </summary>
    public interface IConfigurableView : IDisposable
    {
        ViewConfiguration ViewConfiguration { get; set; }

        /// <summary>
        /// Applies the current ViewConfiguration to the view's controls.
        /// </summary>
        void UpdateControlSetting();

        /// <summary>
        /// Called when the view's pane is closed, before the view is disposed.
        /// </summary>
        void OnClosed()
        {
        }
    }
}
