namespace DalneTec.UI.Wpf.Resources {
    using System;
    
    
    public partial class StringResources {
        
        public static string AssetMonitor_AlarmTypeCameraCount {
            get {
                return ResourceManager.GetString("AssetMonitor_AlarmTypeCameraCount", resourceCulture);
            }
        }
        
        public static string AssetMonitor_AlarmTypeGroupError {
            get {
                return ResourceManager.GetString("AssetMonitor_AlarmTypeGroupError", resourceCulture);
            }
        }
        
        public static string AssetMonitor_AlarmTypeGroupWarning {
            get {
                return ResourceManager.GetString("AssetMonitor_AlarmTypeGroupWarning", resourceCulture);
            }
        }
        
        public static string AssetMonitor_AlarmTypeMax {
            get {
                return ResourceManager.GetString("AssetMonitor_AlarmTypeMax", resourceCulture);
            }
        }
        
        public static string AssetMonitor_AlarmTypeMean {
            get {
                return ResourceManager.GetString("AssetMonitor_AlarmTypeMean", resourceCulture);
            }
        }
        
        public static string AssetMonitor_AlarmTypeMin {
            get {
                return ResourceManager.GetString("AssetMonitor_AlarmTypeMin", resourceCulture);
            }
        }
        
        public static string AssetMonitor_AlarmTypeNone {
            get {
                return ResourceManager.GetString("AssetMonitor_AlarmTypeNone", resourceCulture);
            }
        }
        
        public static string AssetMonitor_AlarmTypeRoc {
            get {
                return ResourceManager.GetString("AssetMonitor_AlarmTypeRoc", resourceCulture);
            }
        }
        
        public static string AssetMonitor_AlarmTypeSystemError {
            get {
                return ResourceManager.GetString("AssetMonitor_AlarmTypeSystemError", resourceCulture);
            }
        }
        
        public static string AssetMonitor_AlarmTypeSystemWarning {
            get {
                return ResourceManager.GetString("AssetMonitor_AlarmTypeSystemWarning", resourceCulture);
            }
        }
        
        public static string AssetMonitor_AutoRetryPrompt {
            get {
                return ResourceManager.GetString("AssetMonitor_AutoRetryPrompt", resourceCulture);
            }
        }
        
        public static string AssetMonitor_CamerasHeader {
            get {
                return ResourceManager.GetString("AssetMonitor_CamerasHeader", resourceCulture);
            }
        }
        
        public static string AssetMonitor_ConfigureDBButton {
            get {
                return ResourceManager.GetString("AssetMonitor_ConfigureDBButton", resourceCulture);
            }
        }
        
        public static string AssetMonitor_DBStatusConfiguration {
            get {
                return ResourceManager.GetString("AssetMonitor_DBStatusConfiguration", resourceCulture);
            }
        }
        
        public static string AssetMonitor_DBStatusError {
            get {
                return ResourceManager.GetString("AssetMonitor_DBStatusError", resourceCulture);
            }
        }
        
        public static string AssetMonitor_DBStatusSuccess {
            get {
                return ResourceManager.GetString("AssetMonitor_DBStatusSuccess", resourceCulture);
            }
        }
        
        public static string AssetMonitor_EditGroupTitle {
            get {
                return ResourceManager.GetString("AssetMonitor_EditGroupTitle", resourceCulture);
            }
        }
        
        public static string AssetMonitor_GroupName {
            get {
                return ResourceManager.GetString("AssetMonitor_GroupName", resourceCulture);
            }
        }
        
        public static string AssetMonitor_LiveImageHeader {
            get {
                return ResourceManager.GetString("AssetMonitor_LiveImageHeader", resourceCulture);
            }
        }
        
        public static string AssetMonitor_LiveVideoCursorTemp {
            get {
                return ResourceManager.GetString("AssetMonitor_LiveVideoCursorTemp", resourceCulture);
            }
        }
        
