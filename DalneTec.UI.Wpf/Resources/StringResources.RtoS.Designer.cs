namespace DalneTec.UI.Wpf.Resources {
    public partial class StringResources {

        public static string ROIFunction_StripCoil_Offset {
            get {
                return ResourceManager.GetString("ROIFunction_StripCoil_Offset", resourceCulture);
            }
        }
        
        public static string ROIFunction_StripCoil_ReverseWedgeLine {
            get {
                return ResourceManager.GetString("ROIFunction_StripCoil_ReverseWedgeLine", resourceCulture);
            }
        }

        public static string ROIFunction_StripCoil_RoiDisplayColor {
            get {
                return ResourceManager.GetString("ROIFunction_StripCoil_RoiDisplayColor", resourceCulture);
            }
        }
        
        public static string ROIFunction_StripCoil_RoiDisplayColor_Tooltip {
            get {
                return ResourceManager.GetString("ROIFunction_StripCoil_RoiDisplayColor_Tooltip", resourceCulture);
            }
        }

        public static string ROIFunction_StripCoil_TargetROI {
            get {
                return ResourceManager.GetString("ROIFunction_StripCoil_TargetROI", resourceCulture);
            }
        }
        
        public static string ROIFunction_StripCoil_Threshold {
            get {
                return ResourceManager.GetString("ROIFunction_StripCoil_Threshold", resourceCulture);
            }
        }
        
        public static string ROIFunction_StripCoil_ToolTip {
            get {
                return ResourceManager.GetString("ROIFunction_StripCoil_ToolTip", resourceCulture);
            }
        }

        public static string ROIFunction_StripCoil_TrailingEdge {
            get {
                return ResourceManager.GetString("ROIFunction_StripCoil_TrailingEdge", resourceCulture);
            }
        }

        public static string ROIFunction_TargeROI_Validation {
            get {
                return ResourceManager.GetString("ROIFunction_TargeROI_Validation", resourceCulture);
            }
        }
        
        public static string ROIFunction_Tracking {
            get {
                return ResourceManager.GetString("ROIFunction_Tracking", resourceCulture);
            }
        }

        public static string ROIFunction_Wedge {
            get {
                return ResourceManager.GetString("ROIFunction_Wedge", resourceCulture);
            }
        }
        
        public static string ROIFunction_Wedge_type_already_exist {
            get {
                return ResourceManager.GetString("ROIFunction_Wedge_type_already_exist", resourceCulture);
            }
        }
        
        public static string ROIFunction_Wedge_type_already_exist_for_device {
            get {
                return ResourceManager.GetString("ROIFunction_Wedge_type_already_exist_for_device", resourceCulture);
            }
        }
        
        public static string ROIFunctionConfig_Header {
            get {
                return ResourceManager.GetString("ROIFunctionConfig_Header", resourceCulture);
            }
        }
        
        public static string ROIFunctionConfig_ItemDevice {
            get {
                return ResourceManager.GetString("ROIFunctionConfig_ItemDevice", resourceCulture);
            }
        }

        public static string ROIFunctionConfig_ItemName {
            get {
                return ResourceManager.GetString("ROIFunctionConfig_ItemName", resourceCulture);
            }
        }
        
        public static string ROIFunctionConfig_Items_Header {
            get {
                return ResourceManager.GetString("ROIFunctionConfig_Items_Header", resourceCulture);
            }
        }
        
        public static string ROIFunctionConfig_ItemType {
            get {
                return ResourceManager.GetString("ROIFunctionConfig_ItemType", resourceCulture);
            }
        }

        public static string RoiGraphSource_RoiLimit {
            get {
                return ResourceManager.GetString("RoiGraphSource_RoiLimit", resourceCulture);
            }
        }
        
        public static string RoiGroup_GroupWithSameNameError {
            get {
                return ResourceManager.GetString("RoiGroup_GroupWithSameNameError", resourceCulture);
            }
        }
        
        public static string RoiGroup_PleaseEnterName {
            get {
                return ResourceManager.GetString("RoiGroup_PleaseEnterName", resourceCulture);
            }
        }
        
        public static string RoiGroup_SelectAtLeastOneRoi {
            get {
                return ResourceManager.GetString("RoiGroup_SelectAtLeastOneRoi", resourceCulture);
            }
        }
        
        public static string RoiLabel_Alarm_Icon {
            get {
                return ResourceManager.GetString("RoiLabel_Alarm_Icon", resourceCulture);
            }
        }

        public static string RoiLabel_Angle {
            get {
                return ResourceManager.GetString("RoiLabel_Angle", resourceCulture);
            }
        }

        public static string RoiLabel_Font_Size {
            get {
                return ResourceManager.GetString("RoiLabel_Font_Size", resourceCulture);
            }
        }

        public static string RoiProperties1 {
            get {
                return ResourceManager.GetString("RoiProperties1", resourceCulture);
            }
        }

        public static string RoiProperties2 {
            get {
                return ResourceManager.GetString("RoiProperties2", resourceCulture);
            }
        }
        
        public static string RoiSettings_AdvancedHeader {
            get {
                return ResourceManager.GetString("RoiSettings_AdvancedHeader", resourceCulture);
            }
        }
        
        public static string RoiSettings_AlarmsHeader {
            get {
                return ResourceManager.GetString("RoiSettings_AlarmsHeader", resourceCulture);
            }
        }
        
        public static string RoiSettings_BackTempColHeader {
            get {
                return ResourceManager.GetString("RoiSettings_BackTempColHeader", resourceCulture);
            }
        }
        
        public static string RoiSettings_Cyclic_Reference_Validation_Error {
            get {
                return ResourceManager.GetString("RoiSettings_Cyclic_Reference_Validation_Error", resourceCulture);
            }
        }
        
        public static string RoiSettings_DisplayHeader {
            get {
                return ResourceManager.GetString("RoiSettings_DisplayHeader", resourceCulture);
            }
        }
        
        public static string RoiSettings_EmissivityColHeader {
            get {
                return ResourceManager.GetString("RoiSettings_EmissivityColHeader", resourceCulture);
            }
        }
        
        public static string RoiSettings_GeneralHeader {
            get {
                return ResourceManager.GetString("RoiSettings_GeneralHeader", resourceCulture);
            }
        }
        
        public static string RoiSettings_HideRois {
            get {
                return ResourceManager.GetString("RoiSettings_HideRois", resourceCulture);
            }
        }

        public static string RoiSettings_HighLimitColHeader {
            get {
                return ResourceManager.GetString("RoiSettings_HighLimitColHeader", resourceCulture);
            }
        }

        public static string RoiSettings_IOPair_Validation_Background_Warning {
            get {
                return ResourceManager.GetString("RoiSettings_IOPair_Validation_Background_Warning", resourceCulture);
            }
        }

        public static string RoiSettings_IOPair_Validation_Background_Warning1 {
            get {
                return ResourceManager.GetString("RoiSettings_IOPair_Validation_Background_Warning1", resourceCulture);
            }
        }

        public static string RoiSettings_IOPair_Validation_Emissivity_Warning {
            get {
                return ResourceManager.GetString("RoiSettings_IOPair_Validation_Emissivity_Warning", resourceCulture);
            }
        }

        public static string RoiSettings_IOPair_Validation_Emissivity_Warning1 {
            get {
                return ResourceManager.GetString("RoiSettings_IOPair_Validation_Emissivity_Warning1", resourceCulture);
            }
        }

        public static string RoiSettings_IOPair_Validation_Emissivity_Warning2 {
            get {
                return ResourceManager.GetString("RoiSettings_IOPair_Validation_Emissivity_Warning2", resourceCulture);
            }
        }

        public static string RoiSettings_LimitThresholdHeader {
            get {
                return ResourceManager.GetString("RoiSettings_LimitThresholdHeader", resourceCulture);
            }
        }
        
        public static string RoiSettings_LowLimitColHeader {
            get {
                return ResourceManager.GetString("RoiSettings_LowLimitColHeader", resourceCulture);
            }
        }
        
        public static string ROISettings_PercentageROIThresholdColHeader {
            get {
                return ResourceManager.GetString("ROISettings_PercentageROIThresholdColHeader", resourceCulture);
            }
        }
        
        public static string RoiSettings_Reference_Validation_Null_Check {
            get {
                return ResourceManager.GetString("RoiSettings_Reference_Validation_Null_Check", resourceCulture);
            }
        }
        
        public static string RoiSettings_Reference_Validation_Null_Check1 {
            get {
                return ResourceManager.GetString("RoiSettings_Reference_Validation_Null_Check1", resourceCulture);
            }
        }

        public static string RoiSettings_ReferenceRoi {
            get {
                return ResourceManager.GetString("RoiSettings_ReferenceRoi", resourceCulture);
            }
        }
        
        public static string RoiSettings_ReferenceTag {
            get {
                return ResourceManager.GetString("RoiSettings_ReferenceTag", resourceCulture);
            }
        }
        
        public static string ROISettings_ROCTimePeriod {
            get {
                return ResourceManager.GetString("ROISettings_ROCTimePeriod", resourceCulture);
            }
        }
        
        public static string ROISettings_ROCTitle {
            get {
                return ResourceManager.GetString("ROISettings_ROCTitle", resourceCulture);
            }
        }
        
        public static string RoiSettings_RoiColHeader {
            get {
                return ResourceManager.GetString("RoiSettings_RoiColHeader", resourceCulture);
            }
        }
        
        public static string RoiSettings_RoiDisplayName {
            get {
                return ResourceManager.GetString("RoiSettings_RoiDisplayName", resourceCulture);
            }
        }
        
        public static string RoiSettings_RoiLabelType {
            get {
                return ResourceManager.GetString("RoiSettings_RoiLabelType", resourceCulture);
            }
        }
        
        public static string RoiSettings_ShowMinMaxTemperature {
            get {
                return ResourceManager.GetString("RoiSettings_ShowMinMaxTemperature", resourceCulture);
            }
        }
        
        public static string RoiSettings_ShowTemperature {
            get {
                return ResourceManager.GetString("RoiSettings_ShowTemperature", resourceCulture);
            }
        }
        
        public static string RoiSettings_ShowWarning {
            get {
                return ResourceManager.GetString("RoiSettings_ShowWarning", resourceCulture);
            }
        }
        
        public static string ROISettings_Thresholds_Validation_Error {
            get {
                return ResourceManager.GetString("ROISettings_Thresholds_Validation_Error", resourceCulture);
            }
        }
        
        public static string RoiSettings_Title {
            get {
                return ResourceManager.GetString("RoiSettings_Title", resourceCulture);
            }
        }
        
        public static string ROISettings_UserDefinedConfig_Browse {
            get {
                return ResourceManager.GetString("ROISettings_UserDefinedConfig_Browse", resourceCulture);
            }
        }
        
        public static string ROISettings_UserDefinedConfig_Clear {
            get {
                return ResourceManager.GetString("ROISettings_UserDefinedConfig_Clear", resourceCulture);
            }
        }
        
        public static string ROISettings_UserDefinedConfig_Number {
            get {
                return ResourceManager.GetString("ROISettings_UserDefinedConfig_Number", resourceCulture);
            }
        }
        
        public static string ROISettings_UserDefinedConfig_Path {
            get {
                return ResourceManager.GetString("ROISettings_UserDefinedConfig_Path", resourceCulture);
            }
        }
        
        public static string ROISettings_UserDefinedConfigTitle {
            get {
                return ResourceManager.GetString("ROISettings_UserDefinedConfigTitle", resourceCulture);
            }
        }

        public static string RoiSettings_Validation_DisplayName {
            get {
                return ResourceManager.GetString("RoiSettings_Validation_DisplayName", resourceCulture);
            }
        }

        public static string RoiSettings_Validation_Error {
            get {
                return ResourceManager.GetString("RoiSettings_Validation_Error", resourceCulture);
            }
        }
        
        public static string Rotate {
            get {
                return ResourceManager.GetString("Rotate", resourceCulture);
            }
        }
        
        public static string Rotation {
            get {
                return ResourceManager.GetString("Rotation", resourceCulture);
            }
        }

        public static string Rtmp_Header {
            get {
                return ResourceManager.GetString("Rtmp_Header", resourceCulture);
            }
        }
        
        public static string Rtsp_CustomPort {
            get {
                return ResourceManager.GetString("Rtsp_CustomPort", resourceCulture);
            }
        }

        public static string Rtsp_DefaultPort {
            get {
                return ResourceManager.GetString("Rtsp_DefaultPort", resourceCulture);
            }
        }

        public static string Rtsp_Header {
            get {
                return ResourceManager.GetString("Rtsp_Header", resourceCulture);
            }
        }

        public static string Rtsp_PortConfiguration {
            get {
                return ResourceManager.GetString("Rtsp_PortConfiguration", resourceCulture);
            }
        }

        public static string Rtsp_PortSelection {
            get {
                return ResourceManager.GetString("Rtsp_PortSelection", resourceCulture);
            }
        }

        public static string ru_RU {
            get {
                return ResourceManager.GetString("ru_RU", resourceCulture);
            }
        }

        public static string S100 {
            get {
                return ResourceManager.GetString("S100", resourceCulture);
            }
        }
        
        public static string S1000 {
            get {
                return ResourceManager.GetString("S1000", resourceCulture);
            }
        }
        
        public static string S500 {
            get {
                return ResourceManager.GetString("S500", resourceCulture);
            }
        }

        public static string SampleOffset {
            get {
                return ResourceManager.GetString("SampleOffset", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string Save_Slag_Settings_To_File {
            get {
                return ResourceManager.GetString("Save_Slag_Settings_To_File", resourceCulture);
            }
        }
        
        public static string Save_To_Database {
            get {
                return ResourceManager.GetString("Save_To_Database", resourceCulture);
            }
        }

        public static string SaveAll {
            get {
                return ResourceManager.GetString("SaveAll", resourceCulture);
            }
        }

        public static string SaveAndExit {
            get {
                return ResourceManager.GetString("SaveAndExit", resourceCulture);
            }
        }
        
        public static string SaveAs {
            get {
                return ResourceManager.GetString("SaveAs", resourceCulture);
            }
        }
        
        public static string Saved_Setting_String {
            get {
                return ResourceManager.GetString("Saved_Setting_String", resourceCulture);
            }
        }
        
        public static string SaveDefaultUILayout {
            get {
                return ResourceManager.GetString("SaveDefaultUILayout", resourceCulture);
            }
        }

        public static string SaveDeviceConfiguration {
            get {
                return ResourceManager.GetString("SaveDeviceConfiguration", resourceCulture);
            }
        }
        
        public static string SavedImageSuccessfully {
            get {
                return ResourceManager.GetString("SavedImageSuccessfully", resourceCulture);
            }
        }
        
        public static string SavedSuccessfully {
            get {
                return ResourceManager.GetString("SavedSuccessfully", resourceCulture);
            }
        }
        
        public static string SaveFrame_BitmapFilter {
            get {
                return ResourceManager.GetString("SaveFrame_BitmapFilter", resourceCulture);
            }
        }

        public static string SaveFrame_CSVFilter {
            get {
                return ResourceManager.GetString("SaveFrame_CSVFilter", resourceCulture);
            }
        }

        public static string SaveFrame_IMGXFilter {
            get {
                return ResourceManager.GetString("SaveFrame_IMGXFilter", resourceCulture);
            }
        }

        public static string SaveFrame_JPGFilter {
            get {
                return ResourceManager.GetString("SaveFrame_JPGFilter", resourceCulture);
            }
        }
        
        public static string SaveFrame_PNGFilter {
            get {
                return ResourceManager.GetString("SaveFrame_PNGFilter", resourceCulture);
            }
        }

        public static string SaveImage {
            get {
                return ResourceManager.GetString("SaveImage", resourceCulture);
            }
        }

        public static string SaveImageConfirmation {
            get {
                return ResourceManager.GetString("SaveImageConfirmation", resourceCulture);
            }
        }
        
        public static string SaveKeyCode {
            get {
                return ResourceManager.GetString("SaveKeyCode", resourceCulture);
            }
        }
        
        public static string SaveLayoutConfiguration {
            get {
                return ResourceManager.GetString("SaveLayoutConfiguration", resourceCulture);
            }
        }
        
        public static string SaveLicenseInformation {
            get {
                return ResourceManager.GetString("SaveLicenseInformation", resourceCulture);
            }
        }

        public static string SaveLicenseRequestFileTitle {
            get {
                return ResourceManager.GetString("SaveLicenseRequestFileTitle", resourceCulture);
            }
        }
        
        public static string SaveLocation {
            get {
                return ResourceManager.GetString("SaveLocation", resourceCulture);
            }
        }
        
        public static string SavePartialErfx {
            get {
                return ResourceManager.GetString("SavePartialErfx", resourceCulture);
            }
        }
        
        public static string SaveQuery {
            get {
                return ResourceManager.GetString("SaveQuery", resourceCulture);
            }
        }
        
        public static string SaveRecordingAs {
            get {
                return ResourceManager.GetString("SaveRecordingAs", resourceCulture);
            }
        }
        
        public static string SaveResults {
            get {
                return ResourceManager.GetString("SaveResults", resourceCulture);
            }
        }
        
        public static string SaveROIconfig {
            get {
                return ResourceManager.GetString("SaveROIconfig", resourceCulture);
            }
        }
        
        public static string SaveTooltip {
            get {
                return ResourceManager.GetString("SaveTooltip", resourceCulture);
            }
        }
        
        public static string SaveUILayout {
            get {
                return ResourceManager.GetString("SaveUILayout", resourceCulture);
            }
        }

        public static string Saving {
            get {
                return ResourceManager.GetString("Saving", resourceCulture);
            }
        }

        public static string SavingTablesXMLtoCSVSuccessful {
            get {
                return ResourceManager.GetString("SavingTablesXMLtoCSVSuccessful", resourceCulture);
            }
        }

        public static string ScanLine {
            get {
                return ResourceManager.GetString("ScanLine", resourceCulture);
            }
        }
        
        public static string ScanLineProcessing {
            get {
                return ResourceManager.GetString("ScanLineProcessing", resourceCulture);
            }
        }

        public static string ScanLineProcessingEnum_Average {
            get {
                return ResourceManager.GetString("ScanLineProcessingEnum_Average", resourceCulture);
            }
        }
        
        public static string ScanLineProcessingEnum_Off {
            get {
                return ResourceManager.GetString("ScanLineProcessingEnum_Off", resourceCulture);
            }
        }

        public static string ScanLineProcessingEnum_PeakPicking {
            get {
                return ResourceManager.GetString("ScanLineProcessingEnum_PeakPicking", resourceCulture);
            }
        }
        
        public static string ScanLineProcessingLines {
            get {
                return ResourceManager.GetString("ScanLineProcessingLines", resourceCulture);
            }
        }
        
        public static string ScannerDateTime {
            get {
                return ResourceManager.GetString("ScannerDateTime", resourceCulture);
            }
        }
        
        public static string ScannerType {
            get {
                return ResourceManager.GetString("ScannerType", resourceCulture);
            }
        }

        public static string ScanningSpeed {
            get {
                return ResourceManager.GetString("ScanningSpeed", resourceCulture);
            }
        }
        
        public static string ScanSpeed {
            get {
                return ResourceManager.GetString("ScanSpeed", resourceCulture);
            }
        }

        public static string ScrollToBottom {
            get {
                return ResourceManager.GetString("ScrollToBottom", resourceCulture);
            }
        }

        public static string ScrollToTop {
            get {
                return ResourceManager.GetString("ScrollToTop", resourceCulture);
            }
        }

        public static string SDKVersion {
            get {
                return ResourceManager.GetString("SDKVersion", resourceCulture);
            }
        }
        
        public static string SDS {
            get {
                return ResourceManager.GetString("SDS", resourceCulture);
            }
        }
        
        public static string SDS_Configurations {
            get {
                return ResourceManager.GetString("SDS_Configurations", resourceCulture);
            }
        }
        
        public static string SDS_Configurations_WarningMessage {
            get {
                return ResourceManager.GetString("SDS_Configurations_WarningMessage", resourceCulture);
            }
        }
        
        public static string SDS_Display_CurrentHeader {
            get {
                return ResourceManager.GetString("SDS_Display_CurrentHeader", resourceCulture);
            }
        }

        public static string SDS_Filter {
            get {
                return ResourceManager.GetString("SDS_Filter", resourceCulture);
            }
        }

        public static string SDS_LiveHistogram {
            get {
                return ResourceManager.GetString("SDS_LiveHistogram", resourceCulture);
            }
        }

        public static string SDS_LivePane {
            get {
                return ResourceManager.GetString("SDS_LivePane", resourceCulture);
            }
        }

        public static string SDS_LiveSlagGaugeValue {
            get {
                return ResourceManager.GetString("SDS_LiveSlagGaugeValue", resourceCulture);
            }
        }
        
        public static string SDS_LiveSlagSimpleValue {
            get {
                return ResourceManager.GetString("SDS_LiveSlagSimpleValue", resourceCulture);
            }
        }
        
        public static string SDS_LiveSteelGaugeValue {
            get {
                return ResourceManager.GetString("SDS_LiveSteelGaugeValue", resourceCulture);
            }
        }
        
        public static string SDS_LiveSteelSimpleValue {
            get {
                return ResourceManager.GetString("SDS_LiveSteelSimpleValue", resourceCulture);
            }
        }
        
        public static string SDS_LiveSteelTemperatureSimpleValue {
            get {
                return ResourceManager.GetString("SDS_LiveSteelTemperatureSimpleValue", resourceCulture);
            }
        }
        
        public static string SDS_LiveTapProgressBarValue {
            get {
                return ResourceManager.GetString("SDS_LiveTapProgressBarValue", resourceCulture);
            }
        }
        
        public static string SDS_LiveTapTemperatureSimpleValue {
            get {
                return ResourceManager.GetString("SDS_LiveTapTemperatureSimpleValue", resourceCulture);
            }
        }
        
        public static string SDS_LiveTrend {
            get {
                return ResourceManager.GetString("SDS_LiveTrend", resourceCulture);
            }
        }

        public static string SDS_LiveUserDataGrid {
            get {
                return ResourceManager.GetString("SDS_LiveUserDataGrid", resourceCulture);
            }
        }
        
        public static string SDS_LiveVideo {
            get {
                return ResourceManager.GetString("SDS_LiveVideo", resourceCulture);
            }
        }
        
        public static string SDS_LoadSettingsException {
            get {
                return ResourceManager.GetString("SDS_LoadSettingsException", resourceCulture);
            }
        }
        
        public static string SDS_PlaybackHistogram {
            get {
                return ResourceManager.GetString("SDS_PlaybackHistogram", resourceCulture);
            }
        }

        public static string SDS_PlaybackImagePlayer {
            get {
                return ResourceManager.GetString("SDS_PlaybackImagePlayer", resourceCulture);
            }
        }

        public static string SDS_PlaybackPane {
            get {
                return ResourceManager.GetString("SDS_PlaybackPane", resourceCulture);
            }
        }
        
        public static string SDS_PlaybackSlagGaugeValue {
            get {
                return ResourceManager.GetString("SDS_PlaybackSlagGaugeValue", resourceCulture);
            }
        }
        
        public static string SDS_PlaybackSlagSimpleValue {
            get {
                return ResourceManager.GetString("SDS_PlaybackSlagSimpleValue", resourceCulture);
            }
        }
        
        public static string SDS_PlaybackSteelGaugeValue {
            get {
                return ResourceManager.GetString("SDS_PlaybackSteelGaugeValue", resourceCulture);
            }
        }
        
        public static string SDS_PlaybackSteelSimpleValue {
            get {
                return ResourceManager.GetString("SDS_PlaybackSteelSimpleValue", resourceCulture);
            }
        }
        
        public static string SDS_PlaybackSteelTemperatureSimpleValue {
            get {
                return ResourceManager.GetString("SDS_PlaybackSteelTemperatureSimpleValue", resourceCulture);
            }
        }
        
        public static string SDS_PlaybackTapNumberSimpleValue {
            get {
                return ResourceManager.GetString("SDS_PlaybackTapNumberSimpleValue", resourceCulture);
            }
        }
        
        public static string SDS_PlaybackTapProgressBarValue {
            get {
                return ResourceManager.GetString("SDS_PlaybackTapProgressBarValue", resourceCulture);
            }
        }
        
        public static string SDS_PlaybackTapTemperatureSimpleValue {
            get {
                return ResourceManager.GetString("SDS_PlaybackTapTemperatureSimpleValue", resourceCulture);
            }
        }
        
        public static string SDS_PlaybackTrend {
            get {
                return ResourceManager.GetString("SDS_PlaybackTrend", resourceCulture);
            }
        }

        public static string SDS_PlaybackUserDataGrid {
            get {
                return ResourceManager.GetString("SDS_PlaybackUserDataGrid", resourceCulture);
            }
        }
        
        public static string SDS_SlagPercent {
            get {
                return ResourceManager.GetString("SDS_SlagPercent", resourceCulture);
            }
        }
        
        public static string SDS_SteelPercent {
            get {
                return ResourceManager.GetString("SDS_SteelPercent", resourceCulture);
            }
        }
        
        public static string SDS_SteelTemperature_Title {
            get {
                return ResourceManager.GetString("SDS_SteelTemperature_Title", resourceCulture);
            }
        }
        
        public static string SDS_TapNumberSimpleValue {
            get {
                return ResourceManager.GetString("SDS_TapNumberSimpleValue", resourceCulture);
            }
        }
        
        public static string SDS_TapTemperature_Title {
            get {
                return ResourceManager.GetString("SDS_TapTemperature_Title", resourceCulture);
            }
        }
        
        public static string SDS_TotalSlagPercent {
            get {
                return ResourceManager.GetString("SDS_TotalSlagPercent", resourceCulture);
            }
        }
        
        public static string SDS_TotalSteelPercent {
            get {
                return ResourceManager.GetString("SDS_TotalSteelPercent", resourceCulture);
            }
        }
        
        public static string SdsCameraUI_AutoFocusHeader {
            get {
                return ResourceManager.GetString("SdsCameraUI_AutoFocusHeader", resourceCulture);
            }
        }
        
        public static string SdsCameraUI_FocusButton {
            get {
                return ResourceManager.GetString("SdsCameraUI_FocusButton", resourceCulture);
            }
        }
        
        public static string SdsCameraUI_Metres {
            get {
                return ResourceManager.GetString("SdsCameraUI_Metres", resourceCulture);
            }
        }
        
        public static string SdsCameraUI_TargetDistance {
            get {
                return ResourceManager.GetString("SdsCameraUI_TargetDistance", resourceCulture);
            }
        }
        
        public static string SDSFileSettings_CreateNewSetting {
            get {
                return ResourceManager.GetString("SDSFileSettings_CreateNewSetting", resourceCulture);
            }
        }
        
        public static string SDSFileSettings_DuplicateSettingName {
            get {
                return ResourceManager.GetString("SDSFileSettings_DuplicateSettingName", resourceCulture);
            }
        }
        
        public static string SDSFileSettings_EnterSettingName {
            get {
                return ResourceManager.GetString("SDSFileSettings_EnterSettingName", resourceCulture);
            }
        }
        
        public static string SDSFileSettings_FileEdit {
            get {
                return ResourceManager.GetString("SDSFileSettings_FileEdit", resourceCulture);
            }
        }
        
        public static string SDSFileSettings_LoadSetting {
            get {
                return ResourceManager.GetString("SDSFileSettings_LoadSetting", resourceCulture);
            }
        }
        
        public static string SDSFileSettings_NewName {
            get {
                return ResourceManager.GetString("SDSFileSettings_NewName", resourceCulture);
            }
        }
        
        public static string SDSFileSettings_NoSettingName {
            get {
                return ResourceManager.GetString("SDSFileSettings_NoSettingName", resourceCulture);
            }
        }
        
        public static string SDSFileSettings_OldName {
            get {
                return ResourceManager.GetString("SDSFileSettings_OldName", resourceCulture);
            }
        }
        
        public static string SDSFileSettings_OpenHeader {
            get {
                return ResourceManager.GetString("SDSFileSettings_OpenHeader", resourceCulture);
            }
        }
        
        public static string SDSFileSettings_ReplaceExistingSetting {
            get {
                return ResourceManager.GetString("SDSFileSettings_ReplaceExistingSetting", resourceCulture);
            }
        }
        
        public static string SDSFileSettings_SaveHeader {
            get {
                return ResourceManager.GetString("SDSFileSettings_SaveHeader", resourceCulture);
            }
        }
        
        public static string SDSSettings {
            get {
                return ResourceManager.GetString("SDSSettings", resourceCulture);
            }
        }
        
        public static string SDSSettings_LoadSettings {
            get {
                return ResourceManager.GetString("SDSSettings_LoadSettings", resourceCulture);
            }
        }
        
        public static string SDSSettings_ManageSettings {
            get {
                return ResourceManager.GetString("SDSSettings_ManageSettings", resourceCulture);
            }
        }
        
        public static string SDSSettings_SaveSettings {
            get {
                return ResourceManager.GetString("SDSSettings_SaveSettings", resourceCulture);
            }
        }
        
        public static string SDSSettingsManage_Delete {
            get {
                return ResourceManager.GetString("SDSSettingsManage_Delete", resourceCulture);
            }
        }
        
        public static string SDSSettingsManage_Edit {
            get {
                return ResourceManager.GetString("SDSSettingsManage_Edit", resourceCulture);
            }
        }
        
        public static string SDSSettingsManage_Header {
            get {
                return ResourceManager.GetString("SDSSettingsManage_Header", resourceCulture);
            }
        }
        
        public static string SDSSettingsManage_SavedTitle {
            get {
                return ResourceManager.GetString("SDSSettingsManage_SavedTitle", resourceCulture);
            }
        }
        
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        public static string SearchCriteria {
            get {
                return ResourceManager.GetString("SearchCriteria", resourceCulture);
            }
        }
        
        public static string Sec {
            get {
                return ResourceManager.GetString("Sec", resourceCulture);
            }
        }

        public static string Second {
            get {
                return ResourceManager.GetString("Second", resourceCulture);
            }
        }

        public static string Seconds {
            get {
                return ResourceManager.GetString("Seconds", resourceCulture);
            }
        }

        public static string Security_Level {
            get {
                return ResourceManager.GetString("Security_Level", resourceCulture);
            }
        }
        
        public static string SelectActionOnLogFull {
            get {
                return ResourceManager.GetString("SelectActionOnLogFull", resourceCulture);
            }
        }

        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        public static string SelectCSVFile {
            get {
                return ResourceManager.GetString("SelectCSVFile", resourceCulture);
            }
        }
        
        public static string SelectDataTag_DataSources {
            get {
                return ResourceManager.GetString("SelectDataTag_DataSources", resourceCulture);
            }
        }
        
        public static string SelectDataTagControl_ChangeSource {
            get {
                return ResourceManager.GetString("SelectDataTagControl_ChangeSource", resourceCulture);
            }
        }
        
        public static string SelectDevice {
            get {
                return ResourceManager.GetString("SelectDevice", resourceCulture);
            }
        }

        public static string SelectedFolderPathError {
            get {
                return ResourceManager.GetString("SelectedFolderPathError", resourceCulture);
            }
        }

        public static string SelectionCursor {
            get {
                return ResourceManager.GetString("SelectionCursor", resourceCulture);
            }
        }

        public static string SelectMaterial {
            get {
                return ResourceManager.GetString("SelectMaterial", resourceCulture);
            }
        }
        
        public static string SelectSearch {
            get {
                return ResourceManager.GetString("SelectSearch", resourceCulture);
            }
        }

        public static string SelectTags {
            get {
                return ResourceManager.GetString("SelectTags", resourceCulture);
            }
        }
        
        public static string SelectTheZoneNumber {
            get {
                return ResourceManager.GetString("SelectTheZoneNumber", resourceCulture);
            }
        }

        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }

        public static string SendCommand {
            get {
                return ResourceManager.GetString("SendCommand", resourceCulture);
            }
        }
        
        public static string SendMeInformation {
            get {
                return ResourceManager.GetString("SendMeInformation", resourceCulture);
            }
        }
        
        public static string SerialCommunication {
            get {
                return ResourceManager.GetString("SerialCommunication", resourceCulture);
            }
        }

        public static string Server {
            get {
                return ResourceManager.GetString("Server", resourceCulture);
            }
        }
        
        public static string Server1 {
            get {
                return ResourceManager.GetString("Server1", resourceCulture);
            }
        }
    }
}
