/*
 * Exposes display text as static read-only string properties, each of which passes one fixed key
 * to ResourceManager.GetString together with the shared resourceCulture value and returns the
 * result. The getters keep no value of their own, so every read calls GetString again, and what
 * comes back depends on what resourceCulture holds at that moment. The properties share only
 * ResourceManager and resourceCulture, so any of them can be read in any order. Each key literal
 * is spelled like its property name, and that literal, not the property name, is what the lookup
 * uses.
 */
namespace DalneTec.UI.Wpf.Resources {
    public partial class StringResources {
        
        public static string ServerMode {
            get {
                // The key is a plain string literal rather than nameof, so renaming the property
                // leaves the key unchanged; renaming the key without renaming the resource entry
                // breaks the link to the stored text.
                return ResourceManager.GetString("ServerMode", resourceCulture);
            }
        }
        
        public static string ServerName {
            get {
                return ResourceManager.GetString("ServerName", resourceCulture);
            }
        }
        
        public static string SetFocus {
            get {
                return ResourceManager.GetString("SetFocus", resourceCulture);
            }
        }
        
        public static string SetInterval {
            get {
                return ResourceManager.GetString("SetInterval", resourceCulture);
            }
        }
        
        public static string SetLEDState {
            get {
                return ResourceManager.GetString("SetLEDState", resourceCulture);
            }
        }
        
        public static string SetPoint {
            get {
                return ResourceManager.GetString("SetPoint", resourceCulture);
            }
        }
        
        /// <summary>
        /// Unlike the other keys in this stretch, this one joins words with underscores, and the
        /// literal must keep exactly that form to reach the same entry.
        /// </summary>
        public static string Setting_Name_Already_Exist {
            get {
                return ResourceManager.GetString("Setting_Name_Already_Exist", resourceCulture);
            }
        }
        
        /// <summary>
        /// Settings is a separate key from SlagSettings_Settings, so the two can return different
        /// text, and editing one entry leaves the other as it was.
        /// </summary>
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string Settings_LensCorrection {
            get {
                return ResourceManager.GetString("Settings_LensCorrection", resourceCulture);
            }
        }
        
        public static string SetToSystem {
            get {
                return ResourceManager.GetString("SetToSystem", resourceCulture);
            }
        }
        
        public static string Shapes {
            get {
                return ResourceManager.GetString("Shapes", resourceCulture);
            }
        }
        
        public static string Show {
            get {
                return ResourceManager.GetString("Show", resourceCulture);
            }
        }
        
        public static string Show_Camera_Controls {
            get {
                return ResourceManager.GetString("Show_Camera_Controls", resourceCulture);
            }
        }
        
        public static string Show_Cross_Cursor {
            get {
                return ResourceManager.GetString("Show_Cross_Cursor", resourceCulture);
            }
        }
        
        public static string Show_Editable_ROI {
            get {
                return ResourceManager.GetString("Show_Editable_ROI", resourceCulture);
            }
        }
        
        public static string ShowActive {
            get {
                return ResourceManager.GetString("ShowActive", resourceCulture);
            }
        }
        
        public static string ShowAll {
            get {
                return ResourceManager.GetString("ShowAll", resourceCulture);
            }
        }
        
        /// <summary>
        /// ShowAll1 reads its own key, not the ShowAll key, so the two properties can return
        /// different text; changing the ShowAll entry does not affect this one.
        /// </summary>
        public static string ShowAll1 {
            get {
                return ResourceManager.GetString("ShowAll1", resourceCulture);
            }
        }
        
        public static string ShowAOI {
            get {
                return ResourceManager.GetString("ShowAOI", resourceCulture);
            }
        }
        
        public static string ShowFullScreen {
            get {
                return ResourceManager.GetString("ShowFullScreen", resourceCulture);
            }
        }
        
        public static string ShowLabels {
            get {
                return ResourceManager.GetString("ShowLabels", resourceCulture);
            }
        }
        
        public static string ShowLast {
            get {
                return ResourceManager.GetString("ShowLast", resourceCulture);
            }
        }
        
        public static string ShowMore {
            get {
                return ResourceManager.GetString("ShowMore", resourceCulture);
            }
        }
        
        public static string ShowSeries {
            get {
                return ResourceManager.GetString("ShowSeries", resourceCulture);
            }
        }
        
