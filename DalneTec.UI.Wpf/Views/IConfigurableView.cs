/*
 * Contract for disposable views holding a ViewConfiguration and reapplying settings through
 * UpdateControlSetting.
 */
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using System;

namespace DalneTec.UI.Wpf.Views
{
    public interface IConfigurableView : IDisposable
    {
        ViewConfiguration ViewConfiguration { get; set; }

        void UpdateControlSetting();
    }
}
