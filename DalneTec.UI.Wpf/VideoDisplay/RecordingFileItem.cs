/*
 * Wraps one recording file path for display. The name and the upper-case extension are taken from
 * the path, the write time and size from a FileInfo, and a thumbnail is decoded on request.
 * LoadThumbnail runs on a worker thread from the browser: it reads the first frame, builds a
 * frozen bitmap and posts it to the UI dispatcher, where setting Thumbnail raises the change
 * notification.
 */
using System.Threading;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Devices.Api;
using DalneTec.Tags;
using Prism.Mvvm;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// ViewModel representing a recording file.
    /// </summary>
    public class RecordingFileItem : BindableBase
    {
        private readonly FileInfo _fileInfo;
        private ImageSource? _thumbnail;
        /// <summary>
        /// Stays 0 until the first LoadThumbnail call sets it to 1. It is never reset, so a failed
        /// load is not retried.
        /// </summary>
        private int _thumbnailLoadStarted;

        public RecordingFileItem(string fullPath)
        {
            _fileInfo = new FileInfo(fullPath);

            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            // A path ending in .erfx gives "ERFX", which matches the browser's format list.
            Extension = Path.GetExtension(fullPath).TrimStart('.').ToUpperInvariant();
        }

        public string FullPath { get; }

        public string FileName { get; }

        public string Extension { get; }

        /// <summary>
        /// FileInfo reads the file's attributes on first access and caches them, so later changes
        /// on disk are not reflected. Length throws if the file does not exist.
        /// </summary>
        public DateTime LastWriteTime => _fileInfo.LastWriteTime;

        public long FileSizeBytes => _fileInfo.Length;

        /// <summary>
        /// Uses 1024-based units with one decimal place: 1023 gives "1023 B", 1536 gives "1.5 KB",
        /// and 5,242,880 gives "5.0 MB".
        /// </summary>
        public string FileSizeText =>
            FileSizeBytes switch
            {
                < 1024 => $"{FileSizeBytes} B",
                < 1024 * 1024 => $"{FileSizeBytes / 1024.0:F1} KB",
                < 1024 * 1024 * 1024 => $"{FileSizeBytes / 1024.0 / 1024.0:F1} MB",
                _ => $"{FileSizeBytes / 1024.0 / 1024.0 / 1024.0:F1} GB"
            };

        public ImageSource? Thumbnail
        {
            get => _thumbnail;
            private set
            {
                if (ReferenceEquals(_thumbnail, value)) return;

                _thumbnail = value;
                RaisePropertyChanged();
            }
        }

        internal void LoadThumbnail()
        {
            // Atomic test-and-set. Repeated or concurrent calls on the same item return at once,
            // and only the first one decodes.
            if (Interlocked.Exchange(ref _thumbnailLoadStarted, 1) == 1)
                return;

            try
            {
                using IImageFileReader? reader = ImageFileFactory.OpenRead(FullPath);
                if (reader is null)
                    return;

                ImageFrame? frame = null;
                reader.ReadFrame(0, ref frame);
                if (frame is null)
                    return;

                byte[] imageData;
                using (frame)
                {
                    imageData = DevicesHelper.BuildThumbnailImage(frame);
                }

                var bitmap = new BitmapImage();
                using (var ms = new MemoryStream(imageData))
                {
                    bitmap.BeginInit();
                    bitmap.StreamSource = ms;
                    // OnLoad decodes the whole stream during EndInit, so the MemoryStream can be
                    // disposed afterwards. DecodePixelWidth decodes at a width of 320 and scales
                    // the height to keep the aspect ratio.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.DecodePixelWidth = 320;
                    bitmap.EndInit();
                    // Freezing lets the UI thread use a bitmap that was created on this worker
                    // thread.
                    bitmap.Freeze();
                }

                Application.Current?.Dispatcher.BeginInvoke(() => { Thumbnail = bitmap; });
            }
            catch (Exception exc)
            {
                ErrorLogService.Error(GetType(),
                    $"RecordingFileBrowser: thumbnail load failed for '{FullPath}'",
                    exc, nameof(LoadThumbnail));
            }
        }
    }
}
