namespace DalneTec.UI.Wpf.Resources {
    using System;
    
    
    public partial class StringResources {
        
        /// <summary>
        ///   Looks up a localized string similar to Single JPEG Frame.
        /// </summary>
        public static string VideoRecordingSettings_SingleFrameJPEG {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_SingleFrameJPEG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start At:.
        /// </summary>
        public static string VideoRecordingSettings_StartAt {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_StartAt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop At:.
        /// </summary>
        public static string VideoRecordingSettings_StopAt {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_StopAt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop Recording.
        /// </summary>
        public static string VideoRecordingSettings_StopRecording {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_StopRecording", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop Recording After Signal.
        /// </summary>
        public static string VideoRecordingSettings_StopSignalRecording {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_StopSignalRecording", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Record from:.
        /// </summary>
        public static string VideoRecordingSettings_TimedAcquisitionRecordFrom {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TimedAcquisitionRecordFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video Recording Settings.
        /// </summary>
        public static string VideoRecordingSettings_Title {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image recording is triggered when:.
        /// </summary>
        public static string VideoRecordingSettings_TriggeredWhen {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggeredWhen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Equal.
        /// </summary>
        public static string VideoRecordingSettings_TriggerEqual {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggerEqual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Record On Event.
        /// </summary>
        public static string VideoRecordingSettings_TriggerEventRecording {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggerEventRecording", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inside range.
        /// </summary>
        public static string VideoRecordingSettings_TriggerInsideRange {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggerInsideRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is no longer active.
        /// </summary>
        public static string VideoRecordingSettings_TriggerIsNoLongerActive {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggerIsNoLongerActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Equal.
        /// </summary>
        public static string VideoRecordingSettings_TriggerNotEqual {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggerNotEqual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outside range.
        /// </summary>
        public static string VideoRecordingSettings_TriggerOutsideRange {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggerOutsideRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Post record time (seconds):.
        /// </summary>
        public static string VideoRecordingSettings_TriggerPostRecordTime {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggerPostRecordTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pre record time (seconds):.
        /// </summary>
        public static string VideoRecordingSettings_TriggerPreRecordTime {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggerPreRecordTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Record from:.
        /// </summary>
        public static string VideoRecordingSettings_TriggerRecordFrom {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggerRecordFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trigger recording delay time (seconds):.
        /// </summary>
        public static string VideoRecordingSettings_TriggerRecordingDelay {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggerRecordingDelay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Value changes two times in a row.
        /// </summary>
        public static string VideoRecordingSettings_TriggerValueChanged {
            get {
                return ResourceManager.GetString("VideoRecordingSettings_TriggerValueChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Temperature.
        /// </summary>
        public static string VideoStatusControl_Lens_Temperature {
            get {
                return ResourceManager.GetString("VideoStatusControl_Lens_Temperature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note: RTSP streaming is only available for the InfRec? R400HD/R500 and FLIR? T1K/T1K+/T Max? cameras..
        /// </summary>
        public static string VideoStreamings_Rtsp_Note {
            get {
                return ResourceManager.GetString("VideoStreamings_Rtsp_Note", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client URL.
        /// </summary>
        public static string VideoStreamSettings_ClientUrl {
            get {
                return ResourceManager.GetString("VideoStreamSettings_ClientUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy the URL to the clipboard.
        /// </summary>
        public static string VideoStreamSettings_CopyURL_Tooltip {
            get {
                return ResourceManager.GetString("VideoStreamSettings_CopyURL_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable RTSP streaming.
        /// </summary>
        public static string VideoStreamSettings_EnableRtspStreaming {
            get {
                return ResourceManager.GetString("VideoStreamSettings_EnableRtspStreaming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable video streaming.
        /// </summary>
        public static string VideoStreamSettings_EnableStreaming {
            get {
                return ResourceManager.GetString("VideoStreamSettings_EnableStreaming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Encoding.
        /// </summary>
        public static string VideoStreamSettings_Encoding_Header {
            get {
                return ResourceManager.GetString("VideoStreamSettings_Encoding_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note: If the frame rate is set too high the client may be unable to receive all of the frames due to bandwidth, processing or wifi limitations..
        /// </summary>
        public static string VideoStreamSettings_Encoding_Note {
            get {
                return ResourceManager.GetString("VideoStreamSettings_Encoding_Note", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Frame rate (fps):.
        /// </summary>
        public static string VideoStreamSettings_FrameRate {
            get {
                return ResourceManager.GetString("VideoStreamSettings_FrameRate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware acceleration support:.
        /// </summary>
        public static string VideoStreamSettings_Hardware_Acceleration {
            get {
                return ResourceManager.GetString("VideoStreamSettings_Hardware_Acceleration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Listen mode.
        /// </summary>
        public static string VideoStreamSettings_ListenMode {
            get {
                return ResourceManager.GetString("VideoStreamSettings_ListenMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color palette:.
        /// </summary>
        public static string VideoStreamSettings_Palette {
            get {
                return ResourceManager.GetString("VideoStreamSettings_Palette", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RTSP client URL.
        /// </summary>
        public static string VideoStreamSettings_RtspClientUri {
            get {
                return ResourceManager.GetString("VideoStreamSettings_RtspClientUri", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scale max (%):.
        /// </summary>
        public static string VideoStreamSettings_ScaleMax {
            get {
                return ResourceManager.GetString("VideoStreamSettings_ScaleMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scale min (%):.
        /// </summary>
        public static string VideoStreamSettings_ScaleMin {
            get {
                return ResourceManager.GetString("VideoStreamSettings_ScaleMin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Streaming source:.
        /// </summary>
        public static string VideoStreamSettings_StreamSource {
            get {
                return ResourceManager.GetString("VideoStreamSettings_StreamSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video Streaming Settings.
        /// </summary>
        public static string VideoStreamSettings_Title {
            get {
                return ResourceManager.GetString("VideoStreamSettings_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View.
        /// </summary>
        public static string View {
            get {
                return ResourceManager.GetString("View", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;affix&gt;help&lt;/affix&gt;.
        /// </summary>
        public static string ViewBindings {
            get {
                return ResourceManager.GetString("ViewBindings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add View.
        /// </summary>
        public static string ViewConfiguration_AddViewTooltip {
            get {
                return ResourceManager.GetString("ViewConfiguration_AddViewTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Views.
        /// </summary>
        public static string Views {
            get {
                return ResourceManager.GetString("Views", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string ViewsWindow_CancelButton {
            get {
                return ResourceManager.GetString("ViewsWindow_CancelButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        public static string ViewsWindow_SaveButton {
            get {
                return ResourceManager.GetString("ViewsWindow_SaveButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Views.
        /// </summary>
        public static string ViewsWindow_Title {
            get {
                return ResourceManager.GetString("ViewsWindow_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View type.
        /// </summary>
        public static string ViewType {
            get {
                return ResourceManager.GetString("ViewType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for data logging settings.
        /// </summary>
        public static string Waiting_For_Data_Logging {
            get {
                return ResourceManager.GetString("Waiting_For_Data_Logging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for Video Recording.
        /// </summary>
        public static string Waiting_For_Recording {
            get {
                return ResourceManager.GetString("Waiting_For_Recording", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete the selected user?.
        /// </summary>
        public static string WantTodeleteTheSelectedUser {
            get {
                return ResourceManager.GetString("WantTodeleteTheSelectedUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to revert all the configurations and restart Insight?
        ///Save will be disabled..
        /// </summary>
        public static string WantToResetUserSettings {
            get {
                return ResourceManager.GetString("WantToResetUserSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warning.
        /// </summary>
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wavelength.
        /// </summary>
        public static string Wavelength {
            get {
                return ResourceManager.GetString("Wavelength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Week.
        /// </summary>
        public static string Week {
            get {
                return ResourceManager.GetString("Week", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Width.
        /// </summary>
        public static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Width.
        /// </summary>
        public static string WidthScale {
            get {
                return ResourceManager.GetString("WidthScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Window Compensation Factor.
        /// </summary>
        public static string WindowCompensationFactor {
            get {
                return ResourceManager.GetString("WindowCompensationFactor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows.
        /// </summary>
        public static string Windows {
            get {
                return ResourceManager.GetString("Windows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compensation factor affects the radiometric accuracy and isn&apos;t a part of the Insight recipe, i.e., the same setting will be stored no matter which recipe is opened..
        /// </summary>
        public static string WindowTransmissionFactorValidationInCamera {
            get {
                return ResourceManager.GetString("WindowTransmissionFactorValidationInCamera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong password.
        /// </summary>
        public static string WrongPassword {
            get {
                return ResourceManager.GetString("WrongPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to X-Axis.
        /// </summary>
        public static string XAxis {
            get {
                return ResourceManager.GetString("XAxis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to XML.
        /// </summary>
        public static string XML {
            get {
                return ResourceManager.GetString("XML", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From: {0}.
        ///The Version is not supported by the SDK..
        /// </summary>
        public static string XMLError {
            get {
                return ResourceManager.GetString("XMLError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to XML File.
        /// </summary>
        public static string XMLFile {
            get {
                return ResourceManager.GetString("XMLFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Y-Axis.
        /// </summary>
        public static string YAxis {
            get {
                return ResourceManager.GetString("YAxis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Y-axis scale mode.
        /// </summary>
        public static string YAxisScaleMode {
            get {
                return ResourceManager.GetString("YAxisScaleMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Year.
        /// </summary>
        public static string Year {
            get {
                return ResourceManager.GetString("Year", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Years.
        /// </summary>
        public static string Years {
            get {
                return ResourceManager.GetString("Years", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You must enter an IP address..
        /// </summary>
        public static string You_must_enter_an_IP_address {
            get {
                return ResourceManager.GetString("You_must_enter_an_IP_address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 中文正體.
        /// </summary>
        public static string zh_CHT {
            get {
                return ResourceManager.GetString("zh_CHT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zone.
        /// </summary>
        public static string Zone {
            get {
                return ResourceManager.GetString("Zone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zone number.
        /// </summary>
        public static string ZoneNumber {
            get {
                return ResourceManager.GetString("ZoneNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zone number already exist.
        /// </summary>
        public static string ZoneNumberAlreadyExist {
            get {
                return ResourceManager.GetString("ZoneNumberAlreadyExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zones.
        /// </summary>
        public static string ZonesAndAlarmsHeader {
            get {
                return ResourceManager.GetString("ZonesAndAlarmsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customized alarms wizard.
        /// </summary>
        public static string ZonesAndAlarmWizard {
            get {
                return ResourceManager.GetString("ZonesAndAlarmWizard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom Level.
        /// </summary>
        public static string Zoom {
            get {
                return ResourceManager.GetString("Zoom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom in.
        /// </summary>
        public static string Zoom_In {
            get {
                return ResourceManager.GetString("Zoom_In", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom out.
        /// </summary>
        public static string Zoom_Out {
            get {
                return ResourceManager.GetString("Zoom_Out", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset zoom.
        /// </summary>
        public static string Zoom_Reset {
            get {
                return ResourceManager.GetString("Zoom_Reset", resourceCulture);
            }
        }
    }
}
