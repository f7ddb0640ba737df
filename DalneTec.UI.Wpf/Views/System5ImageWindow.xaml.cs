/*
 * Shows a live camera image and lets the user save it as a JPEG. On load, a background thread
 * starts with the window's view model as its state. It reads from a SpotCameraStream when the view
 * model supports streaming and can supply one, and otherwise polls the view model for a JPEG every
 * five seconds. Clearing _runImageThread, by Dispose or by closing the window, ends whichever loop
 * is running. _saveLock guards the last polled JPEG, which both display and saving use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DalneTec.UI.Wpf.SpotImageStreaming;
using DalneTec.UI.Wpf.ViewModels;
using Task = System.Threading.Tasks.Task;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for System5ImageWindow.xaml
    /// </summary>
    public partial class System5ImageWindow : IDisposable
    {
        private Thread _getImageThread;
        /// <summary>
        /// Each worker loop checks this on every pass, so clearing it ends the worker after its
        /// current sleep. The thread is not joined.
        /// </summary>
        private bool _runImageThread = true;

        private bool _disposed;

        /// <summary>
        /// Holds a copy of the most recent polled JPEG. It backs the displayed BitmapImage and is
        /// the save source when there is no camera stream.
        /// </summary>
        private MemoryStream _stream;

        readonly object _saveLock = new object();

        SpotCameraStream _camStream;

        /// <summary>
        /// _streamFailCount counts stops reported while playing and drops by one after a quiet
        /// period. _streamRestartsCount counts restart attempts and goes back to zero whenever the
        /// stream reports it has started.
        /// </summary>
        private int _streamFailCount;
        private int _streamRestartsCount;

        public System5ImageWindow()
        {
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            InitializeComponent();
            Loaded += DALTATOSystem5Image_Loaded;
        }

        internal System5ImageWindowViewModel ViewModel => DataContext as System5ImageWindowViewModel;

        private void DALTATOSystem5Image_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            ViewModel.SaveImageRequested += ViewModel_SaveImageRequested;

            // The null check keeps a repeated Loaded event from starting a second worker thread.
            if (_getImageThread == null)
            {
                _runImageThread = true;
                _getImageThread = new Thread(ImageGetThread);
                _getImageThread.Start(DataContext);
            }
        }

        private void ImageGetThread(object state)
        {
            if ((state as System5ImageWindowViewModel).SupportsImageStream == true)
            {
                StartImageStream(state);
            }
            else
            {
                LoadImageOldHardware(state);
            }

        }

        private void StartImageStream(object state)
        {
            var vm = state as System5ImageWindowViewModel;

            if (vm == null)
                return;

            _camStream = null;

            // The stream is fetched on the UI thread, and this worker blocks until that returns. A
            // null result means no stream is available, so the worker switches to polling instead.
            Dispatcher.Invoke(() =>
            {
                _camStream = vm.GetCameraStream();
            });

            if (_camStream == null)
            {
                LoadImageOldHardware(state);
                return;
            }

            _camStream.StreamingStarted += Stream_StreamingStarted;
            _camStream.StreamingStopped += Stream_StreamingStopped;

            var okCounter = 0;

            var okCount = 0;

            // Each pass sleeps 100 ms, so okCounter passes 600 after about 60 seconds of
            // uninterrupted running. If _streamFailCount is above zero and unchanged since the
            // last such window, it drops by one; for example, 3 failures followed by a quiet
            // minute leave 2.
            while (_runImageThread)
            {
                if (vm.IsPlaying)
                {
                    if (_camStream.StreamThreadRunning)
                    {
                        okCounter++;

                        if (okCounter > 600)
                        {
                            if (okCount == _streamFailCount && _streamFailCount > 0)
                            {
                                _streamFailCount--;
                            }

                            okCounter = 0;
                            okCount = _streamFailCount;
                        }
                    }
                    else
                    {
                        // The stream has stopped while playing. The worker counts a restart
                        // attempt and gives up once restarts or reported failures exceed five, for
                        // example on the sixth restart with no StreamingStarted in between.
                        _streamRestartsCount++;
                        if (_streamRestartsCount > 5 || _streamFailCount > 5)
                        {
                            break;
                        }
                        _camStream.StartStream();

                        okCounter = 0;
                    }

                }
                else
                {
                    // stop the stream

                    _camStream.StopStream();
                }

                Thread.Sleep(100);
            }

            _camStream.StreamingStarted -= Stream_StreamingStarted;
            _camStream.StreamingStopped -= Stream_StreamingStopped;

            _camStream.StopStream();

            _camStream.Dispose();
            _camStream = null;

            // Only the break for too many failures leaves _runImageThread true here, so only that
            // case falls back to JPEG polling.
            if (_runImageThread)
                LoadImageOldHardware(state);
        }

        private void Stream_StreamingStopped()
        {
            // The stream raises this event, and the count is updated on the UI thread. A stop
            // while paused is not counted as a failure.
            Dispatcher.Invoke(() =>
            {
                var viewmodel = DataContext as System5ImageWindowViewModel;
                if (viewmodel != null && viewmodel.IsPlaying)
                {
                    _streamFailCount++;
                }
            });
        }


        private void Stream_StreamingStarted(System.Windows.Media.ImageSource image)
        {
            // A successful start resets the restart count, so only consecutive failed restarts can
            // reach the limit.
            Dispatcher.Invoke(() =>
            {
                var viewmodel = DataContext as System5ImageWindowViewModel;
                if (viewmodel != null)
                {
                    viewmodel.IsImageLoading = false;
                }
                
                System5Image.Source = image;

                _streamRestartsCount = 0;
            });
        }

        private void LoadImageOldHardware(object state)
        {
            var viewModel = state as System5ImageWindowViewModel;

            while (_runImageThread)
            {
                // Requests are made only while playing; while paused, the loop just sleeps.
                // Waiting on the request blocks only this worker thread.
                if (viewModel.IsPlaying)
                {
                    var result = viewModel.RequestJpeg();
                    result.Wait();

                    var imageStream = result.Result;

                    if (imageStream != null)
                    {
                        // The decode is queued on the UI thread without waiting, so IsImageLoading
                        // is cleared before the image is shown.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate (object param)
                        {
                            try
                            {
                                // The lock keeps a save from copying _stream while it is being
                                // replaced. The received bytes are copied into a stream this
                                // window owns, and the previous one is disposed. The image is then
                                // rotated 180 degrees and frozen. Any exception is ignored,
                                // leaving the current Source in place.
                                lock (_saveLock)
                                {
                                    _stream?.Dispose();

                                    _stream = new MemoryStream();

                                    var bitmapImage = new BitmapImage();

                                    imageStream.Seek(0, SeekOrigin.Begin);
                                    imageStream.CopyTo(_stream);
                                    imageStream.Dispose();

                                    _stream.Seek(0, SeekOrigin.Begin);

                                    bitmapImage.BeginInit();
                                    bitmapImage.StreamSource = _stream;
                                    bitmapImage.Rotation = Rotation.Rotate180;
                                    bitmapImage.EndInit();
                                    bitmapImage.Freeze();

                                    System5Image.Source = bitmapImage;
                                }
                            }
                            catch (Exception)
                            {

                            }

                            return param;

                        }), imageStream);

                        viewModel.IsImageLoading = false;
                    }

                }

                Thread.Sleep(5000);
            }

            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }



        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                try
                {
                    if (_getImageThread != null)
                    {
                        _runImageThread = false;
                        _getImageThread = null;
                    }

                    Loaded -= DALTATOSystem5Image_Loaded;
                }
                catch (Exception)
                {

                }
            }

        }

        private void ViewModel_SaveImageRequested(object sender, EventArgs e)
        {
            Bitmap bmp;

            // A camera stream supplies its own bitmap. Otherwise the retained JPEG is copied under
            // the lock into a separate stream, and nothing is saved if no image has arrived yet.
            if (_camStream != null)
            {
                bmp = _camStream.GetActiveBitmap();
            }

            else
            {
                if (_stream == null)
                    return;

                lock (_saveLock)
                {
                    var stream = new MemoryStream();

                    _stream.Seek(0, SeekOrigin.Begin);
                    _stream.CopyTo(stream);

                    stream.Seek(0, SeekOrigin.Begin);

                    bmp = new Bitmap(stream);
                }
            }

            // The bitmap is rotated before the dialog appears, and it is disposed at the end
            // whether or not the user saves.
            bmp.RotateFlip(GetSaveRotation());

            // Configure save file dialog box
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                FileName = $"SPOTCapture_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}",
                DefaultExt = ".jpg",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                Filter = DalneTec.UI.Wpf.Resources.StringResources.System5_ImageSaveFilter
            };

            // Show save file dialog box
            var result = dlg.ShowDialog();

            // Save the image
            if (result == true)
            {
                try
                {
                    bmp.Save(dlg.FileName, ImageFormat.Jpeg);
                }
                catch (Exception exc)
                {
                    DalneTec.Common.ErrorLogService.Error(GetType(), "Error saving System5 image file", exc, "ViewModel_SaveImageRequested");

                    var vm = new ExceptionWindowViewModel(exc);

                    var newWindow = new ExceptionWindow
                    {
                        DataContext = vm,
                        Owner = this
                    };

                    newWindow.ShowDialog();
                }
            }

            bmp.Dispose();
        }

        private RotateFlipType GetSaveRotation()
        {
            // Rotates clockwise by RotationAngle plus 180, modulo 360: 0 gives 180, 90 gives 270,
            // 180 gives none, and 270 gives 90. Any other value is treated as 0.
            switch (ViewModel.RotationAngle)
            {
                case 0: return RotateFlipType.Rotate180FlipNone;
                case 90: return RotateFlipType.Rotate270FlipNone;
                case 180: return RotateFlipType.RotateNoneFlipNone;
                case 270: return RotateFlipType.Rotate90FlipNone;
                default: return RotateFlipType.Rotate180FlipNone;
            }
        }

        private void RadWindow_Closed(object sender, Telerik.Windows.Controls.WindowClosedEventArgs e)
        {
            if (_getImageThread != null)
            {
                _runImageThread = false;
                _getImageThread = null;
            }
        }
    }
}