        public static string AssetMonitor_LiveVideoMaxTemp {
            get {
                return ResourceManager.GetString("AssetMonitor_LiveVideoMaxTemp", resourceCulture);
            }
        }
        
        public static string AssetMonitor_ManageGroupsAdd {
            get {
                return ResourceManager.GetString("AssetMonitor_ManageGroupsAdd", resourceCulture);
            }
        }
        
        public static string AssetMonitor_ManageGroupsCamerasCol {
            get {
                return ResourceManager.GetString("AssetMonitor_ManageGroupsCamerasCol", resourceCulture);
            }
        }
        
        public static string AssetMonitor_ManageGroupsDown {
            get {
                return ResourceManager.GetString("AssetMonitor_ManageGroupsDown", resourceCulture);
            }
        }
        
        public static string AssetMonitor_ManageGroupsEdit {
            get {
                return ResourceManager.GetString("AssetMonitor_ManageGroupsEdit", resourceCulture);
            }
        }
        
        public static string AssetMonitor_ManageGroupsHeader {
            get {
                return ResourceManager.GetString("AssetMonitor_ManageGroupsHeader", resourceCulture);
            }
        }
        
        public static string AssetMonitor_ManageGroupsNameCol {
            get {
                return ResourceManager.GetString("AssetMonitor_ManageGroupsNameCol", resourceCulture);
            }
        }
        
        public static string AssetMonitor_ManageGroupsUp {
            get {
                return ResourceManager.GetString("AssetMonitor_ManageGroupsUp", resourceCulture);
            }
        }
        
        public static string AssetMonitor_NoGroupCameras {
            get {
                return ResourceManager.GetString("AssetMonitor_NoGroupCameras", resourceCulture);
            }
        }
        
