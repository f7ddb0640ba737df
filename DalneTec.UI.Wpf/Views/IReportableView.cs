/*
 * Disposable view that hands out its content as a WPF BitmapSource.
 */
using System;

namespace DalneTec.UI.Wpf.Views
{
    public interface IReportableView : IDisposable
    {
        System.Windows.Media.Imaging.BitmapSource GetBitmapSource();
    }
}
