/*
 * Turns values of the camera's level-2 enumerations into display text by looking each one up in
 * DeviceStringResources. Each ToLocalisedString overload is an extension method on one enumeration
 * type, so callers write value.ToLocalisedString() and overload resolution picks the matching
 * switch. The overloads share no state and need no call order. Every one returns the resource
 * property for the values it lists and an empty string for any other value, including an integer
 * cast into the enum that matches no member.
 */
using DalneTec.Devices.Api.Resources;


namespace DalneTec.Devices.Api
{
    using DalneTec.Devices.Api.Level2;

    /// <summary>
    /// Class DeviceExtensions.
    /// </summary>
    public static class DeviceExtensions
    {
        /// <summary>
        /// Values to localised string.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>System.String.</returns>
        public static string ToLocalisedString(this DeviceCameraLevel2Enumerations.AnalogInputFunctions param)
        {
            // Only BackgroundTemperature has text. Any member not listed here falls to the
            // default, so a new AnalogInputFunctions member shows as blank text until a case is
            // added for it.
            switch (param)
            {
                case DeviceCameraLevel2Enumerations.AnalogInputFunctions.BackgroundTemperature:
                    return DeviceStringResources.ARCAnalogInputFunctions_BackgroundTemperature;
                default:
                    // The result is an empty string rather than null or an exception, so callers
                    // get a usable string for every input. Blank output is the only sign that a
                    // value has no case.
                    return "";
            }
        }

        /// <summary>
        /// Values to localised string.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>System.String.</returns>
        public static string ToLocalisedString(this DeviceCameraLevel2Enumerations.AnalogOutputFunctions param)
        {
            // Five of the output functions have text. A value outside these cases, such as one
            // cast from an unexpected integer, returns an empty string.
            switch (param)
            {
                case DeviceCameraLevel2Enumerations.AnalogOutputFunctions.CameraAmbientT:
                    return DeviceStringResources.ARCAnalogOutputFunctions_CameraAmbientT;
                // Max, Mean and Min use the general Max, Mean and Min resources rather than
                // ARCAnalogOutputFunctions_ entries. Changing those resources therefore also
                // changes any other text that reads them.
                case DeviceCameraLevel2Enumerations.AnalogOutputFunctions.Max:
                    return DeviceStringResources.Max;
                case DeviceCameraLevel2Enumerations.AnalogOutputFunctions.Mean:
                    return DeviceStringResources.Mean;
                case DeviceCameraLevel2Enumerations.AnalogOutputFunctions.Min:
                    return DeviceStringResources.Min;
                case DeviceCameraLevel2Enumerations.AnalogOutputFunctions.UserTimeFunction:
                    return DeviceStringResources.ARCAnalogOutputFunctions_UserTimeFunction;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Values to localised string.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>System.String.</returns>
        public static string ToLocalisedString(this DeviceCameraLevel2Enumerations.AnalogRange param)
        {
            // Zero and Four are the only ranges with text. The resource names carry the
            // ARCAnalogRange_ prefix, so edit those entries to change the wording.
            switch (param)
            {
                case DeviceCameraLevel2Enumerations.AnalogRange.Zero:
                    return DeviceStringResources.ARCAnalogRange_Zero;
                case DeviceCameraLevel2Enumerations.AnalogRange.Four:
                    return DeviceStringResources.ARCAnalogRange_Four;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Values to localised string.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>System.String.</returns>
        public static string ToLocalisedString(this DeviceCameraLevel2Enumerations.DigitalInputFunctions param)
        {
            // NUCInhibit is the only digital input function with text, and every other value
            // returns an empty string.
            switch (param)
            {
                case DeviceCameraLevel2Enumerations.DigitalInputFunctions.NUCInhibit:
                    return DeviceStringResources.ARCDigitalInputFunctions_NUCInhibit;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Values to localised string.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>System.String.</returns>
        public static string ToLocalisedString(this DeviceCameraLevel2Enumerations.DigitalOutputFunctions param)
        {
            // Each of the five alarm functions has its own ARCDigitalOutputFunctions_ resource,
            // unlike the analog outputs, whose Max, Mean and Min share general strings.
            switch (param)
            {
                case DeviceCameraLevel2Enumerations.DigitalOutputFunctions.CameraAmbientAlarm:
                    return DeviceStringResources.ARCDigitalOutputFunctions_CameraAmbientAlarm;
                case DeviceCameraLevel2Enumerations.DigitalOutputFunctions.MaxAlarm:
                    return DeviceStringResources.ARCDigitalOutputFunctions_MaxAlarm;
                case DeviceCameraLevel2Enumerations.DigitalOutputFunctions.MeanAlarm:
                    return DeviceStringResources.ARCDigitalOutputFunctions_MeanAlarm;
                case DeviceCameraLevel2Enumerations.DigitalOutputFunctions.MinAlarm:
                    return DeviceStringResources.ARCDigitalOutputFunctions_MinAlarm;
                case DeviceCameraLevel2Enumerations.DigitalOutputFunctions.UserTimeFuncAlarm:
                    return DeviceStringResources.ARCDigitalOutputFunctions_UserTimeFuncAlarm;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Values to localised string.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>System.String.</returns>
        public static string ToLocalisedString(this DeviceCameraLevel2Enumerations.DigitalOutputAlarm param)
        {
            // DigitalOutputAlarm values take their text from resources named
            // ARCDigitalOutputTypes_, not ARCDigitalOutputAlarm_, so search for that prefix when
            // editing the wording.
            switch (param)
            {
                case DeviceCameraLevel2Enumerations.DigitalOutputAlarm.High:
                    return DeviceStringResources.ARCDigitalOutputTypes_High;
                case DeviceCameraLevel2Enumerations.DigitalOutputAlarm.Low:
                    return DeviceStringResources.ARCDigitalOutputTypes_Low;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Values to localised string.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>System.String.</returns>
        public static string ToLocalisedString(this DeviceCameraLevel2Enumerations.DigitalOutputActive param)
        {
            // Open and Closed are the only states with text. A value cast from an integer that is
            // neither returns an empty string.
            switch (param)
            {
                case DeviceCameraLevel2Enumerations.DigitalOutputActive.Open:
                    return DeviceStringResources.ARCDigitalOutputActive_Open;
                case DeviceCameraLevel2Enumerations.DigitalOutputActive.Closed:
                    return DeviceStringResources.ARCDigitalOutputActive_Closed;
                default:
                    return "";
            }
        }
    }
}
