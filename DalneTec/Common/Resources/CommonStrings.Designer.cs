namespace DalneTec.Common.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class CommonStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CommonStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DalneTec.Common.Resources.CommonStrings", typeof(CommonStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string BackgroundRecordingMode_Continuous {
            get {
                return ResourceManager.GetString("BackgroundRecordingMode_Continuous", resourceCulture);
            }
        }
        
        public static string BackgroundRecordingMode_Manual {
            get {
                return ResourceManager.GetString("BackgroundRecordingMode_Manual", resourceCulture);
            }
        }
        
        public static string BackgroundRecordingMode_Signal {
            get {
                return ResourceManager.GetString("BackgroundRecordingMode_Signal", resourceCulture);
            }
        }
        
        public static string BackgroundRecordingMode_TimedAcquisition {
            get {
                return ResourceManager.GetString("BackgroundRecordingMode_TimedAcquisition", resourceCulture);
            }
        }
        
        public static string BackgroundRecordingMode_Triggered {
            get {
                return ResourceManager.GetString("BackgroundRecordingMode_Triggered", resourceCulture);
            }
        }
        
        public static string Continuous {
            get {
                return ResourceManager.GetString("Continuous", resourceCulture);
            }
        }
        
        public static string Display_ROIAnalysisView {
            get {
                return ResourceManager.GetString("Display_ROIAnalysisView", resourceCulture);
            }
        }
        
        public static string DisplayView_BatchTableControl {
            get {
                return ResourceManager.GetString("DisplayView_BatchTableControl", resourceCulture);
            }
        }
        
        public static string DisplayView_Gauge {
            get {
                return ResourceManager.GetString("DisplayView_Gauge", resourceCulture);
            }
        }
        
        public static string DisplayView_Glass {
            get {
                return ResourceManager.GetString("DisplayView_Glass", resourceCulture);
            }
        }
        
        public static string DisplayView_GlassHistoryViewer {
            get {
                return ResourceManager.GetString("DisplayView_GlassHistoryViewer", resourceCulture);
            }
        }
        
        public static string DisplayView_GridData {
            get {
                return ResourceManager.GetString("DisplayView_GridData", resourceCulture);
            }
        }
        
        public static string DisplayView_Histogram {
            get {
                return ResourceManager.GetString("DisplayView_Histogram", resourceCulture);
            }
        }
        
        public static string DisplayView_HistoricalTrendGraph {
            get {
                return ResourceManager.GetString("DisplayView_HistoricalTrendGraph", resourceCulture);
            }
        }
        
        public static string DisplayView_ImagerCalculated {
            get {
                return ResourceManager.GetString("DisplayView_ImagerCalculated", resourceCulture);
            }
        }
        
        public static string DisplayView_ImagerLive {
            get {
                return ResourceManager.GetString("DisplayView_ImagerLive", resourceCulture);
            }
        }
        
        public static string DisplayView_ImagerPlayBack {
            get {
                return ResourceManager.GetString("DisplayView_ImagerPlayBack", resourceCulture);
            }
        }
        
        public static string DisplayView_IOModules {
            get {
                return ResourceManager.GetString("DisplayView_IOModules", resourceCulture);
            }
        }
        
        public static string DisplayView_LiveGrid {
            get {
                return ResourceManager.GetString("DisplayView_LiveGrid", resourceCulture);
            }
        }
        
        public static string DisplayView_MapDisplay {
            get {
                return ResourceManager.GetString("DisplayView_MapDisplay", resourceCulture);
            }
        }
        
        public static string DisplayView_ProfileLine {
            get {
                return ResourceManager.GetString("DisplayView_ProfileLine", resourceCulture);
            }
        }
        
        public static string DisplayView_ScanGraph {
            get {
                return ResourceManager.GetString("DisplayView_ScanGraph", resourceCulture);
            }
        }
        
        public static string DisplayView_SimpleValueInputView {
            get {
                return ResourceManager.GetString("DisplayView_SimpleValueInputView", resourceCulture);
            }
        }
        
        public static string DisplayView_SimpleValueView {
            get {
                return ResourceManager.GetString("DisplayView_SimpleValueView", resourceCulture);
            }
        }
        
        public static string DisplayView_SlagOverView {
            get {
                return ResourceManager.GetString("DisplayView_SlagOverView", resourceCulture);
            }
        }
        
        public static string DisplayView_SpotOverview {
            get {
                return ResourceManager.GetString("DisplayView_SpotOverview", resourceCulture);
            }
        }
        
        public static string DisplayView_TrendGraph {
            get {
                return ResourceManager.GetString("DisplayView_TrendGraph", resourceCulture);
            }
        }
        
        public static string DisplayView_WallTemperatureGraph {
            get {
                return ResourceManager.GetString("DisplayView_WallTemperatureGraph", resourceCulture);
            }
        }
        
        public static string DistanceUnits_Feet {
            get {
                return ResourceManager.GetString("DistanceUnits_Feet", resourceCulture);
            }
        }
        
        public static string DistanceUnits_FeetShort {
            get {
                return ResourceManager.GetString("DistanceUnits_FeetShort", resourceCulture);
            }
        }
        
        public static string DistanceUnits_Inches {
            get {
                return ResourceManager.GetString("DistanceUnits_Inches", resourceCulture);
            }
        }
        
        public static string DistanceUnits_InchesShort {
            get {
                return ResourceManager.GetString("DistanceUnits_InchesShort", resourceCulture);
            }
        }
        
        public static string DistanceUnits_Metres {
            get {
                return ResourceManager.GetString("DistanceUnits_Metres", resourceCulture);
            }
        }
        
        public static string DistanceUnits_MetresShort {
            get {
                return ResourceManager.GetString("DistanceUnits_MetresShort", resourceCulture);
            }
        }
        
        public static string EmissivityEntriesSortEnum_AToZ {
            get {
                return ResourceManager.GetString("EmissivityEntriesSortEnum_AToZ", resourceCulture);
            }
        }
        
        public static string EmissivityEntriesSortEnum_HighToLowε {
            get {
                return ResourceManager.GetString("EmissivityEntriesSortEnum_HighToLowε", resourceCulture);
            }
        }
        
        public static string EmissivityEntriesSortEnum_LowToHighε {
            get {
                return ResourceManager.GetString("EmissivityEntriesSortEnum_LowToHighε", resourceCulture);
            }
        }
        
        public static string EmissivityEntriesSortEnum_ZToA {
            get {
                return ResourceManager.GetString("EmissivityEntriesSortEnum_ZToA", resourceCulture);
            }
        }
        
        public static string Glass_FlowDirection_Away {
            get {
                return ResourceManager.GetString("Glass_FlowDirection_Away", resourceCulture);
            }
        }
        
        public static string Glass_FlowDirection_Towards {
            get {
                return ResourceManager.GetString("Glass_FlowDirection_Towards", resourceCulture);
            }
        }
        
        public static string GlassConfiguration_FlameDetectType_Auto {
            get {
                return ResourceManager.GetString("GlassConfiguration_FlameDetectType_Auto", resourceCulture);
            }
        }
        
        public static string GlassConfiguration_FlameDetectType_IO {
            get {
                return ResourceManager.GetString("GlassConfiguration_FlameDetectType_IO", resourceCulture);
            }
        }
        
        public static string ImageRotation_180 {
            get {
                return ResourceManager.GetString("ImageRotation_180", resourceCulture);
            }
        }
        
        public static string ImageRotation_270 {
            get {
                return ResourceManager.GetString("ImageRotation_270", resourceCulture);
            }
        }
        
        public static string ImageRotation_90 {
            get {
                return ResourceManager.GetString("ImageRotation_90", resourceCulture);
            }
        }
        
        public static string ImageRotation_None {
            get {
                return ResourceManager.GetString("ImageRotation_None", resourceCulture);
            }
        }
        
        public static string LogType_All {
            get {
                return ResourceManager.GetString("LogType_All", resourceCulture);
            }
        }
        
        public static string LogType_Error {
            get {
                return ResourceManager.GetString("LogType_Error", resourceCulture);
            }
        }
        
        public static string LogType_Fatal {
            get {
                return ResourceManager.GetString("LogType_Fatal", resourceCulture);
            }
        }
        
        public static string LogType_Warn {
            get {
                return ResourceManager.GetString("LogType_Warn", resourceCulture);
            }
        }
        
        public static string LsphdAnalogRange_Four {
            get {
                return ResourceManager.GetString("LsphdAnalogRange_Four", resourceCulture);
            }
        }
        
        public static string LsphdAnalogRange_Zero {
            get {
                return ResourceManager.GetString("LsphdAnalogRange_Zero", resourceCulture);
            }
        }
        
        public static string Max {
            get {
                return ResourceManager.GetString("Max", resourceCulture);
            }
        }
        
        public static string Mean {
            get {
                return ResourceManager.GetString("Mean", resourceCulture);
            }
        }
        
        public static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }
        
        public static string ROILabelType_BottomLeft {
            get {
                return ResourceManager.GetString("ROILabelType_BottomLeft", resourceCulture);
            }
        }
        
        public static string ROILabelType_BottomRight {
            get {
                return ResourceManager.GetString("ROILabelType_BottomRight", resourceCulture);
            }
        }
        
        public static string ROILabelType_TopLeft {
            get {
                return ResourceManager.GetString("ROILabelType_TopLeft", resourceCulture);
            }
        }
        
        public static string ROILabelType_TopRight {
            get {
                return ResourceManager.GetString("ROILabelType_TopRight", resourceCulture);
            }
        }
        
        public static string ROILevelTemperatureTypeEnum_Above {
            get {
                return ResourceManager.GetString("ROILevelTemperatureTypeEnum_Above", resourceCulture);
            }
        }
        
        public static string ROILevelTemperatureTypeEnum_Below {
            get {
                return ResourceManager.GetString("ROILevelTemperatureTypeEnum_Below", resourceCulture);
            }
        }
        
        public static string ROISettings_Background {
            get {
                return ResourceManager.GetString("ROISettings_Background", resourceCulture);
            }
        }
        
        public static string ROISettings_Emissivity {
            get {
                return ResourceManager.GetString("ROISettings_Emissivity", resourceCulture);
            }
        }
        
        public static string ROISettings_ExternalTemperature {
            get {
                return ResourceManager.GetString("ROISettings_ExternalTemperature", resourceCulture);
            }
        }
        
        public static string ROISettings_IO {
            get {
                return ResourceManager.GetString("ROISettings_IO", resourceCulture);
            }
        }
        
        public static string ROISettings_Off {
            get {
                return ResourceManager.GetString("ROISettings_Off", resourceCulture);
            }
        }
        
        public static string ROISettings_ReferenceRoi {
            get {
                return ResourceManager.GetString("ROISettings_ReferenceRoi", resourceCulture);
            }
        }
        
        public static string ROISettings_Tag {
            get {
                return ResourceManager.GetString("ROISettings_Tag", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_ACQ_CARD_DRIVER_INIT_FAILED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_ACQ_CARD_DRIVER_INIT_FAILED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_AMBIENT_TEMP_HIGH {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_AMBIENT_TEMP_HIGH", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_AMBIENT_TEMP_HIGH_HIGH {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_AMBIENT_TEMP_HIGH_HIGH", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_ANALOG_IP_FAILED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_ANALOG_IP_FAILED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_ANALOG_IP_OUT_OF_RANGE {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_ANALOG_IP_OUT_OF_RANGE", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_DATA_NOT_VALID {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_DATA_NOT_VALID", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_DATA_OVERFLOW {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_DATA_OVERFLOW", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_EMISSIVITY_CLIPPED_TO_RANGE {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_EMISSIVITY_CLIPPED_TO_RANGE", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_EMUL_NO_SCAN_SHO {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_EMUL_NO_SCAN_SHO", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_EMUL_NOSCAN_CON {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_EMUL_NOSCAN_CON", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_EMUL_SCAN_SEND_RESP {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_EMUL_SCAN_SEND_RESP", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_EMUL_SCAN_SND_CMD {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_EMUL_SCAN_SND_CMD", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_ENCODER_CAL_OUT_SPEC {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_ENCODER_CAL_OUT_SPEC", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_ENCODER_CARD_INIT_FAILED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_ENCODER_CARD_INIT_FAILED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_ENCODER_NOT_MOVING_IN_PRODUCT {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_ENCODER_NOT_MOVING_IN_PRODUCT", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_ERR_150 {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_ERR_150", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_FRONT_PANEL_DRIVER_INIT_FAILED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_FRONT_PANEL_DRIVER_INIT_FAILED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_INVALID_CONFIG_BYTE {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_INVALID_CONFIG_BYTE", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_INVALID_ERROR_NUM {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_INVALID_ERROR_NUM", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_IO_SYSTEM_CHANNEL_STATUS_ERR {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_IO_SYSTEM_CHANNEL_STATUS_ERR", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_IO_SYSTEM_CON_FAILED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_IO_SYSTEM_CON_FAILED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_IO_SYSTEM_CONFIG_CHANGED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_IO_SYSTEM_CONFIG_CHANGED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_IO_SYSTEM_DATA_EXCHG_ERR {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_IO_SYSTEM_DATA_EXCHG_ERR", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_IO_SYSTEM_IO_CHANNEL_STATUS_ERR {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_IO_SYSTEM_IO_CHANNEL_STATUS_ERR", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_IO_SYSTEM_LOGIN_FAILED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_IO_SYSTEM_LOGIN_FAILED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_ISR_DRIVER_INIT_FAILED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_ISR_DRIVER_INIT_FAILED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_LASER_ACTIVATED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_LASER_ACTIVATED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_LOOSING_TRACKING {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_LOOSING_TRACKING", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_MAINTENANCE_MODE_ACTIVE {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_MAINTENANCE_MODE_ACTIVE", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_MAX_PRODUCT_LENGTH {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_MAX_PRODUCT_LENGTH", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_MAX_SAMPLE_RATE_EXCEEDED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_MAX_SAMPLE_RATE_EXCEEDED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_MICRO_HAS_RESET {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_MICRO_HAS_RESET", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_MICRO_NOT_RESPONDING {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_MICRO_NOT_RESPONDING", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_MICRO_RESET_NOT_RECOVERED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_MICRO_RESET_NOT_RECOVERED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_MIN_SAMPLE_RATE_NOT_ACHIEVED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_MIN_SAMPLE_RATE_NOT_ACHIEVED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_MSG_INI_VERSION_ERROR {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_MSG_INI_VERSION_ERROR", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_NEW_SAMPLING_RATE_FAILED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_NEW_SAMPLING_RATE_FAILED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_NO_FAST_TEMPERATURE_SIGNAL {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_NO_FAST_TEMPERATURE_SIGNAL", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_NO_SCANNER_SIGNAL {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_NO_SCANNER_SIGNAL", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_NOT_ENOUGH_SAMPLES {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_NOT_ENOUGH_SAMPLES", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_NVRAM_FAULTY {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_NVRAM_FAULTY", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_NVRAM_RESET_TO_DEFAULTS {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_NVRAM_RESET_TO_DEFAULTS", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_OVERRUN_BUG {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_OVERRUN_BUG", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_OVERTEMP_CONDITION {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_OVERTEMP_CONDITION", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_PC_HAS_RESET {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_PC_HAS_RESET", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_PROGRAM_STARTED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_PROGRAM_STARTED", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_SCAN_LINE_TOO_LONG {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_SCAN_LINE_TOO_LONG", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_SCAN_LINE_TOO_SHORT {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_SCAN_LINE_TOO_SHORT", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_SCANNER_AMB_HIGH {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_SCANNER_AMB_HIGH", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_SCANNER_AMB_HIGH_HIGH {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_SCANNER_AMB_HIGH_HIGH", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_SCANNER_AMB_LOW {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_SCANNER_AMB_LOW", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_SCANNER_SPEED_NOT_STABLE {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_SCANNER_SPEED_NOT_STABLE", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_SCANNER_SPEED_TOO_HIGH {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_SCANNER_SPEED_TOO_HIGH", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_SCANNER_SPEED_TOO_LOW {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_SCANNER_SPEED_TOO_LOW", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_SKIPPED_LINE {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_SKIPPED_LINE", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_SYSTEM_CLOCK_RESET {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_SYSTEM_CLOCK_RESET", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_SYSTEM_OK {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_SYSTEM_OK", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_UNKNOWN_PRODUCT_VARIANT {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_UNKNOWN_PRODUCT_VARIANT", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_UNUSED_128 {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_UNUSED_128", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_UNUSED_199 {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_UNUSED_199", resourceCulture);
            }
        }
        
        public static string ScannerErrorTypes_WATCHDOG_CHECK_FAILED {
            get {
                return ResourceManager.GetString("ScannerErrorTypes_WATCHDOG_CHECK_FAILED", resourceCulture);
            }
        }
        
        public static string TagType_Bool {
            get {
                return ResourceManager.GetString("TagType_Bool", resourceCulture);
            }
        }
        
        public static string TagType_Expression {
            get {
                return ResourceManager.GetString("TagType_Expression", resourceCulture);
            }
        }
        
        public static string TagType_Number {
            get {
                return ResourceManager.GetString("TagType_Number", resourceCulture);
            }
        }
        
        public static string TagType_String {
            get {
                return ResourceManager.GetString("TagType_String", resourceCulture);
            }
        }
        
        public static string TapEndConditions_Alarm {
            get {
                return ResourceManager.GetString("TapEndConditions_Alarm", resourceCulture);
            }
        }
        
        public static string TapEndConditions_AutoTap {
            get {
                return ResourceManager.GetString("TapEndConditions_AutoTap", resourceCulture);
            }
        }
        
        public static string TapEndConditions_External {
            get {
                return ResourceManager.GetString("TapEndConditions_External", resourceCulture);
            }
        }
        
        public static string TapEndConditions_Trigger {
            get {
                return ResourceManager.GetString("TapEndConditions_Trigger", resourceCulture);
            }
        }
        
        public static string TemperatureUnits_Celsius {
            get {
                return ResourceManager.GetString("TemperatureUnits_Celsius", resourceCulture);
            }
        }
        
        public static string TemperatureUnits_Fahrenheit {
            get {
                return ResourceManager.GetString("TemperatureUnits_Fahrenheit", resourceCulture);
            }
        }
        
        public static string TemperatureUnits_Kelvin {
            get {
                return ResourceManager.GetString("TemperatureUnits_Kelvin", resourceCulture);
            }
        }
        
        public static string TimeSpanConverter_Days {
            get {
                return ResourceManager.GetString("TimeSpanConverter_Days", resourceCulture);
            }
        }
        
        public static string TimeSpanConverter_Hours {
            get {
                return ResourceManager.GetString("TimeSpanConverter_Hours", resourceCulture);
            }
        }
        
        public static string TimeSpanConverter_Milliseconds {
            get {
                return ResourceManager.GetString("TimeSpanConverter_Milliseconds", resourceCulture);
            }
        }
        
        public static string TimeSpanConverter_Minutes {
            get {
                return ResourceManager.GetString("TimeSpanConverter_Minutes", resourceCulture);
            }
        }
        
        public static string TimeSpanConverter_Seconds {
            get {
                return ResourceManager.GetString("TimeSpanConverter_Seconds", resourceCulture);
            }
        }
        
        public static string TriggerModeType_EqualsTo {
            get {
                return ResourceManager.GetString("TriggerModeType_EqualsTo", resourceCulture);
            }
        }
        
        public static string TriggerModeType_HighThreshold {
            get {
                return ResourceManager.GetString("TriggerModeType_HighThreshold", resourceCulture);
            }
        }
        
        public static string TriggerModeType_InsideRange {
            get {
                return ResourceManager.GetString("TriggerModeType_InsideRange", resourceCulture);
            }
        }
        
        public static string TriggerModeType_LowThreshold {
            get {
                return ResourceManager.GetString("TriggerModeType_LowThreshold", resourceCulture);
            }
        }
        
        public static string TriggerModeType_NotEqualTo {
            get {
                return ResourceManager.GetString("TriggerModeType_NotEqualTo", resourceCulture);
            }
        }
        
        public static string TriggerModeType_OutsideRange {
            get {
                return ResourceManager.GetString("TriggerModeType_OutsideRange", resourceCulture);
            }
        }
        
        public static string TriggerModeType_ValueChanged {
            get {
                return ResourceManager.GetString("TriggerModeType_ValueChanged", resourceCulture);
            }
        }
        
        public static string TriggerType_Conditional {
            get {
                return ResourceManager.GetString("TriggerType_Conditional", resourceCulture);
            }
        }
        
        public static string TriggerType_Timed {
            get {
                return ResourceManager.GetString("TriggerType_Timed", resourceCulture);
            }
        }
        
        public static string UserRole_Administrator {
            get {
                return ResourceManager.GetString("UserRole_Administrator", resourceCulture);
            }
        }
        
        public static string UserRole_Guest {
            get {
                return ResourceManager.GetString("UserRole_Guest", resourceCulture);
            }
        }
        
        public static string UserRole_Supervisor {
            get {
                return ResourceManager.GetString("UserRole_Supervisor", resourceCulture);
            }
        }
        
        public static string Batch_View {
            get {
                return ResourceManager.GetString("Batch_View", resourceCulture);
            }
        }
        
        public static string Camera_View {
            get {
                return ResourceManager.GetString("Camera_View", resourceCulture);
            }
        }
        
        public static string GlassConfiguration_FlameDetectType_Auto_AI {
            get {
                return ResourceManager.GetString("GlassConfiguration_FlameDetectType_Auto_AI", resourceCulture);
            }
        }
        
        public static string GlassConfiguration_FlameDetectType_Auto_Threshold {
            get {
                return ResourceManager.GetString("GlassConfiguration_FlameDetectType_Auto_Threshold", resourceCulture);
            }
        }
    }
}
