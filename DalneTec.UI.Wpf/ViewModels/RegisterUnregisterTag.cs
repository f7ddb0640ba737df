/*
 * Publishes thermal readings as tags through a TagCreator. RegisterFrameTags creates three
 * whole-frame temperature tags under a given name, plus eleven tags for each region of interest in
 * the shared RoiConfiguration. UpdateTags pushes each new frame's values into these tags, and
 * UnRegisterFrameTags removes them again. The frame tag ids live in fields that are set only at
 * registration, so UpdateTags expects RegisterFrameTags to have run first. Frame and region min,
 * mean and max temperatures that fall outside the camera's range are pushed one degree past it.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Tags;

using System;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels
{
    internal class RegisterUnregisterTag
    {
        /// <summary>
        /// Set together by RegisterFrameTags and null until then; UnRegisterFrameTags tests only
        /// the max id as the marker for all three.
        /// </summary>
        TagId? _tagIdFrameMin = null;
        TagId? _tagIdFrameMax = null;
        TagId? _tagIdFrameMean = null;
        private readonly TagCreator _tagCreator;
        private readonly RoiConfiguration _roiConfiguration;

        public RegisterUnregisterTag(TagCreator tagCreator, RoiConfiguration roiConfiguration)
        {
            _tagCreator = tagCreator;
            _roiConfiguration = roiConfiguration;
        }

        internal void RegisterFrameTags(string name)
        {
            const TagAccess readOnly = TagAccess.Read;
            const TagStatus goodStatus = TagStatus.DataTag;
            const bool clearOnDisconnect = true;

            // The three ids share the given name and differ only in their second part, so
            // registering under another name yields different ids.
            _tagIdFrameMax = new TagId(name, "FrameMax");
            _tagIdFrameMean = new TagId(name, "FrameMean");
            _tagIdFrameMin = new TagId(name, "FrameMin");

            // All three frame tags start at 0 with a 0..3000 range, read-only access and the
            // TemperatureC context.
            _tagCreator.AddTag(
                                _tagIdFrameMax, "Frame max temperature",
                                new TimedDouble(0, DateTime.Now, false, TagDataContext.TemperatureC),
                                new TimedDouble(0), new TimedDouble(3000), readOnly, goodStatus, clearOnDisconnect, TagDataContext.TemperatureC);


            _tagCreator.AddTag(
                             _tagIdFrameMean, "Frame mean temperature",
                             new TimedDouble(0, DateTime.Now, false, TagDataContext.TemperatureC),
                             new TimedDouble(0), new TimedDouble(3000), readOnly, goodStatus, clearOnDisconnect, TagDataContext.TemperatureC);


            _tagCreator.AddTag(
                             _tagIdFrameMin, "Frame min temperature",
                             new TimedDouble(0, DateTime.Now, false, TagDataContext.TemperatureC),
                             new TimedDouble(0), new TimedDouble(3000), readOnly, goodStatus, clearOnDisconnect, TagDataContext.TemperatureC);

            // Covers the regions present at this point; regions added later are not reached by
            // this loop.
            foreach (var roi in _roiConfiguration.Rois)
            {
                RegisterRoiTags(roi);
            }
        }

        /// <summary>
        /// Registers eleven tags for one region, each named by its id's text. Min, mean and max
        /// temperatures are read-only in 0..3000, emissivity is read-write in 0.01..1.2, and there
        /// are four boolean alarm and warning flags. Background temperature is read-write in
        /// 0..3000, and the two level values are in 0..100. UnregisterRoiTags removes the same
        /// eleven ids, so a tag added here must also be removed there.
        /// </summary>
        internal void RegisterRoiTags(RegionOfInterest roi)
        {
            const TagAccess readOnly = TagAccess.Read;
            const TagStatus goodStatus = TagStatus.DataTag;
            const bool clearOnDisconnect = true;

            _tagCreator.AddTag(
                                roi.MinTagId, roi.MinTagId.ToString(),
                                new TimedDouble(0, DateTime.Now, false, TagDataContext.TemperatureC),
                                new TimedDouble(0), new TimedDouble(3000), readOnly, goodStatus, clearOnDisconnect, TagDataContext.TemperatureC);

            _tagCreator.AddTag(
                             roi.MeanTagId, roi.MeanTagId.ToString(),
                             new TimedDouble(0, DateTime.Now, false, TagDataContext.TemperatureC),
                             new TimedDouble(0), new TimedDouble(3000), readOnly, goodStatus, clearOnDisconnect, TagDataContext.TemperatureC);

            _tagCreator.AddTag(
                             roi.MaxTagId, roi.MaxTagId.ToString(),
                             new TimedDouble(0, DateTime.Now, false, TagDataContext.TemperatureC),
                             new TimedDouble(0), new TimedDouble(3000), readOnly, goodStatus, clearOnDisconnect, TagDataContext.TemperatureC);

            _tagCreator.AddTag(
                             roi.EmissivityTagId, roi.EmissivityTagId.ToString(),
                             new TimedDouble(0.0, DateTime.Now, false, TagDataContext.TemperatureC),
                             new TimedDouble(0.01), new TimedDouble(1.2), TagAccess.ReadWrite, goodStatus, clearOnDisconnect, TagDataContext.Unknown);

            _tagCreator.AddTag(roi.HighAlarmTagId, roi.HighAlarmTagId.ToString(), false, false, true, readOnly, goodStatus, clearOnDisconnect, true, false, TagDataContext.Unknown);
            _tagCreator.AddTag(roi.HighWarningTagId, roi.HighWarningTagId.ToString(), false, false, true, readOnly, goodStatus, clearOnDisconnect, true, false, TagDataContext.Unknown);
            _tagCreator.AddTag(roi.LowWarningTagId, roi.LowWarningTagId.ToString(), false, false, true, readOnly, goodStatus, clearOnDisconnect, true, false, TagDataContext.Unknown);
            _tagCreator.AddTag(roi.LowAlarmTagId, roi.LowAlarmTagId.ToString(), false, false, true, readOnly, goodStatus, clearOnDisconnect, true, false, TagDataContext.Unknown);
            _tagCreator.AddTag(
                            roi.BackgroundTempTagId, roi.BackgroundTempTagId.ToString(),
                            new TimedDouble(0, DateTime.Now, false, TagDataContext.TemperatureC),
                            new TimedDouble(0), new TimedDouble(3000), TagAccess.ReadWrite, goodStatus, clearOnDisconnect, TagDataContext.TemperatureC);


            // Unlike the other value tags, the two level tags start from the region's current
            // metadata rather than 0.
            _tagCreator.AddTag(roi.ROILevelTemperatureAboveTagId, roi.ROILevelTemperatureAboveTagId.ToString(),
                          new TimedDouble(roi.MetaData.ROILevelTemperatureAbove, DateTime.Now, false, TagDataContext.TemperatureC), new TimedDouble(0), new TimedDouble(100), readOnly, goodStatus, clearOnDisconnect, TagDataContext.Unknown);

            _tagCreator.AddTag(roi.ROILevelTemperatureBelowTagId, roi.ROILevelTemperatureBelowTagId.ToString(),
                          new TimedDouble(roi.MetaData.ROILevelTemperatureBelow, DateTime.Now, false, TagDataContext.TemperatureC), new TimedDouble(0), new TimedDouble(100), readOnly, goodStatus, clearOnDisconnect, TagDataContext.Unknown);
        }

        internal void UnRegisterFrameTags()
        {
            // The three frame ids are assigned together, so checking one guards all three
            // removals; region tags are removed even if frame tags were never registered.
            if (_tagIdFrameMax != null)
            {
                _tagCreator.RemoveTag(_tagIdFrameMax);
                _tagCreator.RemoveTag(_tagIdFrameMean);
                _tagCreator.RemoveTag(_tagIdFrameMin);
            }
            // ToList iterates a snapshot of the regions, so the loop doesn't enumerate the live
            // collection while tags are removed.
            foreach (var roi in _roiConfiguration.Rois.ToList())
            {
                UnregisterRoiTags(roi);
            }
        }

        internal void UnregisterRoiTags(RegionOfInterest roi)
        {
            // Removes the same eleven ids that RegisterRoiTags adds.
            _tagCreator.RemoveTag(roi.MinTagId);
            _tagCreator.RemoveTag(roi.MeanTagId);
            _tagCreator.RemoveTag(roi.MaxTagId);
            _tagCreator.RemoveTag(roi.EmissivityTagId);
            _tagCreator.RemoveTag(roi.HighAlarmTagId);
            _tagCreator.RemoveTag(roi.HighWarningTagId);
            _tagCreator.RemoveTag(roi.LowWarningTagId);
            _tagCreator.RemoveTag(roi.LowAlarmTagId);
            _tagCreator.RemoveTag(roi.BackgroundTempTagId);
            _tagCreator.RemoveTag(roi.ROILevelTemperatureAboveTagId);
            _tagCreator.RemoveTag(roi.ROILevelTemperatureBelowTagId);
        }
     
        internal void UpdateTags(ImageFrame _currentFrame)
        {
            // The camera's minimum and maximum from the frame metadata bound every frame and
            // region temperature through ValidateDisplayValue; emissivity, level values and
            // background temperature are published as given.
            const TagDataContext temperature = TagDataContext.TemperatureC;
            var minimumTemperature = _currentFrame.MetaData.CameraMinTempC;
            var maximumTemperature = _currentFrame.MetaData.CameraMaxTempC;

            // Update frame temperature
            _tagCreator.UpdateTag(
                                    _tagIdFrameMax,
                                    new TimedDouble(ValidateDisplayValue(_currentFrame.MetaData.MaxTempC, minimumTemperature, maximumTemperature),
                                    DateTime.Now, true, temperature));
            _tagCreator.UpdateTag(
                               _tagIdFrameMean,
                               new TimedDouble(ValidateDisplayValue(_currentFrame.MetaData.MeanTempC, minimumTemperature, maximumTemperature),
                               DateTime.Now, true, temperature));
            _tagCreator.UpdateTag(_tagIdFrameMin,
                                    new TimedDouble(ValidateDisplayValue(_currentFrame.MetaData.MinTempC, minimumTemperature, maximumTemperature),
                                    DateTime.Now, true, temperature));


            // Update all ROI Tags

            foreach (RegionOfInterest roi in _roiConfiguration.Rois.ToList())
            {
                // The region's alarm status is attached only to the temperature tag its alarm
                // parameter selects, and the other two get null. Example: parameter Mean with
                // status HighAlarm puts HighAlarm on the mean tag and null on min and max.
                var raised = roi.MetaData.Alarm.Status;
                var parameter = roi.AlarmConfig.Parameter;
                _tagCreator.UpdateTag(
                                        roi.MaxTagId,
                                        new TimedDouble(ValidateDisplayValue(roi.MetaData.MaxTempC, minimumTemperature, maximumTemperature), 
                                        DateTime.Now, true, temperature,
                                        (parameter == AlarmParameter.Max) ? raised : null));


                _tagCreator.UpdateTag(
                                        roi.MeanTagId,
                                         new TimedDouble(ValidateDisplayValue(roi.MetaData.MeanTempC, minimumTemperature, maximumTemperature), 
                                        DateTime.Now, true, temperature,
                                        (parameter == AlarmParameter.Mean) ? raised : null));

                _tagCreator.UpdateTag(
                                        roi.MinTagId,
                                        new TimedDouble(ValidateDisplayValue(roi.MetaData.MinTempC, minimumTemperature, maximumTemperature), 
                                        DateTime.Now, true, temperature,
                                        (parameter == AlarmParameter.Min) ? raised : null));


                _tagCreator.UpdateTag(
                                        roi.EmissivityTagId,
                      new TimedDouble(roi.MetaData.Emissivity, DateTime.Now, true, TagDataContext.Unknown));


                // These values are published with the Percent context, while registration uses
                // Unknown with a 0..100 range.
                _tagCreator.UpdateTag(roi.ROILevelTemperatureAboveTagId,
                                                      new TimedDouble(roi.MetaData.ROILevelTemperatureAbove, DateTime.Now, true, TagDataContext.Percent));

                _tagCreator.UpdateTag(roi.ROILevelTemperatureBelowTagId,
                                                      new TimedDouble(roi.MetaData.ROILevelTemperatureBelow, DateTime.Now, true, TagDataContext.Percent));


                // Each flag is true only when the status equals that level, so at most one of the
                // four is set per frame, and any other status clears all four.
                _tagCreator.UpdateTag(roi.HighAlarmTagId, raised == AlarmStatus.HighAlarm);
                _tagCreator.UpdateTag(roi.HighWarningTagId, raised == AlarmStatus.HighWarning);
                _tagCreator.UpdateTag(roi.LowWarningTagId, raised == AlarmStatus.LowWarning);
                _tagCreator.UpdateTag(roi.LowAlarmTagId, raised == AlarmStatus.LowAlarm);
                _tagCreator.UpdateTag(roi.BackgroundTempTagId,
                            new TimedDouble(roi.MetaData.BgTempC, DateTime.Now, true, temperature));
            }
        }

        /// <summary>
        /// Values outside the camera range are moved one degree beyond the nearer limit, and values
        /// on or inside the limits pass unchanged. Example: with a -20..150 range, 200 becomes 151,
        /// -30 becomes -21 and 150 stays 150.
        /// </summary>
        private static double ValidateDisplayValue(double temperatureC, double cameraMinTempC, double cameraMaxTempC)
        {
            if (temperatureC > cameraMaxTempC)
            {
                temperatureC = cameraMaxTempC + 1.0;
            }
            else if (temperatureC < cameraMinTempC)
            {
                temperatureC = cameraMinTempC - 1.0;
            }
            return temperatureC;
        }
    }
}
