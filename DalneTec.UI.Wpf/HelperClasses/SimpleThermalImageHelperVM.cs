/*
 * Keeps a WPF WriteableBitmap whose back buffer is shared with a GDI+ Bitmap, so frames drawn by
 * ImageHelper into the GDI bitmap show up in the Image source. UpdateImage reallocates both
 * bitmaps when the rotated, cropped size changes, draws the frame, then marks the whole area dirty
 * on the UI thread and raises PropertyChanged. Dispose releases only the GDI bitmap.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalneTec.Common.Imaging;

namespace DalneTec.UI.Wpf.HelperClasses
{
    // Provides an ImageSource showing the thermal image.
    public class SimpleThermalImageHelperVM : INotifyPropertyChanged, IDisposable
    {
        private ImageHelper _imageHelper = new ImageHelper();
        private WriteableBitmap? _wpfBitmap;
        private Bitmap? _gdiBitmap;
        /// <summary>
        /// Full-bitmap rectangle, compared with each frame's size to decide on reallocation and
        /// reused as the dirty rectangle.
        /// </summary>
        private Int32Rect _wpfImgRect;
        private bool _disposed = false;

        public ImageSource? Image
        {
            get { return _wpfBitmap; }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler? PropertyChanged;

        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        public ImageHelper.ImageGenerationArtifacts UpdateImage(ImageFrame frame, ImageHelper.ImageGenerationSettings settings)
        {
            var rotatedImageSize = ImageHelper.GetRotatedCroppedImageSize(frame, settings);

            if (_wpfBitmap is null || (_wpfImgRect.Width != rotatedImageSize.Width || _wpfImgRect.Height != rotatedImageSize.Height))
            {
                // The old GDI bitmap wraps the old back buffer, so it is released before a new
                // buffer replaces it.
                _gdiBitmap?.Dispose();
                _gdiBitmap = null;
                IntPtr bfrPtr = IntPtr.Zero;
                // The WriteableBitmap is created on the dispatcher thread, and its back buffer
                // pointer is captured for the GDI bitmap.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _wpfBitmap = null;
                    _wpfImgRect = new Int32Rect(0, 0, rotatedImageSize.Width, rotatedImageSize.Height);
                    _wpfBitmap = new WriteableBitmap(_wpfImgRect.Width, _wpfImgRect.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);
                    bfrPtr = _wpfBitmap.BackBuffer;
                });


#pragma warning disable CA1416 // Validate platform compatibility
                // Stride is width times four bytes, e.g. width 320 gives 1280, so GDI draws
                // straight into WPF's buffer without copying.
                _gdiBitmap = new Bitmap(rotatedImageSize.Width, rotatedImageSize.Height, rotatedImageSize.Width * 4, System.Drawing.Imaging.PixelFormat.Format32bppArgb, bfrPtr);
#pragma warning restore CA1416 // Validate platform compatibility



                RaisePropertyChanged(nameof(Image));
            }

            var generationArtifacts = _imageHelper.GetThermalBitmap(ref _gdiBitmap!, settings, frame);

            // A replaced bitmap no longer points into the WPF buffer; clearing _wpfBitmap forces
            // reallocation on the next call.
            if (generationArtifacts.BitmapRegenerated)
            {
                _wpfBitmap = null;
                Trace.WriteLine("WPF Image Helper, GDI bitmap regenerated due to imcompatibility.");
                throw new Exception("Image generation error");
            }


            // Marking the whole rectangle dirty tells WPF the back buffer changed so it renders
            // the new pixels.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _wpfBitmap!.Lock();
                _wpfBitmap.AddDirtyRect(_wpfImgRect);
                _wpfBitmap.Unlock();
            });



            RaisePropertyChanged(nameof(Image));
            return generationArtifacts;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _gdiBitmap?.Dispose();
                _disposed = true;
            }
        }
    }
}
