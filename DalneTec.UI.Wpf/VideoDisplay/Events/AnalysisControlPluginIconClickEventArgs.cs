/*
 * Mutable payload for that click: the device string, whether playback is running, and whether
 * analysis data may be exported.
 */
using System;

namespace DalneTec.UI.Wpf.VideoDisplay.Events
{
    public class AnalysisControlPluginIconClickEventArgs : EventArgs
    {
        public string Device { get; set; }
        public bool IsPlaying { get; set; }
        public bool CanExportAnalysisData { get; set; }
    }
}
