/*
 * Event data that names the device whose full-screen button was clicked; the name is fixed when
 * the object is built.
 */
using System;

namespace DalneTec.UI.Wpf.VideoDisplay.Events
{
    public class FullScreenButtonClickEventArgs : EventArgs
    {
        public FullScreenButtonClickEventArgs(string deviceName)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get;  }
    }
}
