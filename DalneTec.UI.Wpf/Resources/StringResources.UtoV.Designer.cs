namespace DalneTec.UI.Wpf.Resources {
    using System;
    
    
    public partial class StringResources {
        
        public static string UnableToCopy {
            get {
                return ResourceManager.GetString("UnableToCopy", resourceCulture);
            }
        }
        
        public static string UnableToGetTheLicense {
            get {
                return ResourceManager.GetString("UnableToGetTheLicense", resourceCulture);
            }
        }
        
        public static string UnableToLoadDockingConfiguration {
            get {
                return ResourceManager.GetString("UnableToLoadDockingConfiguration", resourceCulture);
            }
        }
        
        public static string UnableToProcess {
            get {
                return ResourceManager.GetString("UnableToProcess", resourceCulture);
            }
        }
        
        public static string UnableToSaveDockingConfiguration {
            get {
                return ResourceManager.GetString("UnableToSaveDockingConfiguration", resourceCulture);
            }
        }
        
        public static string Uncheck_SlagSteelResult {
            get {
                return ResourceManager.GetString("Uncheck_SlagSteelResult", resourceCulture);
            }
        }
        
        public static string Unit {
            get {
                return ResourceManager.GetString("Unit", resourceCulture);
            }
        }
        
        public static string Units {
            get {
                return ResourceManager.GetString("Units", resourceCulture);
            }
        }
        
        public static string UnitsEnum_C {
            get {
                return ResourceManager.GetString("UnitsEnum_C", resourceCulture);
            }
        }
        
        public static string UnitsEnum_F {
            get {
                return ResourceManager.GetString("UnitsEnum_F", resourceCulture);
            }
        }
        
        public static string UnitsEnum_K {
            get {
                return ResourceManager.GetString("UnitsEnum_K", resourceCulture);
            }
        }
        
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        public static string Update_Setting {
            get {
                return ResourceManager.GetString("Update_Setting", resourceCulture);
            }
        }
        
        public static string Updated_Setting_String {
            get {
                return ResourceManager.GetString("Updated_Setting_String", resourceCulture);
            }
        }
        
        public static string UpdateDisplay {
            get {
                return ResourceManager.GetString("UpdateDisplay", resourceCulture);
            }
        }
        
        public static string UpdateRate {
            get {
                return ResourceManager.GetString("UpdateRate", resourceCulture);
            }
        }
        
        public static string UpdatesPerSecond {
            get {
                return ResourceManager.GetString("UpdatesPerSecond", resourceCulture);
            }
        }
        
        public static string UpdateView {
            get {
                return ResourceManager.GetString("UpdateView", resourceCulture);
            }
        }
        
        public static string UploadPhoto {
            get {
                return ResourceManager.GetString("UploadPhoto", resourceCulture);
            }
        }
        
        public static string Use_new_register {
            get {
                return ResourceManager.GetString("Use_new_register", resourceCulture);
            }
        }
        
        public static string UseDefault {
            get {
                return ResourceManager.GetString("UseDefault", resourceCulture);
            }
        }
        
        public static string UseMeanAsBackground {
            get {
                return ResourceManager.GetString("UseMeanAsBackground", resourceCulture);
            }
        }
        
        public static string UseMeanAsFrameBackgroundCorrection {
            get {
                return ResourceManager.GetString("UseMeanAsFrameBackgroundCorrection", resourceCulture);
            }
        }
        
        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        public static string UserAccessManagement {
            get {
                return ResourceManager.GetString("UserAccessManagement", resourceCulture);
            }
        }
        
        public static string UserAccessManagement_Title {
            get {
                return ResourceManager.GetString("UserAccessManagement_Title", resourceCulture);
            }
        }
        
        public static string UserAlreadyExist {
            get {
                return ResourceManager.GetString("UserAlreadyExist", resourceCulture);
            }
        }
        
        public static string UserData {
            get {
                return ResourceManager.GetString("UserData", resourceCulture);
            }
        }
        
        public static string UserData_Add {
            get {
                return ResourceManager.GetString("UserData_Add", resourceCulture);
            }
        }
        
        public static string UserData_AddExpression {
            get {
                return ResourceManager.GetString("UserData_AddExpression", resourceCulture);
            }
        }
        
        public static string UserData_Brace {
            get {
                return ResourceManager.GetString("UserData_Brace", resourceCulture);
            }
        }
        
        public static string UserData_Calculate_Value {
            get {
                return ResourceManager.GetString("UserData_Calculate_Value", resourceCulture);
            }
        }
        
        public static string UserData_Custom_Expression {
            get {
                return ResourceManager.GetString("UserData_Custom_Expression", resourceCulture);
            }
        }
        
        public static string UserData_Desc {
            get {
                return ResourceManager.GetString("UserData_Desc", resourceCulture);
            }
        }
        
        public static string UserData_EnableOrDisableExpression {
            get {
                return ResourceManager.GetString("UserData_EnableOrDisableExpression", resourceCulture);
            }
        }
        
        public static string UserData_Equation_Incorrect {
            get {
                return ResourceManager.GetString("UserData_Equation_Incorrect", resourceCulture);
            }
        }
        
        public static string UserData_Expression {
            get {
                return ResourceManager.GetString("UserData_Expression", resourceCulture);
            }
        }
        
        public static string UserData_Is_Odi_Visible {
            get {
                return ResourceManager.GetString("UserData_Is_Odi_Visible", resourceCulture);
            }
        }
        
        public static string UserData_Name {
            get {
                return ResourceManager.GetString("UserData_Name", resourceCulture);
            }
        }
        
        public static string UserData_Name_already_used {
            get {
                return ResourceManager.GetString("UserData_Name_already_used", resourceCulture);
            }
        }
        
        public static string UserData_Name_cannot_be_empty {
            get {
                return ResourceManager.GetString("UserData_Name_cannot_be_empty", resourceCulture);
            }
        }
        
        public static string UserData_Name_cannot_have_space {
            get {
                return ResourceManager.GetString("UserData_Name_cannot_have_space", resourceCulture);
            }
        }
        
        public static string UserData_Name_cannot_have_special_chars {
            get {
                return ResourceManager.GetString("UserData_Name_cannot_have_special_chars", resourceCulture);
            }
        }
        
        public static string UserData_Not_A_Number {
            get {
                return ResourceManager.GetString("UserData_Not_A_Number", resourceCulture);
            }
        }
        
        public static string UserData_Operators {
            get {
                return ResourceManager.GetString("UserData_Operators", resourceCulture);
            }
        }
        
        public static string UserData_Remove {
            get {
                return ResourceManager.GetString("UserData_Remove", resourceCulture);
            }
        }
        
        public static string UserData_RemoveExpression {
            get {
                return ResourceManager.GetString("UserData_RemoveExpression", resourceCulture);
            }
        }
        
        public static string UserData_String_Contains_Special_Chars {
            get {
                return ResourceManager.GetString("UserData_String_Contains_Special_Chars", resourceCulture);
            }
        }
        
        public static string UserData_Tag_cannot_be_empty {
            get {
                return ResourceManager.GetString("UserData_Tag_cannot_be_empty", resourceCulture);
            }
        }
        
        public static string UserData_Value_cannot_be_empty {
            get {
                return ResourceManager.GetString("UserData_Value_cannot_be_empty", resourceCulture);
            }
        }
        
        public static string UserData_Value_Duplicate {
            get {
                return ResourceManager.GetString("UserData_Value_Duplicate", resourceCulture);
            }
        }
        
        public static string UserDataConfiguration {
            get {
                return ResourceManager.GetString("UserDataConfiguration", resourceCulture);
            }
        }
        
        public static string UserDataSettings_Delete {
            get {
                return ResourceManager.GetString("UserDataSettings_Delete", resourceCulture);
            }
        }
        
        public static string UserDataSettings_Edit {
            get {
                return ResourceManager.GetString("UserDataSettings_Edit", resourceCulture);
            }
        }
        
        public static string UseRecordingCorrection {
            get {
                return ResourceManager.GetString("UseRecordingCorrection", resourceCulture);
            }
        }
        
        public static string UserInformation {
            get {
                return ResourceManager.GetString("UserInformation", resourceCulture);
            }
        }
        
        public static string UserIsUpdatedSuccessfully {
            get {
                return ResourceManager.GetString("UserIsUpdatedSuccessfully", resourceCulture);
            }
        }
        
        public static string UserLabel {
            get {
                return ResourceManager.GetString("UserLabel", resourceCulture);
            }
        }
        
        public static string UserLevel {
            get {
                return ResourceManager.GetString("UserLevel", resourceCulture);
            }
        }
        
        public static string UserLevel_Administrator {
            get {
                return ResourceManager.GetString("UserLevel_Administrator", resourceCulture);
            }
        }
        
        public static string UserLevel_Guest {
            get {
                return ResourceManager.GetString("UserLevel_Guest", resourceCulture);
            }
        }
        
        public static string UserLevel_Operator {
            get {
                return ResourceManager.GetString("UserLevel_Operator", resourceCulture);
            }
        }
        
        public static string UserLevel_PlantEngineer {
            get {
                return ResourceManager.GetString("UserLevel_PlantEngineer", resourceCulture);
            }
        }
        
        public static string UserLevel_Supervisor {
            get {
                return ResourceManager.GetString("UserLevel_Supervisor", resourceCulture);
            }
        }
        
        public static string UserManagement_ActiveUser {
            get {
                return ResourceManager.GetString("UserManagement_ActiveUser", resourceCulture);
            }
        }
        
        public static string UserManagement_Intro {
            get {
                return ResourceManager.GetString("UserManagement_Intro", resourceCulture);
            }
        }
        
        public static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }
        
        public static string UserName_Administrator {
            get {
                return ResourceManager.GetString("UserName_Administrator", resourceCulture);
            }
        }
        
        public static string UserName_Guest {
            get {
                return ResourceManager.GetString("UserName_Guest", resourceCulture);
            }
        }
        
        public static string UserName_Operator {
            get {
                return ResourceManager.GetString("UserName_Operator", resourceCulture);
            }
        }
        
        public static string UserName_PlantEngineer {
            get {
                return ResourceManager.GetString("UserName_PlantEngineer", resourceCulture);
            }
        }
        
        public static string UserName_Supervisor {
            get {
                return ResourceManager.GetString("UserName_Supervisor", resourceCulture);
            }
        }
        
        public static string UserRange {
            get {
                return ResourceManager.GetString("UserRange", resourceCulture);
            }
        }
        
        public static string Users {
            get {
                return ResourceManager.GetString("Users", resourceCulture);
            }
        }
        
        public static string UserScanAngle {
            get {
                return ResourceManager.GetString("UserScanAngle", resourceCulture);
            }
        }
        
        public static string Utilization_DriveSpace {
            get {
                return ResourceManager.GetString("Utilization_DriveSpace", resourceCulture);
            }
        }
        
        public static string ValidatingLicense {
            get {
                return ResourceManager.GetString("ValidatingLicense", resourceCulture);
            }
        }
        
        public static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        public static string Values {
            get {
                return ResourceManager.GetString("Values", resourceCulture);
            }
        }
        
        public static string ValueScaling {
            get {
                return ResourceManager.GetString("ValueScaling", resourceCulture);
            }
        }
        
        public static string Verify {
            get {
                return ResourceManager.GetString("Verify", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        public static string Video {
            get {
                return ResourceManager.GetString("Video", resourceCulture);
            }
        }
        
        public static string Video_CameraType {
            get {
                return ResourceManager.GetString("Video_CameraType", resourceCulture);
            }
        }
        
        public static string Video_Date {
            get {
                return ResourceManager.GetString("Video_Date", resourceCulture);
            }
        }
        
        public static string Video_Duration {
            get {
                return ResourceManager.GetString("Video_Duration", resourceCulture);
            }
        }
        
        public static string Video_FileDetails {
            get {
                return ResourceManager.GetString("Video_FileDetails", resourceCulture);
            }
        }
        
        public static string Video_FileName {
            get {
                return ResourceManager.GetString("Video_FileName", resourceCulture);
            }
        }
        
        public static string Video_FPS {
            get {
                return ResourceManager.GetString("Video_FPS", resourceCulture);
            }
        }
        
        public static string Video_FrameRate {
            get {
                return ResourceManager.GetString("Video_FrameRate", resourceCulture);
            }
        }
        
        public static string Video_NotSelected {
            get {
                return ResourceManager.GetString("Video_NotSelected", resourceCulture);
            }
        }
        
        public static string Video_Recording {
            get {
                return ResourceManager.GetString("Video_Recording", resourceCulture);
            }
        }
        
        public static string Video_Resolution {
            get {
                return ResourceManager.GetString("Video_Resolution", resourceCulture);
            }
        }
        
        public static string Video_Size {
            get {
                return ResourceManager.GetString("Video_Size", resourceCulture);
            }
        }
        
        public static string Video_Time {
            get {
                return ResourceManager.GetString("Video_Time", resourceCulture);
            }
        }
        
        public static string Video_Type {
            get {
                return ResourceManager.GetString("Video_Type", resourceCulture);
            }
        }
        
        public static string VideoControl_Analysis {
            get {
                return ResourceManager.GetString("VideoControl_Analysis", resourceCulture);
            }
        }
        
        public static string VideoControl_AnalysisToolTip {
            get {
                return ResourceManager.GetString("VideoControl_AnalysisToolTip", resourceCulture);
            }
        }
        
        public static string VideoControl_FileInfo {
            get {
                return ResourceManager.GetString("VideoControl_FileInfo", resourceCulture);
            }
        }
        
        public static string VideoControl_FileInfoTooltip {
            get {
                return ResourceManager.GetString("VideoControl_FileInfoTooltip", resourceCulture);
            }
        }
        
        public static string VideoControl_FocusInButton {
            get {
                return ResourceManager.GetString("VideoControl_FocusInButton", resourceCulture);
            }
        }
        
        public static string VideoControl_FocusOutButton {
            get {
                return ResourceManager.GetString("VideoControl_FocusOutButton", resourceCulture);
            }
        }
        
        public static string VideoControl_MarkMinMax {
            get {
                return ResourceManager.GetString("VideoControl_MarkMinMax", resourceCulture);
            }
        }
        
        public static string VideoControl_MarkMinMaxTooltip {
            get {
                return ResourceManager.GetString("VideoControl_MarkMinMaxTooltip", resourceCulture);
            }
        }
        
        public static string VideoControl_MenuTitleTooltip {
            get {
                return ResourceManager.GetString("VideoControl_MenuTitleTooltip", resourceCulture);
            }
        }
        
        public static string VideoControl_NUCInhibit {
            get {
                return ResourceManager.GetString("VideoControl_NUCInhibit", resourceCulture);
            }
        }
        
        public static string VideoControl_NucNow {
            get {
                return ResourceManager.GetString("VideoControl_NucNow", resourceCulture);
            }
        }
        
        public static string VideoControl_Palette {
            get {
                return ResourceManager.GetString("VideoControl_Palette", resourceCulture);
            }
        }
        
        public static string VideoControl_PaletteTooltip {
            get {
                return ResourceManager.GetString("VideoControl_PaletteTooltip", resourceCulture);
            }
        }
        
        public static string VideoControl_PlayControls {
            get {
                return ResourceManager.GetString("VideoControl_PlayControls", resourceCulture);
            }
        }
        
        public static string VideoControl_PlayControlsToolTip {
            get {
                return ResourceManager.GetString("VideoControl_PlayControlsToolTip", resourceCulture);
            }
        }
        
        public static string VideoControl_ROIButtonTooltip {
            get {
                return ResourceManager.GetString("VideoControl_ROIButtonTooltip", resourceCulture);
            }
        }
        
        public static string VideoControl_ROIEditor {
            get {
                return ResourceManager.GetString("VideoControl_ROIEditor", resourceCulture);
            }
        }
        
        public static string VideoControl_ZoomRotate {
            get {
                return ResourceManager.GetString("VideoControl_ZoomRotate", resourceCulture);
            }
        }
        
        public static string VideoControl_ZoomTooltip {
            get {
                return ResourceManager.GetString("VideoControl_ZoomTooltip", resourceCulture);
            }
        }
        
        public static string VideoDisplayControl_FullScreenTooltip {
            get {
                return ResourceManager.GetString("VideoDisplayControl_FullScreenTooltip", resourceCulture);
            }
        }
        
        public static string VideoDisplayControl_NormalScreenTooltip {
            get {
                return ResourceManager.GetString("VideoDisplayControl_NormalScreenTooltip", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_AdvancedTitle {
            get {
                return ResourceManager.GetString("VideoLiveSettings_AdvancedTitle", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_DisplayTitle {
            get {
                return ResourceManager.GetString("VideoLiveSettings_DisplayTitle", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_FrameFormat {
            get {
                return ResourceManager.GetString("VideoLiveSettings_FrameFormat", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_Header {
            get {
                return ResourceManager.GetString("VideoLiveSettings_Header", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_IntegrateCheckbox {
            get {
                return ResourceManager.GetString("VideoLiveSettings_IntegrateCheckbox", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_IntegrateFrames {
            get {
                return ResourceManager.GetString("VideoLiveSettings_IntegrateFrames", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_IntegrateText {
            get {
                return ResourceManager.GetString("VideoLiveSettings_IntegrateText", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_Interval {
            get {
                return ResourceManager.GetString("VideoLiveSettings_Interval", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_PauseVideo {
            get {
                return ResourceManager.GetString("VideoLiveSettings_PauseVideo", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_PostRecord {
            get {
                return ResourceManager.GetString("VideoLiveSettings_PostRecord", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_PreRecord {
            get {
                return ResourceManager.GetString("VideoLiveSettings_PreRecord", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_RecordDuration {
            get {
                return ResourceManager.GetString("VideoLiveSettings_RecordDuration", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_RecordingFrameRate {
            get {
                return ResourceManager.GetString("VideoLiveSettings_RecordingFrameRate", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_RecordingTime {
            get {
                return ResourceManager.GetString("VideoLiveSettings_RecordingTime", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_RecordingTitle {
            get {
                return ResourceManager.GetString("VideoLiveSettings_RecordingTitle", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_SaveTimeInterval {
            get {
                return ResourceManager.GetString("VideoLiveSettings_SaveTimeInterval", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_Seconds {
            get {
                return ResourceManager.GetString("VideoLiveSettings_Seconds", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_TimedAcquisitionTitle {
            get {
                return ResourceManager.GetString("VideoLiveSettings_TimedAcquisitionTitle", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_TriggerActivation {
            get {
                return ResourceManager.GetString("VideoLiveSettings_TriggerActivation", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_TriggerSource {
            get {
                return ResourceManager.GetString("VideoLiveSettings_TriggerSource", resourceCulture);
            }
        }
        
        public static string VideoLiveSettings_TriggerTitle {
            get {
                return ResourceManager.GetString("VideoLiveSettings_TriggerTitle", resourceCulture);
            }
        }
        
        public static string VideoPlayback_AviFile {
            get {
                return ResourceManager.GetString("VideoPlayback_AviFile", resourceCulture);
            }
        }
        
        public static string VideoPlayback_Completed {
            get {
                return ResourceManager.GetString("VideoPlayback_Completed", resourceCulture);
            }
        }
        
        public static string VideoPlayback_ErfFile {
            get {
                return ResourceManager.GetString("VideoPlayback_ErfFile", resourceCulture);
            }
        }
        
        public static string VideoPlayback_ErfxFile {
            get {
                return ResourceManager.GetString("VideoPlayback_ErfxFile", resourceCulture);
            }
        }
        
        public static string VideoPlayback_ExportAvi {
            get {
                return ResourceManager.GetString("VideoPlayback_ExportAvi", resourceCulture);
            }
        }
        
        public static string VideoPlayback_ExportErf {
            get {
                return ResourceManager.GetString("VideoPlayback_ExportErf", resourceCulture);
            }
        }
        
        public static string VideoPlayback_ExportErfx {
            get {
                return ResourceManager.GetString("VideoPlayback_ExportErfx", resourceCulture);
            }
        }
        
        public static string VideoPlayback_ExportMp4 {
            get {
                return ResourceManager.GetString("VideoPlayback_ExportMp4", resourceCulture);
            }
        }
        
        public static string VideoPlayback_ExportVideo {
            get {
                return ResourceManager.GetString("VideoPlayback_ExportVideo", resourceCulture);
            }
        }
        
        public static string VideoPlayback_File_Corrupted_Not_Supported {
            get {
                return ResourceManager.GetString("VideoPlayback_File_Corrupted_Not_Supported", resourceCulture);
            }
        }
        
        public static string VideoPlayback_Import_Thermal_Recording {
            get {
                return ResourceManager.GetString("VideoPlayback_Import_Thermal_Recording", resourceCulture);
            }
        }
        
        public static string VideoPlayback_ImportVideo {
            get {
                return ResourceManager.GetString("VideoPlayback_ImportVideo", resourceCulture);
            }
        }
        
        public static string VideoPlayback_MP4File {
            get {
                return ResourceManager.GetString("VideoPlayback_MP4File", resourceCulture);
            }
        }
        
        public static string VideoPlayback_Playback {
            get {
                return ResourceManager.GetString("VideoPlayback_Playback", resourceCulture);
            }
        }
        
        public static string VideoRecordingConfiguration_AddRecordingToolTip {
            get {
                return ResourceManager.GetString("VideoRecordingConfiguration_AddRecordingToolTip", resourceCulture);
            }
        }
        
        public static string VideoRecordingConfiguration_AddTimedAcquisitionRecordingToolTip {
            get {
                return ResourceManager.GetString("VideoRecordingConfiguration_AddTimedAcquisitionRecordingToolTip", resourceCulture);
            }
        }
        
        public static string VideoRecordingConfiguration_AddTriggerRecordingToolTip {
            get {
                return ResourceManager.GetString("VideoRecordingConfiguration_AddTriggerRecordingToolTip", resourceCulture);
            }
        }
        
        public static string VideoRecordingConfiguration_ConfigureRecordings {
            get {
                return ResourceManager.GetString("VideoRecordingConfiguration_ConfigureRecordings", resourceCulture);
            }
        }
        
        public static string VideoRecordingConfiguration_Edit {
            get {
                return ResourceManager.GetString("VideoRecordingConfiguration_Edit", resourceCulture);
            }
        }
        
        public static string VideoRecordingConfiguration_PauseAllToolTip {
            get {
                return ResourceManager.GetString("VideoRecordingConfiguration_PauseAllToolTip", resourceCulture);
            }
        }
        
        public static string VideoRecordingConfiguration_PlayAllToolTip {
            get {
                return ResourceManager.GetString("VideoRecordingConfiguration_PlayAllToolTip", resourceCulture);
            }
        }
        
        public static string VideoRecordingConfiguration_Title {
            get {
                return ResourceManager.GetString("VideoRecordingConfiguration_Title", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_ActiveFrom {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_ActiveFrom", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_Advanced {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_Advanced", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_After {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_After", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_AlarmLogging {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_AlarmLogging", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_AlarmLogLevel {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_AlarmLogLevel", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_AlarmsOnly {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_AlarmsOnly", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_AlarmsWarnings {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_AlarmsWarnings", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_CaptureFramePng {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_CaptureFramePng", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_ContinuousRecordFrom {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_ContinuousRecordFrom", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_DurationInSeconds {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_DurationInSeconds", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_FileArchiveTimeSpan {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_FileArchiveTimeSpan", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_FrameIntervalTime {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_FrameIntervalTime", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_LoggingAlarms {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_LoggingAlarms", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_LoggingAlarmsWarnings {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_LoggingAlarmsWarnings", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_PaletteRangeMax {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_PaletteRangeMax", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_PaletteRangeMin {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_PaletteRangeMin", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_PeriodicRecording {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_PeriodicRecording", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_PlaybackFrameRate {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_PlaybackFrameRate", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordFrameRate {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordFrameRate", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordingFrameAt {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordingFrameAt", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordingFrameEvery {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordingFrameEvery", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordingMode {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordingMode", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordingModeFrame {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordingModeFrame", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordingModeFrameCsv {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordingModeFrameCsv", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordingModeFramePng {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordingModeFramePng", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordingModeVideo {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordingModeVideo", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordingPeriod {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordingPeriod", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordingSetting {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordingSetting", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordingSingleFrame {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordingSingleFrame", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_RecordingType {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_RecordingType", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_Select_a_device {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_Select_a_device", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_Select_a_frame_rate_less_than_device_frame_rate {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_Select_a_frame_rate_less_than_device_frame_rate", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_Select_a_periodic_recording_duration {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_Select_a_periodic_recording_duration", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_Select_a_periodic_recording_start_time {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_Select_a_periodic_recording_start_time", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_Select_a_periodic_recording_stop_time {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_Select_a_periodic_recording_stop_time", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_Select_a_recording_frame_rate {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_Select_a_recording_frame_rate", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_Select_a_signal_recording_stop_time {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_Select_a_signal_recording_stop_time", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_Select_a_trigger_recording_stop_time {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_Select_a_trigger_recording_stop_time", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_Select_recording_time_interval {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_Select_recording_time_interval", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_SelectATrigger {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_SelectATrigger", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_SelectTriggerRecordingDelay {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_SelectTriggerRecordingDelay", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_SignalRecordingFrom {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_SignalRecordingFrom", resourceCulture);
            }
        }
        
        public static string VideoRecordingSettings_SingleFrameBMP {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_SingleFrameBMP", resourceCulture);
            }
        }
    }
}
