/*
 * Holds the state of one camera shape on the overview diagram. Background, IsHighestTemp and
 * IsEditingEnabled raise change notifications when set, so a bound view redraws. ID, CameraName
 * and Orientation are plain properties and raise none.
 */
using DalneTec.DALTATO.Common;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class OverviewCameraViewModel: NodeViewModelBase
    {
        /// <summary>
        /// Starts green, the brush the alarm mapping uses for a good status.
        /// </summary>
        private Brush _background = Brushes.Green;
        private bool _isHighestTemp;
        private bool _isEditingEnabled;
        public string ID { get; set; }
        public string CameraName { get; set; }

        public Brush Background
        {
            get { return _background; }
            set { _background = value;
                RaisePropertyChanged("Background");
            }
        }

        public CameraOrientation Orientation { get; set; }

        public bool IsHighestTemp
        {
            get { return _isHighestTemp; }
            set { _isHighestTemp = value;
                RaisePropertyChanged("IsHighestTemp");
            }
        }

        public bool IsEditingEnabled
        {
            get { return _isEditingEnabled; }
            set { _isEditingEnabled = value;
                RaisePropertyChanged("IsEditingEnabled");
            }
        }

        public override string ToString()
        {
            // Gives text such as "Cam1: TopDown": the camera name, then the orientation's enum
            // name.
            return string.Format("{0}: {1}", CameraName, Orientation);
        }

    }
}
