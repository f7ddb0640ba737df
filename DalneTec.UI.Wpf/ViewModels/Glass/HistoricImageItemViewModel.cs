/*
 * Backs one thumbnail in a list of saved images. ParseFileNames first reads the capture time,
 * view, flame direction, reversal number and file type from the file name. Viewed then starts a
 * background load that renders the thumbnail. For .imgx files the load reads frame 0, converts it
 * through a temperature lookup table, draws the thermal bitmap and any overlay scaled to
 * ThumbnailSize, and copies the pixels into a WriteableBitmap on the UI thread; other files are
 * decoded as PNG. Unload restores the placeholder, which is held in a static field shared by every
 * instance, and lets the next Viewed load again.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors.Applications.Glass;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static DalneTec.Common.Imaging.ImageFileMetaData;

namespace DalneTec.UI.Wpf.ViewModels.Glass
{
    /// <summary>
    /// View model for a single historic image thumbnail item.
    /// Thanks to this class we can generate the thumbnail image while it is being displayed in the UI
    /// </summary>
    internal class HistoricImageItemViewModel : MessageViewModel, IDisposable
    {
        /// <summary>
        /// Raised on every Viewed call, including calls that find the image already loaded, with
        /// this item as the argument.
        /// </summary>
        public event Action<HistoricImageItemViewModel> OnViewed;
        /// <summary>
        /// Guards _isLoaded so that Viewed and Unload called from different threads see a
        /// consistent flag.
        /// </summary>
        private readonly object _lock = new object();
        private ImageHelper _imageHelper = new ImageHelper();
        /// <summary>
        /// Min and max markers stay off; the palette is replaced by the file's own palette on each
        /// .imgx load.
        /// </summary>
        private ImageHelper.ImageGenerationSettings _imageGenerationSettings = new ImageHelper.ImageGenerationSettings { PaletteSettings = new PaletteSettings(), DrawMinMarker = false, DrawMaxMarker = false };
        private readonly string _fileName;
        /// <summary>
        /// True from the moment a load is started until Unload, so repeated Viewed calls do not
        /// start further loads.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Static, so each constructor overwrites the one shared placeholder with a fresh
        /// BitmapImage.
        /// </summary>
        private static ImageSource _loadingImage;
        private ImageSource _image;

        public HistoricImageItemViewModel(string fileName)
        {
            var applicationName = Assembly.GetExecutingAssembly().GetName().Name;

            // The pack URI finds the placeholder as a resource in the executing assembly, looked
            // up by that assembly's name.
            _loadingImage = new BitmapImage(new Uri("pack://application:,,,/" + applicationName + ";component/Images/LandBackground.png", UriKind.RelativeOrAbsolute));

            _fileName = fileName;
            // Shown until Viewed replaces it with the decoded thumbnail.
            Image = _loadingImage;
            Settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>();
        }

        public SettingsBase Settings { get; }
        // Index of the item in the filtered list (used to refresh the UI item)
        public int FilteredItemIndex { get; set; }
        public string FileName { get => _fileName; }
        // Formatted date and time string: yyyy:MM:dd HH:mm:ss
        public string SavedTime { get; set; }
        public int ReversalNumber { get; set; }
        public GlassFlameDirection ReversalDirection { get; set; }
        public HistoryViews View { get; set; }
        public ImageType FileExtension { get; set; }
        public ImageSource Image
        {
            get => _image;
            set
            {
                _image = value;
                RaisePropertyChanged("Image");
            }
        }
        // Thumbnail size in pixels
        public int ThumbnailSize { get; set; }

        /// <summary>
        /// Called when the item is first viewed in the UI.
        /// Loads the image asynchronously in the background.
        /// </summary>
        public void Viewed()
        {
            OnViewed?.Invoke(this);

            lock (_lock)
            {
                if (_isLoaded)
                {
                    return;
                }
                _isLoaded = true;

                // Decoding runs on the thread pool so the caller is not blocked; the task is not
                // awaited, and each Assign method hands its finished image to the UI thread
                // itself.
                _ = Task.Run(() =>
                {
                    // FileExtension is set only by ParseFileNames, so that method has to run
                    // before Viewed for an .imgx file to take this branch.
                    if (FileExtension.Equals(ImageType.IMGX))
                    {
                        AssignIMGXimage();
                    }
                    else //backwards compatibility
                    {
                        AssignPNGimage();
                    }
                });
            }
        }

        /// <summary>
        /// Called when item leaves the viewport to release resources
        /// </summary>
        public void Unload()
        {
            lock (_lock)
            {
                _isLoaded = false;
                // Going through the Image setter raises PropertyChanged, so the view switches back
                // to the placeholder.
                Image = _loadingImage; // Show placeholder while not viewing
            }
        }

        /// <summary>
        /// Parse the file names to get the image state
        /// </summary>
        /// <param name="defaultSize">Thumbnail size in pixels</param>
        /// <returns></returns>
        public bool ParseFileNames(int defaultSize)
        {
            // The name without its extension is split on '-'. Parts 0 to 5 must be year, month,
            // day, hour, minute and second, the second-to-last part is a two-letter view and
            // direction code, and the last part is the reversal number. With exactly eight parts,
            // index 6 holds the code and index 7 the number.
            var items = System.IO.Path.GetFileNameWithoutExtension(FileName).Split('-');

            if (items.Length < 8)
                return false;

            // The code must be exactly two characters; for example "CL" gives Camera and Left, and
            // "BN" gives Batch and None.
            if (items[items.Length - 2].Length != 2)
                return false;

            if (!int.TryParse(items[items.Length - 1], out int reversalNumber))
                return false;

            // The result stays true only if all six parts parse, because each &= clears it on any
            // failure.
            var parsedAtLeastOne = int.TryParse(items[0], out var year);
            parsedAtLeastOne &= int.TryParse(items[1], out var month);
            parsedAtLeastOne &= int.TryParse(items[2], out var day);
            parsedAtLeastOne &= int.TryParse(items[3], out var hour);
            parsedAtLeastOne &= int.TryParse(items[4], out var minute);
            parsedAtLeastOne &= int.TryParse(items[5], out var second);

            if (!parsedAtLeastOne)
                return false;

            var viewAndReversal = items[items.Length - 2];
            var view = HistoryViews.Camera;
            var reversalDirection = GlassFlameDirection.None;

            // Both characters are checked before any property is assigned, so a rejected name
            // leaves the item unchanged.
            if (!ParseView(viewAndReversal[0], ref view) ||
                !ParseReversalDirection(viewAndReversal[1], ref reversalDirection))
                return false;

            // Formatted with colons between year, month and day and with a 24-hour clock.
            SavedTime = new DateTime(year, month, day, hour, minute, second)
                .ToString("yyyy:MM:dd HH:mm:ss");
            ReversalNumber = reversalNumber;
            View = view;
            ReversalDirection = reversalDirection;
            FileExtension = ParseFileType(FileName);
            // AssignIMGXimage renders at this size and does nothing while it is zero.
            ThumbnailSize = defaultSize;

            return true;
        }

        // Determine if file is .imgx or legacy .png
        private ImageType ParseFileType(string fileName)
        {
            // The comparison ignores case; any other extension, or none, is treated as PNG.
            if (Path.GetExtension(fileName).Equals(".imgx", StringComparison.OrdinalIgnoreCase))
                return ImageType.IMGX;
            else
                return ImageType.PNG;
        }

        /// <summary>
        /// Any character other than 'B' or 'C' returns false and leaves View as it was.
        /// </summary>
        private bool ParseView(char v, ref HistoryViews View)
        {
            switch (v)
            {
                case 'B':
                    View = HistoryViews.Batch;
                    break;

                case 'C':
                    View = HistoryViews.Camera;
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Any character other than 'L', 'R' or 'N' returns false and leaves the direction as it
        /// was.
        /// </summary>
        private bool ParseReversalDirection(char d, ref GlassFlameDirection ReversalDirection)
        {
            switch(d)
            {
                case 'L':
                    ReversalDirection = GlassFlameDirection.Left;
                    break;

                case 'R':
                    ReversalDirection = GlassFlameDirection.Right;
                    break;

                case 'N':
                    ReversalDirection = GlassFlameDirection.None;
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads frame 0 and runs it through the frame pipeline with a temperature LUT. The LUT is
        /// built from the file header's camera and calibration data and from the frame's own
        /// emissivity, background and ambient values. Returns null when no reader is given.
        /// </summary>
        private static ImageFrame GetReferenceImageDeciKValues(IImageFileReader imageReader)
        {
            if (imageReader == null)
            {
                return null;
            }

            //The image has be retrieved with TC working on deciKelvin range
            var tec = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(
                imageReader.Header.CameraType,
                imageReader.Header.CalLabel1,
                imageReader.Header.CalLabel2,
                (int)imageReader.Header.ImageWidth,
                (int)imageReader.Header.ImageHeight);

            // The header's window transmission is divided by 1000 before it is passed on.
            tec.SetRawInputModifiers(1, imageReader.Header.WindowTransmission / 1000.0, false, 0.0);

            ImageFrame imageFrame = null;
            imageReader.ReadFrame(0, ref imageFrame);

            var lut = new TemperatureLUT(
                tec,
                imageFrame.MetaData.Emissivity,
                imageFrame.MetaData.BgTempC,
                BackgroundMode.Manual,
                imageFrame.AmbientC);

            imageFrame.MetaData.FrameLUT = lut;

            //Lut must be set to the image otherwise the convertion to legacy kelvin will not be correct
            var pipeline = new FrameProcessPipeline { FrameLUT = lut };
            var settings = new CameraSettings { LensCorrectionEnabled = false };
            // Lens correction is switched off and the remaining pipeline inputs are null or zero.
            pipeline.ProcessImage(imageFrame, null, settings, null, 0L);

            return imageFrame;
        }

        /// <summary>
        /// Load an .imgx image and render its thermal part and overlay
        /// to a bitmap of the thumbnail size
        /// </summary>
        private void AssignIMGXimage()
        {
            // Without a size there is nothing to draw, so the placeholder stays.
            if (ThumbnailSize == 0) return;
            using (var imageReader = ImageFileFactory.OpenRead(FileName))
            {
                if (imageReader is null)
                    return;

                var metaData = imageReader.MetaData;

                PaletteSettings paletteSettings = imageReader.MetaData.PaletteSettings;

                // The overlay comes from the frame's application metadata XML; when that yields no
                // metadata, only the thermal image is drawn.
                var glassMetadata = GlassFrameMetaData.FromXml(metaData.ApplicationMetaData.Content);
                byte[] overlayData = glassMetadata?.OverlayData;

                _imageGenerationSettings.PaletteSettings = paletteSettings;

                using (var imageFrame = GetReferenceImageDeciKValues(imageReader))
                {
                    Bitmap thermalBmp = null;
                    _imageHelper.GetThermalBitmap(ref thermalBmp, _imageGenerationSettings, imageFrame);

                    Bitmap overlayBmp = null;
                    // The overlay bytes are decoded as an ordinary image file.
                    if (overlayData != null) overlayBmp = new Bitmap(new MemoryStream(overlayData));

                    // The target is square and both layers are stretched to fill it, so the source
                    // aspect ratio is not kept; for example, a 320x240 frame becomes 100x100.
                    using (var blendedBmp = new Bitmap(ThumbnailSize, ThumbnailSize))
                    {
                        using (var gr = Graphics.FromImage(blendedBmp))
                        {
                            //better quality image interpolation for the scaling of the image
                            gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            gr.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

                            // The thermal layer is drawn first and the overlay on top with
                            // SourceOver, so the thermal image shows through transparent overlay
                            // pixels.
                            if (thermalBmp != null)
                                gr.DrawImage(thermalBmp, 0, 0, ThumbnailSize, ThumbnailSize);

                            if (overlayBmp != null)
                                gr.DrawImage(overlayBmp, 0, 0, ThumbnailSize, ThumbnailSize);

                            gr.Flush();
                        }

                        // Premultiplied ARGB matches the Pbgra32 format of the WriteableBitmap, so
                        // the bytes can be copied without conversion.
                        var bmpData = blendedBmp.LockBits(new System.Drawing.Rectangle(0, 0, blendedBmp.Width, blendedBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

                        // Must use Application.Current.Dispatcher, not Window.Dispatcher,
                        // because this view model creates its own threads
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Created inside the dispatcher call because a WriteableBitmap belongs
                            // to the thread that creates it, and the Image binding is read on the
                            // UI thread.
                            var wb = new WriteableBitmap(ThumbnailSize, ThumbnailSize, 96, 96, PixelFormats.Pbgra32, null);
                            wb.Lock();

                            // The buffer length is stride times height; at ThumbnailSize 100 the
                            // stride is 400 bytes and 40000 bytes are copied.
                            wb.WritePixels(new Int32Rect(0, 0, blendedBmp.Width, blendedBmp.Height), bmpData.Scan0, bmpData.Stride * blendedBmp.Height, bmpData.Stride);
                            wb.Unlock();
                            Image = wb;
                        });

                        // Dispatcher.Invoke waits for the copy to finish, so the bits are unlocked
                        // only after the UI thread has read them.
                        blendedBmp.UnlockBits(bmpData);
                        thermalBmp?.Dispose();
                        overlayBmp?.Dispose();
                        blendedBmp.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Load a legacy .png image
        /// </summary>
        private void AssignPNGimage()
        {
            // The file is read on the background thread, while decoding happens on the UI thread.
            byte[] fileData = File.ReadAllBytes(FileName);

            // Must use Application.Current.Dispatcher, not Window.Dispatcher,
            // because this view model creates its own threads
            Application.Current.Dispatcher.Invoke(() =>
            {
                using (var ms = new MemoryStream(fileData))
                {
                    // OnLoad decodes the whole image at once so the stream can be disposed, and
                    // the frame is frozen before it is assigned.
                    var png = new PngBitmapDecoder(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    Image = png.Frames[0].GetAsFrozen() as ImageSource;
                }
            });
        }

        /// <summary>
        /// Drops the references this item holds; setting Image to null also raises PropertyChanged
        /// so the view clears the thumbnail.
        /// </summary>
        public override void Dispose()
        {
            _imageGenerationSettings = null;
            Image = null;
            _loadingImage = null;
            _imageHelper = null;
        }
    }
}
