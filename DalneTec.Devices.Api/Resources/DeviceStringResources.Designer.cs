namespace DalneTec.Devices.Api.Resources
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public class DeviceStringResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("DalneTec.Devices.Api.Resources.DeviceStringResources", typeof(DeviceStringResources).Assembly);

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string ARCAnalogInputFunctions_BackgroundTemperature => ResourceManager.GetString("ARCAnalogInputFunctions_BackgroundTemperature", Culture);

        public static string ARCAnalogOutputFunctions_CameraAmbientT => ResourceManager.GetString("ARCAnalogOutputFunctions_CameraAmbientT", Culture);

        public static string ARCAnalogOutputFunctions_UserTimeFunction => ResourceManager.GetString("ARCAnalogOutputFunctions_UserTimeFunction", Culture);

        public static string ARCAnalogRange_Four => ResourceManager.GetString("ARCAnalogRange_Four", Culture);

        public static string ARCAnalogRange_Zero => ResourceManager.GetString("ARCAnalogRange_Zero", Culture);

        public static string ARCDigitalInputFunctions_NUCInhibit => ResourceManager.GetString("ARCDigitalInputFunctions_NUCInhibit", Culture);

        public static string ARCDigitalOutputActive_Closed => ResourceManager.GetString("ARCDigitalOutputActive_Closed", Culture);

        public static string ARCDigitalOutputActive_Open => ResourceManager.GetString("ARCDigitalOutputActive_Open", Culture);

        public static string ARCDigitalOutputFunctions_CameraAmbientAlarm => ResourceManager.GetString("ARCDigitalOutputFunctions_CameraAmbientAlarm", Culture);

        public static string ARCDigitalOutputFunctions_MaxAlarm => ResourceManager.GetString("ARCDigitalOutputFunctions_MaxAlarm", Culture);

        public static string ARCDigitalOutputFunctions_MeanAlarm => ResourceManager.GetString("ARCDigitalOutputFunctions_MeanAlarm", Culture);

        public static string ARCDigitalOutputFunctions_MinAlarm => ResourceManager.GetString("ARCDigitalOutputFunctions_MinAlarm", Culture);

        public static string ARCDigitalOutputFunctions_UserTimeFuncAlarm => ResourceManager.GetString("ARCDigitalOutputFunctions_UserTimeFuncAlarm", Culture);

        public static string ARCDigitalOutputTypes_High => ResourceManager.GetString("ARCDigitalOutputTypes_High", Culture);

        public static string ARCDigitalOutputTypes_Low => ResourceManager.GetString("ARCDigitalOutputTypes_Low", Culture);

        public static string Max => ResourceManager.GetString("Max", Culture);

        public static string Mean => ResourceManager.GetString("Mean", Culture);

        public static string Min => ResourceManager.GetString("Min", Culture);
    }
}
