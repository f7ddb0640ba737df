using Prism.Mvvm;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// The ViewModel for each recording item in the database repository
    /// </summary>
    public class DBRecordingItemViewModel : BindableBase, IDBRecordingItemViewModel
    {
        #region Fields

        private DateTime _creationDate;
        private string _path;
        private BitmapImage _previewImage;
        private string _label;
        private ulong _fileSizeBytes;
        private string _cameraType;
        private double _recordingFPS;
        private int _duration;
        private string _fileName;
        private bool _isSelected;
        private string _fileType;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DBRecordingItemViewModel"/> class
        /// </summary>
        /// <param name="creationDate">The creation date</param>
        /// <param name="path">The path</param>
        /// <param name="previewImage">The preview image</param>
        /// <param name="label">The label</param>
        /// <param name="cameraType">The camera type</param>
        /// <param name="recordingFPS">The recording frame rate</param>
        /// <param name="duration">The duration</param>
        /// <param name="fileType">The file type</param>
        public DBRecordingItemViewModel(DateTime creationDate, string path, BitmapImage previewImage, string label, string cameraType, double recordingFPS, long? duration, string fileType)
        {
            CreationDate = creationDate;
            Path = path;
            // Reads the file when the item is made, so a missing path throws here.
            var info = new FileInfo(path);
            // FileInfo.Length is a long and is never negative for a real file, so casting it to
            // ulong keeps its value.
            FileSizeBytes = (ulong)info.Length;
            FileName = info.Name;
            PreviewImage = previewImage;
            Label = label;
            CameraType = cameraType;
            RecordingFPS = recordingFPS;
            // A missing duration becomes 0. The cast to int keeps values up to int.MaxValue as
            // they are and wraps larger ones.
            Duration = (int)(duration == null ? 0 : duration);
            FileType = fileType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the creation date of this item
        /// </summary>
        public DateTime CreationDate
        {
            get => _creationDate;
            set
            {
                _creationDate = value;
                RaisePropertyChanged(nameof(CreationDate));
            }
        }

        /// <summary>
        /// Gets or sets the path of the video file associated with this item
        /// </summary>
        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                RaisePropertyChanged(nameof(Path));
            }
        }

        /// <summary>
        /// Gets or sets the preview image for this item
        /// </summary>
        public BitmapImage PreviewImage
        {
            get => _previewImage;
            set
            {
                _previewImage = value;
                RaisePropertyChanged(nameof(PreviewImage));
            }
        }

        /// <summary>
        /// Gets or sets the user-defined label for this video
        /// </summary>
        public string Label
        {
            get => _label;
            set
            {
                _label = value;
                RaisePropertyChanged(nameof(Label));
            }
        }

        /// <summary>
        /// Gets or sets the file size in bytes
        /// </summary>
        public ulong FileSizeBytes
        {
            get => _fileSizeBytes;
            set
            {
                _fileSizeBytes = value;
                RaisePropertyChanged(nameof(FileSizeBytes));
            }
        }

        /// <summary>
        /// Gets or sets the camera type
        /// </summary>
        public string CameraType
        {
            get => _cameraType;
            set
            {
                _cameraType = value;
                RaisePropertyChanged(nameof(CameraType));
            }
        }

        /// <summary>
        /// Gets or sets the recording FPS
        /// </summary>
        public double RecordingFPS
        {
            get => _recordingFPS;
            set
            {
                _recordingFPS = value;
                RaisePropertyChanged(nameof(RecordingFPS));
            }
        }

        /// <summary>
        /// Gets or sets the duration
        /// </summary>
        public int Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                RaisePropertyChanged(nameof(Duration));
            }
        }

        /// <summary>
        /// Gets or sets the file name
        /// </summary>
        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                RaisePropertyChanged(nameof(FileName));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this item is selected
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Gets or sets the type of the file, video or image stack
        /// </summary>
        public string FileType
        {
            get => _fileType;
            set
            {
                _fileType = value;
                RaisePropertyChanged(nameof(FileType));
            }
        }

        #endregion
    }
}
