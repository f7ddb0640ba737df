/*
 * Builds, for one named camera device, two lookup tables keyed by CameraDeviceTagId: one maps each
 * key to its TagId, and the other maps each key to a CameraDeviceTag. A CameraDeviceTag describes
 * one tag with a description, a CLR type name, range strings, access and user level, and the names
 * of its read and write routines on CameraBase (aliased as CameraDeviceSdk). All the work happens
 * in the constructor. For most tags the TagId is added first and then read back by key to build
 * the CameraDeviceTag, so both tables share one TagId instance. A few tags skip the TagId table
 * and build their TagId inline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalneTec.Common;
using DalneTec.Tags;
using CameraDeviceSdk = DalneTec.Devices.Api.Level2.CameraBase;

namespace DalneTec.Devices.Api.Level2
{
    /// <summary>
    /// Camera Device Tag Configurations ...
    /// </summary>
    public class CameraDeviceTagConfiguration
    {
        /// <summary>
        /// Filled only by the constructor and holds one descriptor per tag key. For the entries
        /// that read their TagId from CameraDeviceTagIds, the descriptor holds that same TagId
        /// instance. Because the field is readonly, the dictionary reference cannot be replaced,
        /// but callers can still add, remove or overwrite its entries.
        /// </summary>
        public readonly Dictionary<CameraDeviceTagId, CameraDeviceTag> CameraDeviceTags = new();
        /// <summary>
        /// Maps a tag key to the TagId built from the constructor's deviceName and a fixed tag
        /// name. The user-defined configuration keys and ContinuousPaletteAutoRange are never added
        /// here. For those keys the indexer throws KeyNotFoundException and TryGetValue returns
        /// false, so look them up through CameraDeviceTags instead.
        /// </summary>
        public readonly Dictionary<CameraDeviceTagId, TagId> CameraDeviceTagIds = new();

        /// <summary>
        /// deviceName goes unchanged into every TagId as its first argument, so each camera gets
        /// the same set of tag names under its own device name. Dictionary.Add throws
        /// ArgumentException on a repeated key, so a key registered twice stops construction at
        /// that point. Each key must therefore appear only once in each table.
        /// </summary>
        public CameraDeviceTagConfiguration(string deviceName)
        {
            #region BackgroundTemperature

            // The TagId must be added before the descriptor below, because the descriptor fetches
            // it with the indexer, which throws KeyNotFoundException for an absent key. For
            // deviceName "Cam1" this entry stores new TagId("Cam1", "BackgroundTemperature").
            CameraDeviceTagIds.Add(CameraDeviceTagId.BackgroundTemperature, new TagId(deviceName, "BackgroundTemperature"));

            // The arguments follow one fixed order in every call in this constructor: TagId,
            // description, CLR type name, a further string, the two range strings, TagStatus,
            // TagAccess, TagUserLevel, two booleans, the read routine name, the write routine
            // name, and a last boolean. Here the range strings are "-20" and "9999". The second
            // boolean is true, unlike most string tags below.
            CameraDeviceTags.Add(CameraDeviceTagId.BackgroundTemperature, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.BackgroundTemperature], //double
                "Background Temperature", "System.Double", "NA", "-20", "9999", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, nameof(CameraDeviceSdk.GetBackgroundTemperatureDALTATO),
                nameof(CameraDeviceSdk.SetBackgroundTemperatureDALTATO), true));

            #endregion BackgroundTemperature

            #region BackgroundTemperatureMode

            // The key's name and the string given to TagId match here and in most entries, but
            // they are separate literals. Renaming one does not rename the other.
            CameraDeviceTagIds.Add(CameraDeviceTagId.BackgroundTemperatureMode, new TagId(deviceName, "BackgroundTemperatureMode"));

            // For string tags, the literal "NA" fills the further string and both range slots,
            // since no numeric bounds are given. The read and write routine names come from
            // nameof, so they are fixed when the code compiles and must exist on CameraBase.
            CameraDeviceTags.Add(CameraDeviceTagId.BackgroundTemperatureMode, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.BackgroundTemperatureMode], //string
                "Background Temperature Mode", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetBackgroundTemperatureModeDALTATO),
                nameof(CameraDeviceSdk.SetBackgroundTemperatureModeDALTATO), true));

            #endregion BackgroundTemperatureMode

            #region BarrelDistortion

            CameraDeviceTagIds.Add(CameraDeviceTagId.BarrelDistortion, new TagId(deviceName, "BarrelDistortion"));

            // The description reads "Status" while the type name is "System.String". The read and
            // write routines are both resolved through nameof against CameraBase, as in the
            // entries above.
            CameraDeviceTags.Add(CameraDeviceTagId.BarrelDistortion, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.BarrelDistortion], //string
                "Barrel Distortion Status", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetBarrelDistortionDALTATO),
                    nameof(CameraDeviceSdk.SetBarrelDistortionDALTATO), true));

            #endregion BarrelDistortion

            #region CalibrationLabel1

            CameraDeviceTagIds.Add(CameraDeviceTagId.CalibrationLabel1, new TagId(deviceName, "CalibrationLabel1"));

            // In every entry in this constructor with TagAccess.Read, the write routine slot holds
            // the literal "NA". This entry follows that pattern but still names a read routine.
            CameraDeviceTags.Add(CameraDeviceTagId.CalibrationLabel1, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.CalibrationLabel1], //string
                "Calibration label 1 of the camera", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetCalibrationLabel1DALTATO), "NA", true));

            #endregion CalibrationLabel1

            #region CalibrationLabel2

            CameraDeviceTagIds.Add(CameraDeviceTagId.CalibrationLabel2, new TagId(deviceName, "CalibrationLabel2"));

            // This is the same shape as the CalibrationLabel1 entry: a read-only string tag with a
            // read routine and "NA" as the write routine.
            CameraDeviceTags.Add(CameraDeviceTagId.CalibrationLabel2, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.CalibrationLabel2], //string
                "Calibration label 2 of the camera", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetCalibrationLabel2DALTATO), "NA", true));

            #endregion CalibrationLabel2

            #region CalibrationDate

            CameraDeviceTagIds.Add(CameraDeviceTagId.CalibrationDate, new TagId(deviceName, "CalibrationDate"));

            // Both routine slots hold "NA" here, so no CameraBase routine is named for reading or
            // writing this tag.
            CameraDeviceTags.Add(CameraDeviceTagId.CalibrationDate, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.CalibrationDate], //string
                "Calibration of the device", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion CalibrationDate

            #region AmbientAlarmConfiguration

            CameraDeviceTagIds.Add(CameraDeviceTagId.AmbientAlarmConfiguration, new TagId(deviceName, "AmbientAlarmConfiguration"));

            // This is a read-write string tag whose read and write routines are both named through
            // nameof. The nameof call yields just the member name as a string, for example
            // "GetAmbientAlarmConfigurationDALTATO".
            CameraDeviceTags.Add(CameraDeviceTagId.AmbientAlarmConfiguration, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.AmbientAlarmConfiguration], //string
                "Ambient Alarm Configuration", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetAmbientAlarmConfigurationDALTATO), nameof(CameraDeviceSdk.SetAmbientAlarmConfigurationDALTATO), true));

            #endregion AmbientAlarmConfiguration

            #region AmbientHighAlarm

            CameraDeviceTagIds.Add(CameraDeviceTagId.AmbientHighAlarm, new TagId(deviceName, "AmbientHighAlarm"));

            // Boolean tags use "false" and "true" as their two range strings. The four ambient
            // alarm and warning tags pass true as the first of the two booleans, the same as the
            // frame alarm and warning tags further down. The FrameRoc rising and falling alarm
            // tags pass false there.
            CameraDeviceTags.Add(CameraDeviceTagId.AmbientHighAlarm, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.AmbientHighAlarm], //bool
                "Ambient High Alarm status value", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, false, "NA", "NA", true));

            #endregion AmbientHighAlarm

            #region AmbientHighWarning

            CameraDeviceTagIds.Add(CameraDeviceTagId.AmbientHighWarning, new TagId(deviceName, "AmbientHighWarning"));

            CameraDeviceTags.Add(CameraDeviceTagId.AmbientHighWarning, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.AmbientHighWarning], //bool
                "Ambient High Warning status value", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, false, "NA", "NA", true));

            #endregion AmbientHighWarning

            #region AmbientLowWarning

            CameraDeviceTagIds.Add(CameraDeviceTagId.AmbientLowWarning, new TagId(deviceName, "AmbientLowWarning"));

            CameraDeviceTags.Add(CameraDeviceTagId.AmbientLowWarning, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.AmbientLowWarning], //bool
                "Ambient Low Warning status value", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, false, "NA", "NA", true));

            #endregion AmbientLowWarning

            #region AmbientLowAlarm

            CameraDeviceTagIds.Add(CameraDeviceTagId.AmbientLowAlarm, new TagId(deviceName, "AmbientLowAlarm"));

            CameraDeviceTags.Add(CameraDeviceTagId.AmbientLowAlarm, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.AmbientLowAlarm], //bool
                "Ambient Low Alarm status value", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, false, "NA", "NA", true));

            #endregion AmbientLowAlarm

            #region CameraTemperature

            CameraDeviceTagIds.Add(CameraDeviceTagId.CameraTemperature, new TagId(deviceName, "CameraTemperature"));

            // The range is "-20" to "100", which is narrower than the "9999" upper string used for
            // the frame and thermocouple temperatures. Both booleans are true, and only a read
            // routine is named.
            CameraDeviceTags.Add(CameraDeviceTagId.CameraTemperature, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.CameraTemperature], //double
                "Temperature of the camera", "System.Double", "NA", "-20", "100", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, true, nameof(CameraDeviceSdk.GetCameraTemperatureDALTATO), "NA", true));

            #endregion CameraTemperature

            #region CameraType

            CameraDeviceTagIds.Add(CameraDeviceTagId.CameraType, new TagId(deviceName, "CameraType"));

            CameraDeviceTags.Add(CameraDeviceTagId.CameraType, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.CameraType], //string
                "Type of the camera", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion CameraType

            #region CapturedFrameRate

            CameraDeviceTagIds.Add(CameraDeviceTagId.CapturedFrameRate, new TagId(deviceName, "CapturedFrameRate"));

            // The range strings are "0" to "30". Compare FrameRate further down, which uses "1" to
            // "30". Both routine slots hold "NA".
            CameraDeviceTags.Add(CameraDeviceTagId.CapturedFrameRate, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.CapturedFrameRate], //double
                "Captured Frame Rate of the Device", "System.Double", "NA", "0", "30", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion CapturedFrameRate

            #region ConnectionStatus

            CameraDeviceTagIds.Add(CameraDeviceTagId.ConnectionStatus, new TagId(deviceName, "ConnectionStatus"));

            CameraDeviceTags.Add(CameraDeviceTagId.ConnectionStatus, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.ConnectionStatus], //string
                "Connection status of the device from software", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion ConnectionStatus

            #region DeviceName

            CameraDeviceTagIds.Add(CameraDeviceTagId.DeviceName, new TagId(deviceName, "DeviceName"));

            // This tag is marked ReadWrite, yet both routine slots hold "NA". Whatever handles
            // writes to it is not named here.
            CameraDeviceTags.Add(CameraDeviceTagId.DeviceName, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.DeviceName], //string
                "Name of the device", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion DeviceName

            #region DHCP

            CameraDeviceTagIds.Add(CameraDeviceTagId.DHCP, new TagId(deviceName, "DHCP"));

            // The read routine ends in "SST" rather than the "DALTATO" suffix used by most read
            // routines here. It is still resolved through nameof, so it must exist on CameraBase.
            CameraDeviceTags.Add(CameraDeviceTagId.DHCP, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.DHCP],
                "Ip Mode of the camera", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg,
                false, false, nameof(CameraDeviceSdk.GetDHCPSST), "NA", true));

            #endregion DHCP

            #region Emissivity

            // The existing note below covers the emissivity range and its write routine. This
            // registration follows the usual pattern of adding the TagId before building the
            // descriptor.
            CameraDeviceTagIds.Add(CameraDeviceTagId.Emissivity, new TagId(deviceName, "Emissivity"));

            // The range allows values from 0.01 up to 1.2, so validation against these bounds
            // accepts values above 1. The write routine named here is SetEmissivity, not an
            // DALTATO-suffixed member like the read routine.
            CameraDeviceTags.Add(CameraDeviceTagId.Emissivity, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.Emissivity],
                "Ratio of the energy radiated by the material to the energy radiated by a black body at the same temperature.",
                "System.Double", "NA", "0.01", "1.2", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg,
                false, false, nameof(CameraDeviceSdk.GetEmissivityDALTATO),
                nameof(CameraDeviceSdk.SetEmissivity), true));

            #endregion Emissivity

            #region ExposureMode

            CameraDeviceTagIds.Add(CameraDeviceTagId.ExposureMode, new TagId(deviceName, "ExposureMode"));

            // This is a read-write string tag with both routines named through nameof, matching
            // BackgroundTemperatureMode.
            CameraDeviceTags.Add(CameraDeviceTagId.ExposureMode, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.ExposureMode],
                "Exposure mode of the camera", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg,
                false, false, nameof(CameraDeviceSdk.GetExposureModeDALTATO),
                nameof(CameraDeviceSdk.SetExposureModeDALTATO), true));

            #endregion ExposureMode

            #region FirmwareVersion

            CameraDeviceTagIds.Add(CameraDeviceTagId.FirmwareVersion, new TagId(deviceName, "FirmwareVersion"));

            CameraDeviceTags.Add(CameraDeviceTagId.FirmwareVersion, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FirmwareVersion],
                "Firmware version of the device", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg,
                false, false, "NA", "NA", true));

            #endregion FirmwareVersion

            #region FrameAlarmConfiguration

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameAlarmConfiguration, new TagId(deviceName, "FrameAlarmConfiguration"));

            // This is the frame counterpart of AmbientAlarmConfiguration, with the same argument
            // pattern.
            CameraDeviceTags.Add(CameraDeviceTagId.FrameAlarmConfiguration, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameAlarmConfiguration], //string
                "Frame Alarm Configuration", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetFrameAlarmConfigurationDALTATO), nameof(CameraDeviceSdk.SetFrameAlarmConfigurationDALTATO), true));

            #endregion FrameAlarmConfiguration

            #region FrameHighAlarm

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameHighAlarm, new TagId(deviceName, "FrameHighAlarm"));

            // This starts the four frame alarm and warning booleans, which use the same arguments
            // as the ambient ones apart from the TagId and description.
            CameraDeviceTags.Add(CameraDeviceTagId.FrameHighAlarm, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameHighAlarm], //bool
                "Frame High Alarm status value", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, false, "NA", "NA", true));

            #endregion FrameHighAlarm

            #region FrameHighWarning

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameHighWarning, new TagId(deviceName, "FrameHighWarning"));

            CameraDeviceTags.Add(CameraDeviceTagId.FrameHighWarning, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameHighWarning], //bool
                "Frame High Warning status value", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, false, "NA", "NA", true));

            #endregion FrameHighWarning

            #region FrameLowWarning

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameLowWarning, new TagId(deviceName, "FrameLowWarning"));

            CameraDeviceTags.Add(CameraDeviceTagId.FrameLowWarning, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameLowWarning], //bool
                "Frame Low Warning status value", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, false, "NA", "NA", true));

            #endregion FrameLowWarning

            #region FrameLowAlarm

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameLowAlarm, new TagId(deviceName, "FrameLowAlarm"));

            CameraDeviceTags.Add(CameraDeviceTagId.FrameLowAlarm, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameLowAlarm], //bool
                "Frame Low Alarm status value", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, false, "NA", "NA", true));

            #endregion FrameLowAlarm

            #region FrameMax

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameMax, new TagId(deviceName, "FrameMax"));

            // FrameMax, FrameMean and FrameMin share the range "-20" to "9999" and set both
            // booleans to true. None of them names a routine.
            CameraDeviceTags.Add(CameraDeviceTagId.FrameMax, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameMax], //double
                "Current Frame Max Temperature", "System.Double", "NA", "-20", "9999", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, true, "NA", "NA", true));

            #endregion FrameMax

            #region FrameMean

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameMean, new TagId(deviceName, "FrameMean"));

            CameraDeviceTags.Add(CameraDeviceTagId.FrameMean, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameMean], //double
                "Current Frame Mean Temperature", "System.Double", "NA", "-20", "9999", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, true, "NA", "NA", true));

            #endregion FrameMean

            #region FrameMin

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameMin, new TagId(deviceName, "FrameMin"));

            CameraDeviceTags.Add(CameraDeviceTagId.FrameMin, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameMin], //double
                "Current Frame Min Temperature", "System.Double", "NA", "-20", "9999", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, true, "NA", "NA", true));

            #endregion FrameMin

            #region FrameRate

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameRate, new TagId(deviceName, "FrameRate"));

            // The read routine is a plain string literal, not a nameof expression. The compiler
            // does not check it against CameraBase, so renaming that member would leave this
            // string unchanged. IPAddress and SubnetMask below are written the same way.
            CameraDeviceTags.Add(CameraDeviceTagId.FrameRate, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameRate], //double
                "Frame Rate of the Camera", "System.Double", "NA", "1", "30", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, false, "GetFrameRateDALTATO", "NA", true));

            #endregion FrameRate

            #region IPAddress

            CameraDeviceTagIds.Add(CameraDeviceTagId.IPAddress, new TagId(deviceName, "IPAddress"));

            // "GetIPAddressDALTATO" is a plain literal, so it stays as written if the matching
            // member is renamed.
            CameraDeviceTags.Add(CameraDeviceTagId.IPAddress, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.IPAddress], //string
                "IP Address of the camera", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "GetIPAddressDALTATO", "NA", true));

            #endregion IPAddress

            #region IsConnected

            CameraDeviceTagIds.Add(CameraDeviceTagId.IsConnected, new TagId(deviceName, "IsConnected"));

            // Unlike most entries, the string just after the type name is "false" rather than
            // "NA". IsDeviceEnabled and RetractionByFault do the same.
            CameraDeviceTags.Add(CameraDeviceTagId.IsConnected, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.IsConnected], //bool
                "Camera Is-Connected Status", "System.Boolean", "false", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, false, "NA", "NA", true));

            #endregion IsConnected

            #region IsDeviceEnabled

            CameraDeviceTagIds.Add(CameraDeviceTagId.IsDeviceEnabled, new TagId(deviceName, "IsDeviceEnabled"));

            // The string after the type name is "false". The first boolean is false here, while
            // IsConnected above passes true.
            CameraDeviceTags.Add(CameraDeviceTagId.IsDeviceEnabled, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.IsDeviceEnabled], //bool
                "Camera Is-Enabled Status", "System.Boolean", "false", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion IsDeviceEnabled

            #region MacAddress

            CameraDeviceTagIds.Add(CameraDeviceTagId.MacAddress, new TagId(deviceName, "MacAddress"));

            CameraDeviceTags.Add(CameraDeviceTagId.MacAddress, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.MacAddress], //string
                "Mac Address of the camera", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion MacAddress

            #region NUCState

            CameraDeviceTagIds.Add(CameraDeviceTagId.NUCState, new TagId(deviceName, "NUCState"));

            // This is a read-write string tag with both routines named through nameof.
            CameraDeviceTags.Add(CameraDeviceTagId.NUCState, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.NUCState], //string
                "NUC State of the Camera", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetNUCStateDALTATO),
                nameof(CameraDeviceSdk.SetNUCStateDALTATO), true));

            #endregion NUCState

            #region NUCTime

            CameraDeviceTagIds.Add(CameraDeviceTagId.NUCTime, new TagId(deviceName, "NUCTime"));

            // The type name is "System.Int32", and both range strings are "0". The routine names
            // refer to an automatic NUC time rather than to the key's own name, NUCTime.
            CameraDeviceTags.Add(CameraDeviceTagId.NUCTime, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.NUCTime], //int
                "NUC Time of the Camera", "System.Int32", "NA", "0", "0", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetAutomaticTimeNucDALTATO),
                nameof(CameraDeviceSdk.SetAutomaticTimeNucDALTATO), true));

            #endregion NUCTime

            #region NUCNow

            CameraDeviceTagIds.Add(CameraDeviceTagId.NUCNow, new TagId(deviceName, "NUCNow"));

            // Only a write routine is named, and it is a plain literal, "NucNowDALTATO". The read
            // slot holds "NA". NUCInhibit below follows the same pattern.
            CameraDeviceTags.Add(CameraDeviceTagId.NUCNow, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.NUCNow], //bool
                "NUC Now of the Camera", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, "NA", "NucNowDALTATO", true));

            #endregion NUCNow

            #region NUCInhibit

            CameraDeviceTagIds.Add(CameraDeviceTagId.NUCInhibit, new TagId(deviceName, "NUCInhibit"));

            // The write routine "NucInhibitDALTATO" is a plain string, so the compiler does not
            // check it against CameraBase.
            CameraDeviceTags.Add(CameraDeviceTagId.NUCInhibit, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.NUCInhibit], //bool
                "NUC Inhibit of the Camera", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, "NA", "NucInhibitDALTATO", true));

            #endregion NUCInhibit

            #region SDKVersion

            CameraDeviceTagIds.Add(CameraDeviceTagId.SDKVersion, new TagId(deviceName, "SDKVersion"));

            CameraDeviceTags.Add(CameraDeviceTagId.SDKVersion, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.SDKVersion], //string
                "Version of the SDK", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion SDKVersion

            #region SubnetMask

            CameraDeviceTagIds.Add(CameraDeviceTagId.SubnetMask, new TagId(deviceName, "SubnetMask"));

            // "GetSubnetMaskDALTATO" is a plain literal, the same as the read routines for
            // FrameRate and IPAddress.
            CameraDeviceTags.Add(CameraDeviceTagId.SubnetMask, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.SubnetMask], //string
                "Subnet mask of the camera", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "GetSubnetMaskDALTATO", "NA", true));

            #endregion SubnetMask

            #region TemperatureRangeMax

            CameraDeviceTagIds.Add(CameraDeviceTagId.TemperatureRangeMax, new TagId(deviceName, "TemperatureRangeMax"));

            // TemperatureRangeMax and TemperatureRangeMin use the same range strings, "-20" to
            // "5000". Neither names a routine.
            CameraDeviceTags.Add(CameraDeviceTagId.TemperatureRangeMax, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.TemperatureRangeMax], //double
                "Maximum temperature range of the camera", "System.Double", "NA", "-20", "5000", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion TemperatureRangeMax

            #region TemperatureRangeMin

            CameraDeviceTagIds.Add(CameraDeviceTagId.TemperatureRangeMin, new TagId(deviceName, "TemperatureRangeMin"));

            CameraDeviceTags.Add(CameraDeviceTagId.TemperatureRangeMin, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.TemperatureRangeMin], //double
                "Minimum temperature range of the camera", "System.Double", "NA", "-20", "5000", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion TemperatureRangeMin

            #region ThermocoupleStatus

            CameraDeviceTagIds.Add(CameraDeviceTagId.ThermocoupleStatus, new TagId(deviceName, "ThermocoupleStatus"));

            // This is an Int32 tag with range "0" to "1". The read routine comes from nameof, and
            // the comma before "NA" starts the next line only as formatting.
            CameraDeviceTags.Add(CameraDeviceTagId.ThermocoupleStatus, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.ThermocoupleStatus], //int
                "Thermocouple Status", "System.Int32", "NA", "0", "1", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetThermocoupleStatusDALTATO)
                , "NA", true));

            #endregion ThermocoupleStatus

            #region ThermocoupleTemperature

            CameraDeviceTagIds.Add(CameraDeviceTagId.ThermocoupleTemperature, new TagId(deviceName, "ThermocoupleTemperature"));

            // This matches the frame temperature tags: range "-20" to "9999" with both booleans
            // true. Unlike them, it names a read routine.
            CameraDeviceTags.Add(CameraDeviceTagId.ThermocoupleTemperature, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.ThermocoupleTemperature], //double
                "Thermocouple Temperature", "System.Double", "NA", "-20", "9999", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, true, nameof(CameraDeviceSdk.GetThermocoupleTemperatureDALTATO), "NA", true));

            #endregion ThermocoupleTemperature

            #region WindowTransmission

            CameraDeviceTagIds.Add(CameraDeviceTagId.WindowTransmission, new TagId(deviceName, "WindowTransmission"));

            // This is the only entry in this constructor whose last argument is false; every other
            // entry passes true. The range strings are "0" and "1".
            CameraDeviceTags.Add(CameraDeviceTagId.WindowTransmission, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.WindowTransmission],
                "Window transmission factor of the camera", "System.Double", "NA", "0", "1", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg,
                false, false, nameof(CameraDeviceSdk.GetWindowTransmissionDALTATO),
                nameof(CameraDeviceSdk.SetWindowTransmissionDALTATO), false));

            #endregion WindowTransmission

            #region IsRecording

            CameraDeviceTagIds.Add(CameraDeviceTagId.IsRecording, new TagId(deviceName, "IsRecording"));

            // The read and write routines are named without the "DALTATO" suffix, and they come
            // from nameof against CameraBase.
            CameraDeviceTags.Add(CameraDeviceTagId.IsRecording, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.IsRecording], //bool
                "Start and stop recording from a remote signal such as Modbus or an IO Module",
                "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetSignalRecordingStatus), nameof(CameraDeviceSdk.SetSignalRecordingStatus), true));


            #endregion 

            #region FrameRocTimePeriod


            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameRocTimePeriod, new TagId(deviceName, "FrameRocTimePeriod"));

            // FrameRocTimePeriod, FrameRocParameter and FrameRocAlarmConfiguration are read-write
            // string tags. Each names its read and write routines through nameof.
            CameraDeviceTags.Add(CameraDeviceTagId.FrameRocTimePeriod, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameRocTimePeriod], //string
                "Frame Roc Time Period", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetFrameRocTimePeriodDALTATO),
                    nameof(CameraDeviceSdk.SetFrameRocTimePeriodDALTATO), true));

            #endregion

            #region FrameRocParameter

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameRocParameter, new TagId(deviceName, "FrameRocParameter"));

            CameraDeviceTags.Add(CameraDeviceTagId.FrameRocParameter, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameRocParameter], //string
                "Frame Roc Parameter", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetFrameRocParameterDALTATO),
                    nameof(CameraDeviceSdk.SetFrameRocParameterDALTATO), true));

            #endregion

            #region FrameRocAlarmConfiguration

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameRocAlarmConfiguration, new TagId(deviceName, "FrameRocAlarmConfiguration"));

            CameraDeviceTags.Add(CameraDeviceTagId.FrameRocAlarmConfiguration, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameRocAlarmConfiguration], //string
                "Frame Roc Alarm Configuration", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, false, nameof(CameraDeviceSdk.GetFrameRocAlarmConfigurationDALTATO),
                    nameof(CameraDeviceSdk.SetFrameRocAlarmConfigurationDALTATO), true));

            #endregion

            #region FrameRocValue


            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameRocValue, new TagId(deviceName, "FrameRocValue"));

            // This value is typed "System.Double" with range "-20" to "9999". Unlike FrameMax, it
            // passes false for both booleans.
            CameraDeviceTags.Add(CameraDeviceTagId.FrameRocValue, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameRocValue], //double
                "Frame Temperature ROC", "System.Double", "NA", "-20", "9999", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion

            #region FrameRocFallingAlarm

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameRocFallingAlarm, new TagId(deviceName, "FrameRocFallingAlarm"));

            // FrameRocFallingAlarm and FrameRocRisingAlarm pass false as the first boolean, where
            // the ambient and frame alarm booleans pass true.
            CameraDeviceTags.Add(CameraDeviceTagId.FrameRocFallingAlarm, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameRocFallingAlarm], //bool
                "Frame Roc Falling Alarm status value", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion FrameRocFallingAlarm

            #region FrameRocRisingAlarm

            CameraDeviceTagIds.Add(CameraDeviceTagId.FrameRocRisingAlarm, new TagId(deviceName, "FrameRocRisingAlarm"));

            CameraDeviceTags.Add(CameraDeviceTagId.FrameRocRisingAlarm, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.FrameRocRisingAlarm], //bool
                "Frame Roc Rising Alarm status value", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, false, false, "NA", "NA", true));

            #endregion FrameRocRisingAlarm

            #region LoadROIConfiguration

            CameraDeviceTagIds.Add(CameraDeviceTagId.LoadROIConfiguration, new TagId(deviceName, "LoadROIConfiguration"));

            // This is a string tag with the second boolean true and no routines named.
            // SaveROIConfiguration uses the same arguments apart from its name and description.
            CameraDeviceTags.Add(CameraDeviceTagId.LoadROIConfiguration, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.LoadROIConfiguration], //string
                "Load ROI Configuration into system", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            #endregion LoadROIConfiguration

            #region SaveROIConfiguration

            CameraDeviceTagIds.Add(CameraDeviceTagId.SaveROIConfiguration, new TagId(deviceName, "SaveROIConfiguration"));

            CameraDeviceTags.Add(CameraDeviceTagId.SaveROIConfiguration, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.SaveROIConfiguration], //string
                "Save ROI Configuration into system", "System.String", "NA", "NA", "NA", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            #endregion SaveROIConfiguration

            #region UserDefinedConfigurations

            // From here through ContinuousPaletteAutoRange, each TagId is built inline and is not
            // stored in CameraDeviceTagIds. These keys are therefore present only in
            // CameraDeviceTags.
            CameraDeviceTags.Add(CameraDeviceTagId.UserDefinedConfiguration1, new CameraDeviceTag(
                new TagId(deviceName, "UserDefinedConfiguration1"), //bool
                "Load user defined Configuration into system", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            // Entries 2 through 10 differ from entry 1 only in key and TagId name. They all share
            // one description and pass "NA" for both routines.
            CameraDeviceTags.Add(CameraDeviceTagId.UserDefinedConfiguration2, new CameraDeviceTag(
                new TagId(deviceName, "UserDefinedConfiguration2"), //bool
                "Load user defined Configuration into system", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            CameraDeviceTags.Add(CameraDeviceTagId.UserDefinedConfiguration3, new CameraDeviceTag(
                new TagId(deviceName, "UserDefinedConfiguration3"), //bool
                "Load user defined Configuration into system", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            CameraDeviceTags.Add(CameraDeviceTagId.UserDefinedConfiguration4, new CameraDeviceTag(
                new TagId(deviceName, "UserDefinedConfiguration4"), //bool
                "Load user defined Configuration into system", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            CameraDeviceTags.Add(CameraDeviceTagId.UserDefinedConfiguration5, new CameraDeviceTag(
                new TagId(deviceName, "UserDefinedConfiguration5"), //bool
                "Load user defined Configuration into system", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            CameraDeviceTags.Add(CameraDeviceTagId.UserDefinedConfiguration6, new CameraDeviceTag(
                new TagId(deviceName, "UserDefinedConfiguration6"), //bool
                "Load user defined Configuration into system", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            CameraDeviceTags.Add(CameraDeviceTagId.UserDefinedConfiguration7, new CameraDeviceTag(
                new TagId(deviceName, "UserDefinedConfiguration7"), //bool
                "Load user defined Configuration into system", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            CameraDeviceTags.Add(CameraDeviceTagId.UserDefinedConfiguration8, new CameraDeviceTag(
                new TagId(deviceName, "UserDefinedConfiguration8"), //bool
                "Load user defined Configuration into system", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            CameraDeviceTags.Add(CameraDeviceTagId.UserDefinedConfiguration9, new CameraDeviceTag(
                new TagId(deviceName, "UserDefinedConfiguration9"), //bool
                "Load user defined Configuration into system", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            // This is the last user-defined entry. Adding an eleventh needs both a new
            // CameraDeviceTagId key and a new name string, or Add will reject the repeated key.
            CameraDeviceTags.Add(CameraDeviceTagId.UserDefinedConfiguration10, new CameraDeviceTag(
                new TagId(deviceName, "UserDefinedConfiguration10"), //bool
                "Load user defined Configuration into system", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            #endregion UserDefinedConfigurations

            #region ContinuousPaletteAutoRange

            // Like the user-defined entries, this tag reaches its TagId only through its
            // descriptor's TagId argument, because no entry is added to CameraDeviceTagIds for it.
            CameraDeviceTags.Add(CameraDeviceTagId.ContinuousPaletteAutoRange, new CameraDeviceTag(
                new TagId(deviceName, "ContinuousPaletteAutoRange"), //boolean
                "Set palette Continuous Palette AutoRange", "System.Boolean", "NA", "false", "true", TagStatus.DataTag,
                TagAccess.ReadWrite, TagUserLevel.FieldEngg, false, true, "NA", "NA", true));

            #endregion ContinuousPaletteAutoRange


            #region "Retraction by fault"


            // The TagId name "RetractByFault" differs from the key name RetractionByFault. Code
            // that searches by tag name must use "RetractByFault".
            CameraDeviceTagIds.Add(CameraDeviceTagId.RetractionByFault, new TagId(deviceName, "RetractByFault"));

            // This is a read-only boolean with "false" as the string after the type name and both
            // booleans true, and no routines are named.
            CameraDeviceTags.Add(CameraDeviceTagId.RetractionByFault, new CameraDeviceTag(
                CameraDeviceTagIds[CameraDeviceTagId.RetractionByFault], //bool
                "System fault caused retaction", "System.Boolean", "false", "false", "true", TagStatus.DataTag,
                TagAccess.Read, TagUserLevel.FieldEngg, true, true,
                "NA", "NA", true));

            #endregion

        }

    }
}
