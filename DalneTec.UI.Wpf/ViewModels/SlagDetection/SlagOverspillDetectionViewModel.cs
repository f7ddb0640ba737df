/*
 * Edits the overspill detection options of slag settings for one device: whether detection is
 * enabled, the evaluation and overspill regions, position, angle and alarm timing. The constructor
 * first reads the device's region configuration to build the list of regions that may be chosen.
 * LoadSettings then copies the stored options in and accepts a stored region name only if it
 * appears in that list.
 */
using System;
using System.Collections.Generic;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.SlagDetection;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagOverspillDetectionViewModel : MessageViewModel
    {
        private readonly SlagSettings _slagSettings;
        private readonly string _deviceName;
        /// <summary>
        /// Display names of the regions the user may pick. LoadEligibleRois rebuilds it, and
        /// LoadSettings uses it to filter stored names.
        /// </summary>
        private readonly List<string> _eligibleRois = new List<string>();

        public SlagOverspillDetectionViewModel(SlagSettings settings, string deviceName)
        {
            _slagSettings = settings;
            _deviceName = deviceName;
            // Must run before LoadSettings, which checks stored region names against this list.
            LoadEligibleRois();
            LoadSettings(_slagSettings);
        }

        private bool _isOverspillEnabled;

        public bool IsOverspillEnabled
        {
            get { return _isOverspillEnabled; }
            set
            {
                _isOverspillEnabled = value;
                RaisePropertyChanged(nameof(IsOverspillEnabled));
            }
        }

        private string _evaluationRoi;

        public string EvaluationRoi
        {
            get { return _evaluationRoi; }
            set
            {
                _evaluationRoi = value;
                RaisePropertyChanged(nameof(EvaluationRoi));
            }
        }

        private string _overspillRoi;

        public string OverspillRoi
        {
            get { return _overspillRoi; }
            set
            {
                _overspillRoi = value;
                RaisePropertyChanged(nameof(OverspillRoi));
            }
        }

        private int _angle;

        public int Angle
        {
            get { return _angle; }
            set
            {
                _angle = value;
                RaisePropertyChanged(nameof(Angle));
            }
        }

        private bool _isAutoTrackEvaluation;

        public bool IsAutoTrackEvaluation
        {
            get { return _isAutoTrackEvaluation; }
            set
            {
                _isAutoTrackEvaluation = value;
                RaisePropertyChanged(nameof(IsAutoTrackEvaluation));
            }
        }

        private int _positionX;

        public int PositionX
        {
            get { return _positionX; }
            set
            {
                _positionX = value;
                RaisePropertyChanged(nameof(PositionX));
            }
        }

        private int _positionY;

        public int PositionY
        {
            get { return _positionY; }
            set
            {
                _positionY = value;
                RaisePropertyChanged(nameof(PositionY));
            }
        }

        private int _alarmThreshold;
        public int AlarmThreshold
        {
            get { return _alarmThreshold; }
            set
            {
                _alarmThreshold = value;
                RaisePropertyChanged(nameof(AlarmThreshold));
            }
        }


        private int _alarmStartDelay;

        public int AlarmStartDelay
        {
            get { return _alarmStartDelay; }
            set
            {
                _alarmStartDelay = value;
                RaisePropertyChanged(nameof(AlarmStartDelay));
            }
        }

        private int _alarmDuration;

        public int AlarmDuration
        {
            get { return _alarmDuration; }
            set
            {
                _alarmDuration = value;
                RaisePropertyChanged(nameof(AlarmDuration));
            }
        }

        private bool _deactivateOnTapEnd;

        public bool DeactivateOnTapEnd
        {
            get { return _deactivateOnTapEnd; }
            set
            {
                _deactivateOnTapEnd = value;
                RaisePropertyChanged(nameof(DeactivateOnTapEnd));
            }
        }
        /// <summary>
        /// Returns the same list instance that LoadEligibleRois clears and refills.
        /// </summary>
        public List<string> EligibleRois => _eligibleRois;

        public void LoadSettings(SlagSettings settings)
        {
            // If the settings carry no overspill section, all properties keep their current
            // values.
            SlagOverspillDetectionSettings overspillSettings = settings.OverspillDetectionSettings;
            if (overspillSettings != null)
            {
                IsOverspillEnabled = overspillSettings.IsOverspillEnabled;
                // A stored name not among the eligible regions is skipped and the current
                // selection kept; for example, a stored hidden or rotated region is not in the
                // list.
                if (_eligibleRois.Contains(overspillSettings.EvaluationRoi))
                {
                    EvaluationRoi = overspillSettings.EvaluationRoi;
                }
                if (_eligibleRois.Contains(overspillSettings.OverspillRoi))
                {
                    OverspillRoi = overspillSettings.OverspillRoi;
                }

                // The remaining values are copied as stored, with no range checks.
                IsAutoTrackEvaluation = overspillSettings.IsAutoTrackEvaluation;
                PositionX = overspillSettings.PositionX;
                PositionY = overspillSettings.PositionY;
                Angle = overspillSettings.Angle;
                AlarmThreshold = overspillSettings.AlarmThreshold;
                AlarmStartDelay = overspillSettings.AlarmStartDelay;
                AlarmDuration = overspillSettings.AlarmDuration;
                DeactivateOnTapEnd = overspillSettings.DeactivateOnTapEnd;
            }
        }

        private void LoadEligibleRois()
        {
            // Cleared first so that repeated calls do not add duplicates.
            _eligibleRois.Clear();
            DeviceConfiguration config = ru.DeviceSettings.GetDeviceConfiguration(_deviceName);
            // Without a configuration for the device no region is eligible, and any selected
            // region names are cleared.
            if (config == null)
            {
                if (!string.IsNullOrEmpty(EvaluationRoi))
                {
                    EvaluationRoi = string.Empty;
                }
                if (!string.IsNullOrEmpty(OverspillRoi))
                {
                    OverspillRoi = string.Empty;
                }
                return;
            }

            foreach (RegionOfInterest roi in config.RoiConfiguration.Rois)
            {
                // A region qualifies only when it is shown, circular, not rotated and not used for
                // SDS. The rotation test allows a small tolerance, so an angle of 0.005 passes
                // while 0.02 fails.
                if (roi.ShowRoi && roi.RoiType == RoiType.Circular &&
                    Math.Abs(roi.RotationAngle) < 0.01 && roi.RoiApplicationType != RoiApplicationType.SDS)
                {
                    // Regions are listed by display name, so stored region settings are matched on
                    // that name.
                    _eligibleRois.Add(roi.DisplayName);
                }
            }
        }
    }
}
