/*
 * Edits how one ROI's label is drawn on a thermal image. Each property setter writes its value
 * through to the RoiLabel, and for the temperature parameter also to the ROI, and then forces the
 * thermal layer to redraw, so every change is visible at once. The constructor loads the label's
 * current values through those same setters.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;
using DalneTec.UI.Wpf.Resources;
using System.ComponentModel;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.D2D;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class RoiLabelControlViewModel : BindableBase
    {
        #region Fields

        /// <summary>
        /// Every property setter calls ForceRedraw on this layer, so it must be assigned before any
        /// setter runs.
        /// </summary>
        private readonly ThermalImageLayer _thermalLayer;

        private string _displayName;
        private float _fontSize;
        private LabelRotation _rotationAngle;
        private bool _isRoiTemperatureSelected;
        private AlarmParameter _roiTemperatureParameter;
        private bool _isAlarmIconSelected;


        #endregion

        #region Constructors
        
        /// <summary>
        /// The order matters: RoiLabel, Roi and the layer are assigned before
        /// UpdateRoiLabelEditorControl, because its setters write to all three.
        /// </summary>
        public RoiLabelControlViewModel(RoiLabel roiLabel, RegionOfInterest roi, ThermalImageLayer thermalLayer)
        {
            UpdateEnumLists();

            RoiLabel = roiLabel;
            Roi = roi;
            _thermalLayer = thermalLayer;
            UpdateRoiLabelEditorControl(roiLabel);
        }

        #endregion Constructors

        #region Properties

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                RaisePropertyChanged("DisplayName");
                RoiLabel.DisplayName = value;
                _thermalLayer.ForceRedraw();
            }
        }

        public float FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                RaisePropertyChanged("FontSize");
                RoiLabel.FontSize = value;
                _thermalLayer.ForceRedraw();
            }
        }

        /// <summary>
        /// Bounds for the editor's font size control. The FontSize setter itself does not clamp to
        /// them.
        /// </summary>
        public float FontSizeMax
        {
            get { return 18; }
        }

        public float FontSizeMin
        {
            get { return 5; }
        }


        public LabelRotation RotationAngle
        {
            get { return _rotationAngle; }
            set
            {
                _rotationAngle = value;
                RaisePropertyChanged("RotationAngle");
                RoiLabel.RotationAngle = value;
                _thermalLayer.ForceRedraw();
            }
        }

        public bool IsRoiTemperatureSelected
        {
            get { return _isRoiTemperatureSelected; }
            set
            {
                _isRoiTemperatureSelected = value;
                RaisePropertyChanged("IsRoiTemperatureSelected");
                RoiLabel.ShowRoiTemperature = value;
                _thermalLayer.ForceRedraw();
            }
        }

        public AlarmParameter RoiTemperatureParameter
        {
            get { return _roiTemperatureParameter; }
            set
            {
                _roiTemperatureParameter = value;
                RaisePropertyChanged("RoiTemperatureParameter");
                // The chosen parameter is written to both the ROI and its label. During
                // construction this copies the label's parameter onto the ROI: a ROI holding X
                // with a label holding Y ends up with Y.
                Roi.RoiTemperatureParameter = RoiLabel.RoiTemperatureParameter = value;
                _thermalLayer.ForceRedraw();
            }
        }

        public bool IsAlarmIconSelected
        {
            get { return _isAlarmIconSelected; }
            set
            {
                _isAlarmIconSelected = value;
                RaisePropertyChanged("IsAlarmIconSelected");
                RoiLabel.ShowAlarmIcon = value;
                _thermalLayer.ForceRedraw();
            }
        }

        public RoiLabel RoiLabel
        {
            get;
            set;
        }

        public RegionOfInterest Roi
        {
            get;
            set;
        }

        /// <summary>
        /// Pairs each offered rotation with its angle in degrees. Only 0 and 90 are offered.
        /// </summary>
        public List<Tuple<LabelRotation,int>> LabelRotations
        {
            get; private set;
        }

        #endregion Properties

        #region Methods

        private void UpdateEnumLists()
        {

            LabelRotations = new List<Tuple<LabelRotation, int>>();
            LabelRotations.Add(new Tuple<LabelRotation, int>(LabelRotation.Rotate0, 0));
            LabelRotations.Add(new Tuple<LabelRotation, int>(LabelRotation.Rotate90, 90));
        }

        /// <summary>
        /// Update roi label control values according to roi label values
        /// </summary>
        private void UpdateRoiLabelEditorControl(RoiLabel roiLabel)
        {
            // Passing each value through its setter writes the same value back into the label and
            // triggers one redraw per property, six in total.
            DisplayName = roiLabel.DisplayName;
            FontSize = roiLabel.FontSize ;
            RotationAngle = roiLabel.RotationAngle;
            IsRoiTemperatureSelected = roiLabel.ShowRoiTemperature;
            RoiTemperatureParameter = roiLabel.RoiTemperatureParameter;
            IsAlarmIconSelected = roiLabel.ShowAlarmIcon;
        }

        #endregion Methods

    }
}