        public static string ShowUserDataWindow {
            get {
                return ResourceManager.GetString("ShowUserDataWindow", resourceCulture);
            }
        }
        
        public static string SignalVideoRecordingSettings_Title {
            get {
                return ResourceManager.GetString("SignalVideoRecordingSettings_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The SimpleValueControl_ keys that follow are all separate entries;
        /// SimpleValueControl_Settings and SimpleValueInputControl_Settings differ by one word and
        /// can return different text.
        /// </summary>
        public static string SimpleValueControl_DisplayData {
            get {
                return ResourceManager.GetString("SimpleValueControl_DisplayData", resourceCulture);
            }
        }
        
        public static string SimpleValueControl_Round {
            get {
                return ResourceManager.GetString("SimpleValueControl_Round", resourceCulture);
            }
        }
        
        public static string SimpleValueControl_Settings {
            get {
                return ResourceManager.GetString("SimpleValueControl_Settings", resourceCulture);
            }
        }
        
        public static string SimpleValueControl_Settings_DataSource {
            get {
                return ResourceManager.GetString("SimpleValueControl_Settings_DataSource", resourceCulture);
            }
        }
        
        public static string SimpleValueControl_Settings_Title {
            get {
                return ResourceManager.GetString("SimpleValueControl_Settings_Title", resourceCulture);
            }
        }
        
        public static string SimpleValueInputControl_Settings {
            get {
                return ResourceManager.GetString("SimpleValueInputControl_Settings", resourceCulture);
            }
        }
        
        public static string SimulationMode {
            get {
                return ResourceManager.GetString("SimulationMode", resourceCulture);
            }
        }
        
        public static string Size {
            get {
                return ResourceManager.GetString("Size", resourceCulture);
            }
        }
        
        public static string Slag_Custom_Data {
            get {
                return ResourceManager.GetString("Slag_Custom_Data", resourceCulture);
            }
        }
        
        public static string Slag_Detection {
            get {
                return ResourceManager.GetString("Slag_Detection", resourceCulture);
            }
        }
        
        public static string Slag_Display {
            get {
                return ResourceManager.GetString("Slag_Display", resourceCulture);
            }
        }
        
        /// <summary>
        /// Slag_NetworkSettings and SlagSettings_NetworkSettings are distinct keys, so the two can
        /// show different wording even though their suffixes match.
        /// </summary>
        public static string Slag_NetworkSettings {
            get {
                return ResourceManager.GetString("Slag_NetworkSettings", resourceCulture);
            }
        }
        
        public static string Slag_NUCSettings {
            get {
                return ResourceManager.GetString("Slag_NUCSettings", resourceCulture);
            }
        }
        
        public static string Slag_TimeSettings {
            get {
                return ResourceManager.GetString("Slag_TimeSettings", resourceCulture);
            }
        }
        
        public static string Slag_Tracking {
            get {
                return ResourceManager.GetString("Slag_Tracking", resourceCulture);
            }
        }
        
        public static string Slag_User_DataTags {
            get {
                return ResourceManager.GetString("Slag_User_DataTags", resourceCulture);
            }
        }
        
        public static string SlagDetectionPlaybackSetting_Header {
            get {
                return ResourceManager.GetString("SlagDetectionPlaybackSetting_Header", resourceCulture);
            }
        }
        
        public static string SlagDisplay_Alarm {
            get {
                return ResourceManager.GetString("SlagDisplay_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlagDisplay_Apply and SlagSettings_Apply are separate entries, so each can carry its own
        /// button text.
        /// </summary>
        public static string SlagDisplay_Apply {
            get {
                return ResourceManager.GetString("SlagDisplay_Apply", resourceCulture);
            }
        }
        
        public static string SlagDisplay_ElapsedTime {
            get {
                return ResourceManager.GetString("SlagDisplay_ElapsedTime", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlagDisplay_HotPixelPercentage and SlagDisplay_PercentageHot are two independent keys
        /// with different spellings; choosing one over the other selects a different entry.
        /// </summary>
        public static string SlagDisplay_HotPixelPercentage {
            get {
                return ResourceManager.GetString("SlagDisplay_HotPixelPercentage", resourceCulture);
            }
        }
        
        public static string SlagDisplay_LiveReadings {
            get {
                return ResourceManager.GetString("SlagDisplay_LiveReadings", resourceCulture);
            }
        }
        
        public static string SlagDisplay_PercentageHot {
            get {
                return ResourceManager.GetString("SlagDisplay_PercentageHot", resourceCulture);
            }
        }
        
        /// <summary>
        /// Per-reading and total keys are separate, for example SlagDisplay_SlagPercentage and
        /// SlagDisplay_TotalSlagPercentage, so each can be worded on its own.
        /// </summary>
        public static string SlagDisplay_SlagPercentage {
            get {
                return ResourceManager.GetString("SlagDisplay_SlagPercentage", resourceCulture);
            }
        }
        
        public static string SlagDisplay_SteelPercentage {
            get {
                return ResourceManager.GetString("SlagDisplay_SteelPercentage", resourceCulture);
            }
        }
        
        public static string SlagDisplay_TapInProgress {
            get {
                return ResourceManager.GetString("SlagDisplay_TapInProgress", resourceCulture);
            }
        }
        
        public static string SlagDisplay_TapNumber {
            get {
                return ResourceManager.GetString("SlagDisplay_TapNumber", resourceCulture);
            }
        }
        
        public static string SlagDisplay_TapRuntime {
            get {
                return ResourceManager.GetString("SlagDisplay_TapRuntime", resourceCulture);
            }
        }
        
        public static string SlagDisplay_TapStatus {
            get {
                return ResourceManager.GetString("SlagDisplay_TapStatus", resourceCulture);
            }
        }
        
        public static string SlagDisplay_TotalSlagPercentage {
            get {
                return ResourceManager.GetString("SlagDisplay_TotalSlagPercentage", resourceCulture);
            }
        }
        
        public static string SlagDisplay_TotalSteelPercentage {
            get {
                return ResourceManager.GetString("SlagDisplay_TotalSteelPercentage", resourceCulture);
            }
        }
        
        public static string SlagDisplayControl_DateTime {
            get {
                return ResourceManager.GetString("SlagDisplayControl_DateTime", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_CalculatedFromTap {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_CalculatedFromTap", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlagDisplaySettings_Cancel and SlagDisplaySettings_OK are looked up separately from
        /// SlagSettings_Cancel and SlagSettings_OK, so the two sets of button labels can differ.
        /// </summary>
        public static string SlagDisplaySettings_Cancel {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_Cancel", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_DetectionAreaColor {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_DetectionAreaColor", resourceCulture);
            }
        }
        
        /// <summary>
        /// Min and Max are two independent lookups; editing one entry leaves the other unchanged.
        /// </summary>
        public static string SlagDisplaySettings_Max {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_Max", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_Min {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_Min", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_OK {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_OK", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_PaletteRange {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_PaletteRange", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_PlaybackSliderColor {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_PlaybackSliderColor", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three ShowElapsedTapTime, ShowLastTapTime and ShowRemainingTapTime keys share a
        /// pattern but are independent entries, each read on its own.
        /// </summary>
        public static string SlagDisplaySettings_ShowElapsedTapTime {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_ShowElapsedTapTime", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_ShowLastTapTime {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_ShowLastTapTime", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_ShowRemainingTapTime {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_ShowRemainingTapTime", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_SlagColor {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_SlagColor", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_SteelColor {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_SteelColor", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_TemperatureUnits {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_TemperatureUnits", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlagDisplaySettings_ThresholdIndicatorColor and
        /// SlagDisplaySettings_WarningThresholdIndicatorColor are different keys, so their text can
        /// differ.
        /// </summary>
        public static string SlagDisplaySettings_ThresholdIndicatorColor {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_ThresholdIndicatorColor", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_Title {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_Title", resourceCulture);
            }
        }
        
        public static string SlagDisplaySettings_WarningThresholdIndicatorColor {
            get {
                return ResourceManager.GetString("SlagDisplaySettings_WarningThresholdIndicatorColor", resourceCulture);
            }
        }
        
        public static string SlagHistogramSettings_SlagRange {
            get {
                return ResourceManager.GetString("SlagHistogramSettings_SlagRange", resourceCulture);
            }
        }
        
        public static string SlagHistogramSettings_SteelRange {
            get {
                return ResourceManager.GetString("SlagHistogramSettings_SteelRange", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Loaded_From_File and Saved_To_File keys use the SlagSetting_ prefix without a
        /// trailing s, unlike the SlagSettings_ keys below, and must be spelled that way to match
        /// their entries.
        /// </summary>
        public static string SlagSetting_Loaded_From_File {
            get {
                return ResourceManager.GetString("SlagSetting_Loaded_From_File", resourceCulture);
            }
        }
        
        public static string SlagSetting_Saved_To_File {
            get {
                return ResourceManager.GetString("SlagSetting_Saved_To_File", resourceCulture);
            }
        }
        
        public static string SlagSettings_ActivateAfter {
            get {
                return ResourceManager.GetString("SlagSettings_ActivateAfter", resourceCulture);
            }
        }
        
        public static string SlagSettings_Advanced {
            get {
                return ResourceManager.GetString("SlagSettings_Advanced", resourceCulture);
            }
        }
        
        public static string SlagSettings_AfterSlagDetectionAlarm {
            get {
                return ResourceManager.GetString("SlagSettings_AfterSlagDetectionAlarm", resourceCulture);
            }
        }
        
        public static string SlagSettings_Alarm {
            get {
                return ResourceManager.GetString("SlagSettings_Alarm", resourceCulture);
            }
        }
        
        public static string SlagSettings_AlarmThreshold {
            get {
                return ResourceManager.GetString("SlagSettings_AlarmThreshold", resourceCulture);
            }
        }
        
        public static string SlagSettings_Apply {
            get {
                return ResourceManager.GetString("SlagSettings_Apply", resourceCulture);
            }
        }
        
        public static string SlagSettings_Areas_linked_to_angle {
            get {
                return ResourceManager.GetString("SlagSettings_Areas_linked_to_angle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Keys in the SlagSettings_ group are read independently, so adding or changing one entry
        /// affects only the property that names that key.
        /// </summary>
        public static string SlagSettings_AsFileName {
            get {
                return ResourceManager.GetString("SlagSettings_AsFileName", resourceCulture);
            }
        }
        
        public static string SlagSettings_AutoIncrement {
            get {
                return ResourceManager.GetString("SlagSettings_AutoIncrement", resourceCulture);
            }
        }
        
        public static string SlagSettings_Automatic_Calculation {
            get {
                return ResourceManager.GetString("SlagSettings_Automatic_Calculation", resourceCulture);
            }
        }
        
        public static string SlagSettings_AutomaticallyTrackStream {
            get {
                return ResourceManager.GetString("SlagSettings_AutomaticallyTrackStream", resourceCulture);
            }
        }
        
        public static string SlagSettings_AutomaticOrAlarmTapEnd_Header {
            get {
                return ResourceManager.GetString("SlagSettings_AutomaticOrAlarmTapEnd_Header", resourceCulture);
            }
        }
        
        public static string SlagSettings_AutomaticTapDetection {
            get {
                return ResourceManager.GetString("SlagSettings_AutomaticTapDetection", resourceCulture);
            }
        }
        
        public static string SlagSettings_Browse {
            get {
                return ResourceManager.GetString("SlagSettings_Browse", resourceCulture);
            }
        }
        
        public static string SlagSettings_Calculated {
            get {
                return ResourceManager.GetString("SlagSettings_Calculated", resourceCulture);
            }
        }
        
        public static string SlagSettings_Camera {
            get {
                return ResourceManager.GetString("SlagSettings_Camera", resourceCulture);
            }
        }
        
        public static string SlagSettings_CameraShutter_Header {
            get {
                return ResourceManager.GetString("SlagSettings_CameraShutter_Header", resourceCulture);
            }
        }
        
        public static string SlagSettings_Cancel {
            get {
                return ResourceManager.GetString("SlagSettings_Cancel", resourceCulture);
            }
        }
        
        public static string SlagSettings_Colors {
            get {
                return ResourceManager.GetString("SlagSettings_Colors", resourceCulture);
            }
        }
        
        public static string SlagSettings_ColorSettings {
            get {
                return ResourceManager.GetString("SlagSettings_ColorSettings", resourceCulture);
            }
        }
        
        public static string SlagSettings_Custom_Emissivity {
            get {
                return ResourceManager.GetString("SlagSettings_Custom_Emissivity", resourceCulture);
            }
        }
        
        public static string SlagSettings_DefaultValue {
            get {
                return ResourceManager.GetString("SlagSettings_DefaultValue", resourceCulture);
            }
        }
        
        public static string SlagSettings_DetectEndOfTap {
            get {
                return ResourceManager.GetString("SlagSettings_DetectEndOfTap", resourceCulture);
            }
        }
        
        public static string SlagSettings_DetectionArea {
            get {
                return ResourceManager.GetString("SlagSettings_DetectionArea", resourceCulture);
            }
        }
        
        public static string SlagSettings_DetectSlag {
            get {
                return ResourceManager.GetString("SlagSettings_DetectSlag", resourceCulture);
            }
        }
        
        public static string SlagSettings_DetectSteel {
            get {
                return ResourceManager.GetString("SlagSettings_DetectSteel", resourceCulture);
            }
        }
        
        public static string SlagSettings_DetectType {
            get {
                return ResourceManager.GetString("SlagSettings_DetectType", resourceCulture);
            }
        }
        
        public static string SlagSettings_Device {
            get {
                return ResourceManager.GetString("SlagSettings_Device", resourceCulture);
            }
        }
        
        public static string SlagSettings_DeviceSettings {
            get {
                return ResourceManager.GetString("SlagSettings_DeviceSettings", resourceCulture);
            }
        }
        
        public static string SlagSettings_Disable_shutter_tap {
            get {
                return ResourceManager.GetString("SlagSettings_Disable_shutter_tap", resourceCulture);
            }
        }
        
        public static string SlagSettings_EndTapAfter {
            get {
                return ResourceManager.GetString("SlagSettings_EndTapAfter", resourceCulture);
            }
        }
        
        public static string SlagSettings_EndTapOnTrigger {
            get {
                return ResourceManager.GetString("SlagSettings_EndTapOnTrigger", resourceCulture);
            }
        }
        
        public static string SlagSettings_ExternalInput {
            get {
                return ResourceManager.GetString("SlagSettings_ExternalInput", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlagSettings_FPS, SlagSettings_FrameRate and SlagSettings_RecordingFps are three
        /// separate keys and can return three different texts.
        /// </summary>
        public static string SlagSettings_FPS {
            get {
                return ResourceManager.GetString("SlagSettings_FPS", resourceCulture);
            }
        }
        
        public static string SlagSettings_FrameRate {
            get {
                return ResourceManager.GetString("SlagSettings_FrameRate", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key ends in lowercase frames as written, and the literal must keep that spelling to
        /// name the same entry.
        /// </summary>
        public static string SlagSettings_frames {
            get {
                return ResourceManager.GetString("SlagSettings_frames", resourceCulture);
            }
        }
        
        public static string SlagSettings_ImageRotation {
            get {
                return ResourceManager.GetString("SlagSettings_ImageRotation", resourceCulture);
            }
        }
        
        public static string SlagSettings_ImportSlagSettingsFile {
            get {
                return ResourceManager.GetString("SlagSettings_ImportSlagSettingsFile", resourceCulture);
            }
        }
        
        public static string SlagSettings_InflationWidth {
            get {
                return ResourceManager.GetString("SlagSettings_InflationWidth", resourceCulture);
            }
        }
        
        /// <summary>
        /// The general DataPair error key and the Tap_Number variant below are separate entries, so
        /// each can carry its own message.
        /// </summary>
        public static string SlagSettings_IO_DataPair_Error_Message {
            get {
                return ResourceManager.GetString("SlagSettings_IO_DataPair_Error_Message", resourceCulture);
            }
        }
        
        public static string SlagSettings_IO_DataPair_Error_Message_Tap_Number {
            get {
                return ResourceManager.GetString("SlagSettings_IO_DataPair_Error_Message_Tap_Number", resourceCulture);
            }
        }
        
        public static string SlagSettings_LoadConfigurations {
            get {
                return ResourceManager.GetString("SlagSettings_LoadConfigurations", resourceCulture);
            }
        }
        
        /// <summary>
        /// The four LogInterval keys, Daily, Hourly, Monthly and Weekly, are looked up one at a
        /// time; each label comes only from its own entry.
        /// </summary>
        public static string SlagSettings_LogInterval_Daily {
            get {
                return ResourceManager.GetString("SlagSettings_LogInterval_Daily", resourceCulture);
            }
        }
        
        public static string SlagSettings_LogInterval_Hourly {
            get {
                return ResourceManager.GetString("SlagSettings_LogInterval_Hourly", resourceCulture);
            }
        }
        
        public static string SlagSettings_LogInterval_Monthly {
            get {
                return ResourceManager.GetString("SlagSettings_LogInterval_Monthly", resourceCulture);
            }
        }
        
        public static string SlagSettings_LogInterval_Weekly {
            get {
                return ResourceManager.GetString("SlagSettings_LogInterval_Weekly", resourceCulture);
            }
        }
        
        public static string SlagSettings_Manual {
            get {
                return ResourceManager.GetString("SlagSettings_Manual", resourceCulture);
            }
        }
        
        public static string SlagSettings_MeltmasterSteelTemperatureCalculation {
            get {
                return ResourceManager.GetString("SlagSettings_MeltmasterSteelTemperatureCalculation", resourceCulture);
            }
        }
        
        public static string SlagSettings_MinDetectionTemperature {
            get {
                return ResourceManager.GetString("SlagSettings_MinDetectionTemperature", resourceCulture);
            }
        }
        
        public static string SlagSettings_MinimumWidth {
            get {
                return ResourceManager.GetString("SlagSettings_MinimumWidth", resourceCulture);
            }
        }
        
        public static string SlagSettings_NetworkSettings {
            get {
                return ResourceManager.GetString("SlagSettings_NetworkSettings", resourceCulture);
            }
        }
        
        public static string SlagSettings_OK {
            get {
                return ResourceManager.GetString("SlagSettings_OK", resourceCulture);
            }
        }
        
        public static string SlagSettings_OnTrigger {
            get {
                return ResourceManager.GetString("SlagSettings_OnTrigger", resourceCulture);
            }
        }
        
        public static string SlagSettings_OverrideIOManagerSettings {
            get {
                return ResourceManager.GetString("SlagSettings_OverrideIOManagerSettings", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlagSettings_Overspill_Alarm and SlagSettings_Overspill_Alarm_Deactivation are distinct
        /// keys, and the longer one is not built from the shorter one.
        /// </summary>
        public static string SlagSettings_Overspill_Alarm {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Alarm", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Alarm_Deactivation {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Alarm_Deactivation", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Angle_Header {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Angle_Header", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Area {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Area", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Area_Header {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Area_Header", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Detection {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Detection", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Duration {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Duration", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Evaluation_Area {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Evaluation_Area", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Overspill validation keys, EvaluationROI, OverspillROI, Rois_Delete and SameROI,
        /// each name their own entry, so each can carry different message text.
        /// </summary>
        public static string SlagSettings_Overspill_EvaluationROI_Validation {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_EvaluationROI_Validation", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_OverspillROI_Validation {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_OverspillROI_Validation", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Pixels_Per_Degree {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Pixels_Per_Degree", resourceCulture);
            }
        }
        
        /// <summary>
        /// PositionX and PositionY are separate lookups and are not derived from one shared entry.
        /// </summary>
        public static string SlagSettings_Overspill_PositionX {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_PositionX", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_PositionY {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_PositionY", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Rois_Delete_Validation {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Rois_Delete_Validation", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_SameROI_Validation {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_SameROI_Validation", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Start_Delay {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Start_Delay", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Threshold {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Threshold", resourceCulture);
            }
        }
        
        /// <summary>
        /// Overspill_Zero_Angle and Overspill_Zero_Angle_Degree are two keys; the second is a
        /// separate entry and does not add text to the first.
        /// </summary>
        public static string SlagSettings_Overspill_Zero_Angle {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Zero_Angle", resourceCulture);
            }
        }
        
        public static string SlagSettings_Overspill_Zero_Angle_Degree {
            get {
                return ResourceManager.GetString("SlagSettings_Overspill_Zero_Angle_Degree", resourceCulture);
            }
        }
        
        public static string SlagSettings_PeakPickerSteelSmoothing {
            get {
                return ResourceManager.GetString("SlagSettings_PeakPickerSteelSmoothing", resourceCulture);
            }
        }
        
        public static string SlagSettings_PercentOfFrame {
            get {
                return ResourceManager.GetString("SlagSettings_PercentOfFrame", resourceCulture);
            }
        }
        
        public static string SlagSettings_PercentOfSlag {
            get {
                return ResourceManager.GetString("SlagSettings_PercentOfSlag", resourceCulture);
            }
        }
        
        public static string SlagSettings_PercentOfSteel {
            get {
                return ResourceManager.GetString("SlagSettings_PercentOfSteel", resourceCulture);
            }
        }
        
        public static string SlagSettings_PercentOfStream {
            get {
                return ResourceManager.GetString("SlagSettings_PercentOfStream", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key ends in lowercase pixels as written, and the literal must keep that spelling to
        /// name the same entry.
        /// </summary>
        public static string SlagSettings_pixels {
            get {
                return ResourceManager.GetString("SlagSettings_pixels", resourceCulture);
            }
        }
        
        public static string SlagSettings_RecordingFps {
            get {
                return ResourceManager.GetString("SlagSettings_RecordingFps", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlagSettings_RecordingFps and SlagSettings_RecordingFpsChange are distinct entries, as
        /// are RecordingSettings and RecordingSettingsChange below, so each can carry its own text.
        /// </summary>
        public static string SlagSettings_RecordingFpsChange {
            get {
                return ResourceManager.GetString("SlagSettings_RecordingFpsChange", resourceCulture);
            }
        }
        
        public static string SlagSettings_RecordingLocation {
            get {
                return ResourceManager.GetString("SlagSettings_RecordingLocation", resourceCulture);
            }
        }
        
        public static string SlagSettings_RecordingSettings {
            get {
                return ResourceManager.GetString("SlagSettings_RecordingSettings", resourceCulture);
            }
        }
        
        public static string SlagSettings_RecordingSettingsChange {
            get {
                return ResourceManager.GetString("SlagSettings_RecordingSettingsChange", resourceCulture);
            }
        }
        
        public static string SlagSettings_RecordTaps {
            get {
                return ResourceManager.GetString("SlagSettings_RecordTaps", resourceCulture);
            }
        }
        
        public static string SlagSettings_Reporting_Error_Message {
            get {
                return ResourceManager.GetString("SlagSettings_Reporting_Error_Message", resourceCulture);
            }
        }
        
        public static string SlagSettings_SaveConfigurations {
            get {
                return ResourceManager.GetString("SlagSettings_SaveConfigurations", resourceCulture);
            }
        }
        
        public static string SlagSettings_SaveFilesEvery {
            get {
                return ResourceManager.GetString("SlagSettings_SaveFilesEvery", resourceCulture);
            }
        }
        
        public static string SlagSettings_SaveInFolder {
            get {
                return ResourceManager.GetString("SlagSettings_SaveInFolder", resourceCulture);
            }
        }
        
        public static string SlagSettings_SaveSummaryToCsv {
            get {
                return ResourceManager.GetString("SlagSettings_SaveSummaryToCsv", resourceCulture);
            }
        }
        
        public static string SlagSettings_SaveTrendGraph {
            get {
                return ResourceManager.GetString("SlagSettings_SaveTrendGraph", resourceCulture);
            }
        }
        
        /// <summary>
        /// The SlagSettings_SDS keys that follow are separate from the shorter-named keys such as
        /// Slag_Detection and Slag_Display, so each can return different text.
        /// </summary>
        public static string SlagSettings_SDSDetection {
            get {
                return ResourceManager.GetString("SlagSettings_SDSDetection", resourceCulture);
            }
        }
        
        public static string SlagSettings_SDSDisplay {
            get {
                return ResourceManager.GetString("SlagSettings_SDSDisplay", resourceCulture);
            }
        }
        
        public static string SlagSettings_SDSFunctions {
            get {
                return ResourceManager.GetString("SlagSettings_SDSFunctions", resourceCulture);
            }
        }
        
        public static string SlagSettings_SDSOverspill_Header {
            get {
                return ResourceManager.GetString("SlagSettings_SDSOverspill_Header", resourceCulture);
            }
        }
        
        public static string SlagSettings_SDSRecording {
            get {
                return ResourceManager.GetString("SlagSettings_SDSRecording", resourceCulture);
            }
        }
        
        public static string SlagSettings_SDSReporting {
            get {
                return ResourceManager.GetString("SlagSettings_SDSReporting", resourceCulture);
            }
        }
        
        public static string SlagSettings_SDSSystem {
            get {
                return ResourceManager.GetString("SlagSettings_SDSSystem", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key ends in lowercase seconds as written, and the literal must keep that spelling to
        /// name the same entry.
        /// </summary>
        public static string SlagSettings_seconds {
            get {
                return ResourceManager.GetString("SlagSettings_seconds", resourceCulture);
            }
        }
        
        public static string SlagSettings_SelectedTagsHeader {
            get {
                return ResourceManager.GetString("SlagSettings_SelectedTagsHeader", resourceCulture);
            }
        }
        
        public static string SlagSettings_SelectReportContent {
            get {
                return ResourceManager.GetString("SlagSettings_SelectReportContent", resourceCulture);
            }
        }
        
        public static string SlagSettings_Settings {
            get {
                return ResourceManager.GetString("SlagSettings_Settings", resourceCulture);
            }
        }
        
        public static string SlagSettings_SettingsApplied {
            get {
                return ResourceManager.GetString("SlagSettings_SettingsApplied", resourceCulture);
            }
        }
        
        public static string SlagSettings_Slag {
            get {
                return ResourceManager.GetString("SlagSettings_Slag", resourceCulture);
            }
        }
        
        public static string SlagSettings_SlagAlarmHeader {
            get {
                return ResourceManager.GetString("SlagSettings_SlagAlarmHeader", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlagSettings_SlagDetectionAlarm and SlagSettings_SlagDetectionAlarms below differ only
        /// by the final s, yet they name two different entries.
        /// </summary>
        public static string SlagSettings_SlagDetectionAlarm {
            get {
                return ResourceManager.GetString("SlagSettings_SlagDetectionAlarm", resourceCulture);
            }
        }
        
        public static string SlagSettings_SlagDetectionAlarms {
            get {
                return ResourceManager.GetString("SlagSettings_SlagDetectionAlarms", resourceCulture);
            }
        }
        
        public static string SlagSettings_SlagDetectionWarning {
            get {
                return ResourceManager.GetString("SlagSettings_SlagDetectionWarning", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlagSettings_SlagEmissivity, SlagSettings_SteelEmissivity and
        /// SlagSettings_Custom_Emissivity are independent keys, each read through its own property.
        /// </summary>
        public static string SlagSettings_SlagEmissivity {
            get {
                return ResourceManager.GetString("SlagSettings_SlagEmissivity", resourceCulture);
            }
        }
        
        public static string SlagSettings_SlagHeader {
            get {
                return ResourceManager.GetString("SlagSettings_SlagHeader", resourceCulture);
            }
        }
        
        public static string SlagSettings_Steel {
            get {
                return ResourceManager.GetString("SlagSettings_Steel", resourceCulture);
            }
        }
        
        public static string SlagSettings_SteelAlarmHeader {
            get {
                return ResourceManager.GetString("SlagSettings_SteelAlarmHeader", resourceCulture);
            }
        }
        
        public static string SlagSettings_SteelEmissivity {
            get {
                return ResourceManager.GetString("SlagSettings_SteelEmissivity", resourceCulture);
            }
        }
        
        public static string SlagSettings_SteelHeader {
            get {
                return ResourceManager.GetString("SlagSettings_SteelHeader", resourceCulture);
            }
        }
        
        public static string SlagSettings_StreamTracking {
            get {
                return ResourceManager.GetString("SlagSettings_StreamTracking", resourceCulture);
            }
        }
        
        public static string SlagSettings_System {
            get {
                return ResourceManager.GetString("SlagSettings_System", resourceCulture);
            }
        }
        
        public static string SlagSettings_SystemSettings {
            get {
                return ResourceManager.GetString("SlagSettings_SystemSettings", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key keeps the spelling Increament, so the literal and the resource entry name must
        /// be changed together, or the lookup no longer names the same entry.
        /// </summary>
        public static string SlagSettings_Tap_Number_Auto_Increament_Error {
            get {
                return ResourceManager.GetString("SlagSettings_Tap_Number_Auto_Increament_Error", resourceCulture);
            }
        }
        
        public static string SlagSettings_TapDetection {
            get {
                return ResourceManager.GetString("SlagSettings_TapDetection", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlagSettings_TapEnd and SlagSettings_DetectEndOfTap are different keys, so the two can
        /// return different wording.
        /// </summary>
        public static string SlagSettings_TapEnd {
            get {
                return ResourceManager.GetString("SlagSettings_TapEnd", resourceCulture);
            }
        }
    }
}