        public static string AssetMonitor_NoGroupName {
            get {
                return ResourceManager.GetString("AssetMonitor_NoGroupName", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewAllFilter {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewAllFilter", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewBack {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewBack", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewCamera {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewCamera", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewChangeOrientation {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewChangeOrientation", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewDelete {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewDelete", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewEditTooltip {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewEditTooltip", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewHeader {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewHeader", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewImage {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewImage", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewImageFilter {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewImageFilter", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewMax {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewMax", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewMaxTemp {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewMaxTemp", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewShowLabels {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewShowLabels", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewSide {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewSide", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewText {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewText", resourceCulture);
            }
        }
        
        public static string AssetMonitor_OverviewTop {
            get {
                return ResourceManager.GetString("AssetMonitor_OverviewTop", resourceCulture);
            }
        }
        
        public static string AssetMonitor_RemoveGroupTooltip {
            get {
                return ResourceManager.GetString("AssetMonitor_RemoveGroupTooltip", resourceCulture);
            }
        }
        
        public static string AssetMonitor_RetryDBButton {
            get {
                return ResourceManager.GetString("AssetMonitor_RetryDBButton", resourceCulture);
            }
        }
        
        public static string AssetMonitor_SelectionControlAll {
            get {
                return ResourceManager.GetString("AssetMonitor_SelectionControlAll", resourceCulture);
            }
        }
        
        public static string AssetMonitor_SelectionControlCombineButton {
            get {
                return ResourceManager.GetString("AssetMonitor_SelectionControlCombineButton", resourceCulture);
            }
        }
        
        public static string AssetMonitor_System {
            get {
                return ResourceManager.GetString("AssetMonitor_System", resourceCulture);
            }
        }
        
        public static string AssetMonitor_TrendHeader {
            get {
                return ResourceManager.GetString("AssetMonitor_TrendHeader", resourceCulture);
            }
        }
        
        public static string AssetMonitor_ViewsAllTab {
            get {
                return ResourceManager.GetString("AssetMonitor_ViewsAllTab", resourceCulture);
            }
        }
        
        public static string Atprinter {
            get {
                return ResourceManager.GetString("Atprinter", resourceCulture);
            }
        }
        
        public static string AudioFiles_OpenFilter {
            get {
                return ResourceManager.GetString("AudioFiles_OpenFilter", resourceCulture);
            }
        }
        
        public static string Authentication {
            get {
                return ResourceManager.GetString("Authentication", resourceCulture);
            }
        }
        
        public static string Auto {
            get {
                return ResourceManager.GetString("Auto", resourceCulture);
            }
        }
        
        public static string Auto_Increment_Doesnt_Work {
            get {
                return ResourceManager.GetString("Auto_Increment_Doesnt_Work", resourceCulture);
            }
        }
        
        public static string AutoArchive {
            get {
                return ResourceManager.GetString("AutoArchive", resourceCulture);
            }
        }
        
        public static string AutoEmissivity {
            get {
                return ResourceManager.GetString("AutoEmissivity", resourceCulture);
            }
        }
        
        public static string AutoLogin {
            get {
                return ResourceManager.GetString("AutoLogin", resourceCulture);
            }
        }
        
        public static string AutoLoginUser {
            get {
                return ResourceManager.GetString("AutoLoginUser", resourceCulture);
            }
        }
        
        public static string Automatic {
            get {
                return ResourceManager.GetString("Automatic", resourceCulture);
            }
        }
        
        public static string AutoSaveImage {
            get {
                return ResourceManager.GetString("AutoSaveImage", resourceCulture);
            }
        }
        
        public static string AutoSet {
            get {
                return ResourceManager.GetString("AutoSet", resourceCulture);
            }
        }
        
        public static string Available_Data_Sources {
            get {
                return ResourceManager.GetString("Available_Data_Sources", resourceCulture);
            }
        }
        
        public static string Available_Inputs_Outputs {
            get {
                return ResourceManager.GetString("Available_Inputs_Outputs", resourceCulture);
            }
        }
        
        public static string AvailableControlTypes_CameraView {
            get {
                return ResourceManager.GetString("AvailableControlTypes_CameraView", resourceCulture);
            }
        }
        
        public static string AvailableControlTypes_DataGridView {
            get {
                return ResourceManager.GetString("AvailableControlTypes_DataGridView", resourceCulture);
            }
        }
        
        public static string AvailableControlTypes_GaugeView {
            get {
                return ResourceManager.GetString("AvailableControlTypes_GaugeView", resourceCulture);
            }
        }
        
        public static string AvailableControlTypes_SpotView {
            get {
                return ResourceManager.GetString("AvailableControlTypes_SpotView", resourceCulture);
            }
        }
        
        public static string AvailableControlTypes_TrendView {
            get {
                return ResourceManager.GetString("AvailableControlTypes_TrendView", resourceCulture);
            }
        }
        
        public static string AvailableControlTypes_UserDataView {
            get {
                return ResourceManager.GetString("AvailableControlTypes_UserDataView", resourceCulture);
            }
        }
        
        public static string AvailableData {
            get {
                return ResourceManager.GetString("AvailableData", resourceCulture);
            }
        }
        
        public static string AvailableTags {
            get {
                return ResourceManager.GetString("AvailableTags", resourceCulture);
            }
        }
        
        public static string AvailbaleViewTypes {
            get {
                return ResourceManager.GetString("AvailbaleViewTypes", resourceCulture);
            }
        }
        
        public static string Averager {
            get {
                return ResourceManager.GetString("Averager", resourceCulture);
            }
        }
        
        public static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        public static string Background {
            get {
                return ResourceManager.GetString("Background", resourceCulture);
            }
        }
        
        public static string BackgroundCorrection {
            get {
                return ResourceManager.GetString("BackgroundCorrection", resourceCulture);
            }
        }
        
        public static string BackgroundCorrectionModesEnum_Auto {
            get {
                return ResourceManager.GetString("BackgroundCorrectionModesEnum_Auto", resourceCulture);
            }
        }
        
        public static string BackgroundCorrectionModesEnum_Manual {
            get {
                return ResourceManager.GetString("BackgroundCorrectionModesEnum_Manual", resourceCulture);
            }
        }
        
        public static string BackgroundTemperature {
            get {
                return ResourceManager.GetString("BackgroundTemperature", resourceCulture);
            }
        }
        
        public static string BackgroundTemperatureMode {
            get {
                return ResourceManager.GetString("BackgroundTemperatureMode", resourceCulture);
            }
        }
        
        public static string BackgroundTemperatureModeEnum_CameraTemperature {
            get {
                return ResourceManager.GetString("BackgroundTemperatureModeEnum_CameraTemperature", resourceCulture);
            }
        }
        
        public static string BackgroundTemperatureModeEnum_Remote {
            get {
                return ResourceManager.GetString("BackgroundTemperatureModeEnum_Remote", resourceCulture);
            }
        }
        
        public static string BarrelDistortion {
            get {
                return ResourceManager.GetString("BarrelDistortion", resourceCulture);
            }
        }
        
        public static string BasicMode {
            get {
                return ResourceManager.GetString("BasicMode", resourceCulture);
            }
        }
        
        public static string BatchControl_AnalysisTooltip {
            get {
                return ResourceManager.GetString("BatchControl_AnalysisTooltip", resourceCulture);
            }
        }
        
        public static string BatchTable_LWallTitle {
            get {
                return ResourceManager.GetString("BatchTable_LWallTitle", resourceCulture);
            }
        }
        
        public static string BatchTable_RWallTitle {
            get {
                return ResourceManager.GetString("BatchTable_RWallTitle", resourceCulture);
            }
        }
        
        public static string BatchTable_ShowTitles {
            get {
                return ResourceManager.GetString("BatchTable_ShowTitles", resourceCulture);
            }
        }
        
        public static string BatchTable_ShowTotals {
            get {
                return ResourceManager.GetString("BatchTable_ShowTotals", resourceCulture);
            }
        }
        
        public static string BatchTable_Title {
            get {
                return ResourceManager.GetString("BatchTable_Title", resourceCulture);
            }
        }
        
        public static string BatchTable_Total {
            get {
                return ResourceManager.GetString("BatchTable_Total", resourceCulture);
            }
        }
        
        public static string BGTemp {
            get {
                return ResourceManager.GetString("BGTemp", resourceCulture);
            }
        }
        
        public static string Boolean {
            get {
                return ResourceManager.GetString("Boolean", resourceCulture);
            }
        }
        
        public static string BoundTags {
            get {
                return ResourceManager.GetString("BoundTags", resourceCulture);
            }
        }
        
        public static string Browse {
            get {
                return ResourceManager.GetString("Browse", resourceCulture);
            }
        }
        
        public static string Browse_Recordings {
            get {
                return ResourceManager.GetString("Browse_Recordings", resourceCulture);
            }
        }
        
        public static string BrowseDevices_ConnectedStatus {
            get {
                return ResourceManager.GetString("BrowseDevices_ConnectedStatus", resourceCulture);
            }
        }
        
        public static string BrowseDevices_ConnectingStatus {
            get {
                return ResourceManager.GetString("BrowseDevices_ConnectingStatus", resourceCulture);
            }
        }
        
        public static string BrowseDevices_DisabledStatus {
            get {
                return ResourceManager.GetString("BrowseDevices_DisabledStatus", resourceCulture);
            }
        }
        
        public static string BrowseDevices_DisconnectedStatus {
            get {
                return ResourceManager.GetString("BrowseDevices_DisconnectedStatus", resourceCulture);
            }
        }
        
        public static string BrowseNetwork {
            get {
                return ResourceManager.GetString("BrowseNetwork", resourceCulture);
            }
        }
        
        public static string BrowseTagsControl_DataField {
            get {
                return ResourceManager.GetString("BrowseTagsControl_DataField", resourceCulture);
            }
        }
        
        public static string BrowseTagsControl_DeviceName {
            get {
                return ResourceManager.GetString("BrowseTagsControl_DeviceName", resourceCulture);
            }
        }
        
        public static string BrowseTagsControl_Pairing {
            get {
                return ResourceManager.GetString("BrowseTagsControl_Pairing", resourceCulture);
            }
        }
        
        public static string BrowseWindow_CloseButton {
            get {
                return ResourceManager.GetString("BrowseWindow_CloseButton", resourceCulture);
            }
        }
        
        public static string Browsing {
            get {
                return ResourceManager.GetString("Browsing", resourceCulture);
            }
        }
        
        public static string Calculated_Image_Settings_Header {
            get {
                return ResourceManager.GetString("Calculated_Image_Settings_Header", resourceCulture);
            }
        }
        
        public static string Calculated_Image_View_Not_Exist {
            get {
                return ResourceManager.GetString("Calculated_Image_View_Not_Exist", resourceCulture);
            }
        }
        
        public static string CalculatedImageError {
            get {
                return ResourceManager.GetString("CalculatedImageError", resourceCulture);
            }
        }
        
        public static string Calculation_Method {
            get {
                return ResourceManager.GetString("Calculation_Method", resourceCulture);
            }
        }
        
        public static string Calibration {
            get {
                return ResourceManager.GetString("Calibration", resourceCulture);
            }
        }
        
        public static string Calibration_Reminder {
            get {
                return ResourceManager.GetString("Calibration_Reminder", resourceCulture);
            }
        }
        
        public static string Calibration_Reminder_Period {
            get {
                return ResourceManager.GetString("Calibration_Reminder_Period", resourceCulture);
            }
        }
        
        public static string Calibration_Reminder_Unit {
            get {
                return ResourceManager.GetString("Calibration_Reminder_Unit", resourceCulture);
            }
        }
        
        public static string CalibrationDate {
            get {
                return ResourceManager.GetString("CalibrationDate", resourceCulture);
            }
        }
        
        public static string CalibrationDateDue {
            get {
                return ResourceManager.GetString("CalibrationDateDue", resourceCulture);
            }
        }
        
        public static string CalibrationEnum_FieldCalibration {
            get {
                return ResourceManager.GetString("CalibrationEnum_FieldCalibration", resourceCulture);
            }
        }
        
        public static string CalibrationEnum_LaboratoryCalibration {
            get {
                return ResourceManager.GetString("CalibrationEnum_LaboratoryCalibration", resourceCulture);
            }
        }
        
        public static string CalibrationErrorString1 {
            get {
                return ResourceManager.GetString("CalibrationErrorString1", resourceCulture);
            }
        }
        
        public static string CalibrationErrorString2 {
            get {
                return ResourceManager.GetString("CalibrationErrorString2", resourceCulture);
            }
        }
        
        public static string CalibrationLabel {
            get {
                return ResourceManager.GetString("CalibrationLabel", resourceCulture);
            }
        }
        
        public static string CalibrationMessage20Minutes {
            get {
                return ResourceManager.GetString("CalibrationMessage20Minutes", resourceCulture);
            }
        }
        
        public static string CalibrationTemperatures {
            get {
                return ResourceManager.GetString("CalibrationTemperatures", resourceCulture);
            }
        }
        
        public static string CalibrationWillBeAvailableIn {
            get {
                return ResourceManager.GetString("CalibrationWillBeAvailableIn", resourceCulture);
            }
        }
        
        public static string CalLabel1 {
            get {
                return ResourceManager.GetString("CalLabel1", resourceCulture);
            }
        }
        
        public static string CalLabel2 {
            get {
                return ResourceManager.GetString("CalLabel2", resourceCulture);
            }
        }
        
        public static string Camera {
            get {
                return ResourceManager.GetString("Camera", resourceCulture);
            }
        }
        
        public static string Camera_FrameCorrectionHeader {
            get {
                return ResourceManager.GetString("Camera_FrameCorrectionHeader", resourceCulture);
            }
        }
        
        public static string Camera_OverRangeTemperature {
            get {
                return ResourceManager.GetString("Camera_OverRangeTemperature", resourceCulture);
            }
        }
        
        public static string Camera_Rectangle {
            get {
                return ResourceManager.GetString("Camera_Rectangle", resourceCulture);
            }
        }
        
        public static string Camera_TempsAbove {
            get {
                return ResourceManager.GetString("Camera_TempsAbove", resourceCulture);
            }
        }
        
        public static string Camera_TempsBelow {
            get {
                return ResourceManager.GetString("Camera_TempsBelow", resourceCulture);
            }
        }
        
        public static string Camera_UnderRangeTemperature {
            get {
                return ResourceManager.GetString("Camera_UnderRangeTemperature", resourceCulture);
            }
        }
        
        public static string Cameras_ARC {
            get {
                return ResourceManager.GetString("Cameras_ARC", resourceCulture);
            }
        }
        
        public static string Cameras_ARCBorescope {
            get {
                return ResourceManager.GetString("Cameras_ARCBorescope", resourceCulture);
            }
        }
        
        public static string Cameras_NIR {
            get {
                return ResourceManager.GetString("Cameras_NIR", resourceCulture);
            }
        }
        
        public static string CameraSettings {
            get {
                return ResourceManager.GetString("CameraSettings", resourceCulture);
            }
        }
        
        public static string CameraSettings_IOConfig {
            get {
                return ResourceManager.GetString("CameraSettings_IOConfig", resourceCulture);
            }
        }
        
        public static string CameraSettings_RocTimePeriod {
            get {
                return ResourceManager.GetString("CameraSettings_RocTimePeriod", resourceCulture);
            }
        }
        
        public static string CameraSettings_WindowTransmissionFactor {
            get {
                return ResourceManager.GetString("CameraSettings_WindowTransmissionFactor", resourceCulture);
            }
        }
        
        public static string CameraSettingsWindow {
            get {
                return ResourceManager.GetString("CameraSettingsWindow", resourceCulture);
            }
        }
        
        public static string CameraTemperature {
            get {
                return ResourceManager.GetString("CameraTemperature", resourceCulture);
            }
        }
        
        public static string CameraType {
            get {
                return ResourceManager.GetString("CameraType", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string Cancel_Button {
            get {
                return ResourceManager.GetString("Cancel_Button", resourceCulture);
            }
        }
        
        public static string CancelAutoLogin {
            get {
                return ResourceManager.GetString("CancelAutoLogin", resourceCulture);
            }
        }
        
        public static string Cant_add_because {
            get {
                return ResourceManager.GetString("Cant_add_because", resourceCulture);
            }
        }
        
        public static string Capture_Reference_Image {
            get {
                return ResourceManager.GetString("Capture_Reference_Image", resourceCulture);
            }
        }
        
        public static string CapturedFrameRate {
            get {
                return ResourceManager.GetString("CapturedFrameRate", resourceCulture);
            }
        }
        
        public static string Category {
            get {
                return ResourceManager.GetString("Category", resourceCulture);
            }
        }
        
        public static string Change_Default_Filename {
            get {
                return ResourceManager.GetString("Change_Default_Filename", resourceCulture);
            }
        }
        
        public static string ChangeLanguage_Title {
            get {
                return ResourceManager.GetString("ChangeLanguage_Title", resourceCulture);
            }
        }
        
        public static string ChangePassword {
            get {
                return ResourceManager.GetString("ChangePassword", resourceCulture);
            }
        }
        
        public static string Clear {
            get {
                return ResourceManager.GetString("Clear", resourceCulture);
            }
        }
        
        public static string ClearLogs {
            get {
                return ResourceManager.GetString("ClearLogs", resourceCulture);
            }
        }
        
        public static string Client {
            get {
                return ResourceManager.GetString("Client", resourceCulture);
            }
        }
        
        public static string ClientMode {
            get {
                return ResourceManager.GetString("ClientMode", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string Close_Button {
            get {
                return ResourceManager.GetString("Close_Button", resourceCulture);
            }
        }
        
        public static string CloseRecordingButton {
            get {
                return ResourceManager.GetString("CloseRecordingButton", resourceCulture);
            }
        }
        
        public static string CMDInReset {
            get {
                return ResourceManager.GetString("CMDInReset", resourceCulture);
            }
        }
        
        public static string Color {
            get {
                return ResourceManager.GetString("Color", resourceCulture);
            }
        }
        
        public static string Colour {
            get {
                return ResourceManager.GetString("Colour", resourceCulture);
            }
        }
        
        public static string Command_WaterMark {
            get {
                return ResourceManager.GetString("Command_WaterMark", resourceCulture);
            }
        }
        
        public static string CommandIn {
            get {
                return ResourceManager.GetString("CommandIn", resourceCulture);
            }
        }
        
        public static string CommandInEnum_LED {
            get {
                return ResourceManager.GetString("CommandInEnum_LED", resourceCulture);
            }
        }
        
        public static string CommandInEnum_MaBackground {
            get {
                return ResourceManager.GetString("CommandInEnum_MaBackground", resourceCulture);
            }
        }
        
        public static string CommandInEnum_MaEmissivity {
            get {
                return ResourceManager.GetString("CommandInEnum_MaEmissivity", resourceCulture);
            }
        }
        
        public static string CommandInEnum_MaNonGrayness {
            get {
                return ResourceManager.GetString("CommandInEnum_MaNonGrayness", resourceCulture);
            }
        }
        
        public static string CommandInEnum_NotUsed {
            get {
                return ResourceManager.GetString("CommandInEnum_NotUsed", resourceCulture);
            }
        }
        
        public static string CommandInEnum_ResetPeakPicker {
            get {
                return ResourceManager.GetString("CommandInEnum_ResetPeakPicker", resourceCulture);
            }
        }
        
        public static string CommandInEnum_SampleAndHold {
            get {
                return ResourceManager.GetString("CommandInEnum_SampleAndHold", resourceCulture);
            }
        }
        
        public static string CommandInEnum_Scan {
            get {
                return ResourceManager.GetString("CommandInEnum_Scan", resourceCulture);
            }
        }
        
        public static string CommandInHigh {
            get {
                return ResourceManager.GetString("CommandInHigh", resourceCulture);
            }
        }
        
        public static string CommandInLow {
            get {
                return ResourceManager.GetString("CommandInLow", resourceCulture);
            }
        }
        
        public static string CommandOut {
            get {
                return ResourceManager.GetString("CommandOut", resourceCulture);
            }
        }
        
        public static string CommandOutEnum_Alarms {
            get {
                return ResourceManager.GetString("CommandOutEnum_Alarms", resourceCulture);
            }
        }
        
        public static string CommandOutEnum_MaEmissivity1 {
            get {
                return ResourceManager.GetString("CommandOutEnum_MaEmissivity1", resourceCulture);
            }
        }
        
        public static string CommandOutEnum_MaEmissivity2 {
            get {
                return ResourceManager.GetString("CommandOutEnum_MaEmissivity2", resourceCulture);
            }
        }
        
        public static string CommandOutEnum_MaSignalPercentage {
            get {
                return ResourceManager.GetString("CommandOutEnum_MaSignalPercentage", resourceCulture);
            }
        }
        
        public static string CommandOutEnum_MaT1 {
            get {
                return ResourceManager.GetString("CommandOutEnum_MaT1", resourceCulture);
            }
        }
        
        public static string CommandOutEnum_MaT2 {
            get {
                return ResourceManager.GetString("CommandOutEnum_MaT2", resourceCulture);
            }
        }
        
        public static string CommandOutEnum_MaTInstrument {
            get {
                return ResourceManager.GetString("CommandOutEnum_MaTInstrument", resourceCulture);
            }
        }
        
        public static string CommandOutEnum_Scan {
            get {
                return ResourceManager.GetString("CommandOutEnum_Scan", resourceCulture);
            }
        }
        
        public static string CommandOutEnum_Watchdog {
            get {
                return ResourceManager.GetString("CommandOutEnum_Watchdog", resourceCulture);
            }
        }
        
        public static string CommandOutHigh {
            get {
                return ResourceManager.GetString("CommandOutHigh", resourceCulture);
            }
        }
        
        public static string CommandOutLow {
            get {
                return ResourceManager.GetString("CommandOutLow", resourceCulture);
            }
        }
        
        public static string CommandResponseWaterMark {
            get {
                return ResourceManager.GetString("CommandResponseWaterMark", resourceCulture);
            }
        }
        
        public static string CommandWaterMark {
            get {
                return ResourceManager.GetString("CommandWaterMark", resourceCulture);
            }
        }
        
        public static string CompanyCode {
            get {
                return ResourceManager.GetString("CompanyCode", resourceCulture);
            }
        }
        
        public static string Computer {
            get {
                return ResourceManager.GetString("Computer", resourceCulture);
            }
        }
        
        public static string ComputerConfiguration {
            get {
                return ResourceManager.GetString("ComputerConfiguration", resourceCulture);
            }
        }
        
        public static string ComputerConfigurationWindow {
            get {
                return ResourceManager.GetString("ComputerConfigurationWindow", resourceCulture);
            }
        }
        
        public static string Condition {
            get {
                return ResourceManager.GetString("Condition", resourceCulture);
            }
        }
        
        public static string Conditions {
            get {
                return ResourceManager.GetString("Conditions", resourceCulture);
            }
        }
        
        public static string ConfigurableTrigger {
            get {
                return ResourceManager.GetString("ConfigurableTrigger", resourceCulture);
            }
        }
        
        public static string Configuration {
            get {
                return ResourceManager.GetString("Configuration", resourceCulture);
            }
        }
        
        public static string ConfigurationWillBeReset {
            get {
                return ResourceManager.GetString("ConfigurationWillBeReset", resourceCulture);
            }
        }
        
        public static string Configured_Drive_Doesnot_Exist {
            get {
                return ResourceManager.GetString("Configured_Drive_Doesnot_Exist", resourceCulture);
            }
        }
        
        public static string ConfiguredIPAddress {
            get {
                return ResourceManager.GetString("ConfiguredIPAddress", resourceCulture);
            }
        }
        
        public static string ConfiguredViews {
            get {
                return ResourceManager.GetString("ConfiguredViews", resourceCulture);
            }
        }
        
        public static string ConfigureModulesControl_Add {
            get {
                return ResourceManager.GetString("ConfigureModulesControl_Add", resourceCulture);
            }
        }
        
        public static string ConfigureModulesControl_AnalogRangeHeader {
            get {
                return ResourceManager.GetString("ConfigureModulesControl_AnalogRangeHeader", resourceCulture);
            }
        }
        
        public static string ConfigureModulesControl_DOStateHeader {
            get {
                return ResourceManager.GetString("ConfigureModulesControl_DOStateHeader", resourceCulture);
            }
        }
        
        public static string ConfigureModulesControl_EnabledHeader {
            get {
                return ResourceManager.GetString("ConfigureModulesControl_EnabledHeader", resourceCulture);
            }
        }
        
        public static string ConfigureModulesControl_IPAddressHeader {
            get {
                return ResourceManager.GetString("ConfigureModulesControl_IPAddressHeader", resourceCulture);
            }
        }
        
        public static string ConfigureModulesControl_StatusHeader {
            get {
                return ResourceManager.GetString("ConfigureModulesControl_StatusHeader", resourceCulture);
            }
        }
        
        public static string ConfigureModulesControl_TypeHeader {
            get {
                return ResourceManager.GetString("ConfigureModulesControl_TypeHeader", resourceCulture);
            }
        }
        
        public static string ConfigureModulesWindow_Header {
            get {
                return ResourceManager.GetString("ConfigureModulesWindow_Header", resourceCulture);
            }
        }
        
        public static string ConfigurePairsControl_DataSource {
            get {
                return ResourceManager.GetString("ConfigurePairsControl_DataSource", resourceCulture);
            }
        }
    }
}
