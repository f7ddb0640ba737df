using System;
using Resources = DalneTec.Devices.Actuator.Api.Resources;

namespace DalneTec.Devices.Actuator.Api
{
    /// <summary>
    /// Extension methods
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Convert the ScanCompletionMode to a localised string
        /// </summary>
        /// <param name="scanMode">the ScanCompletionMode</param>
        /// <returns>the localised string</returns>
        public static string ToLocalisedString(this ScanCompletionMode scanMode)
        {
            // Display names come from the resource table and follow the current UI culture unless
            // StringResources.Culture is set.
            switch (scanMode)
            {
                case ScanCompletionMode.Extrusion:
                    return Resources.StringResources.ScanCompletion_Extrusion;
                case ScanCompletionMode.Billet:
                    return Resources.StringResources.ScanCompletion_Billet;
                case ScanCompletionMode.HotSpot:
                    return Resources.StringResources.ScanCompletion_HotSpot;
                default:
                    // Any value not listed, such as one cast from an integer or a member added to
                    // the enum later, throws instead of falling back to a name.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Convert the ScanTriggerMode to a localised string
        /// </summary>
        /// <param name="triggerMode">the ScanTriggerMode</param>
        /// <returns>the localised string</returns>
        public static string ToLocalisedString(this ScanTriggerMode triggerMode)
        {
            switch (triggerMode)
            {
                case ScanTriggerMode.Manual:
                    return Resources.StringResources.ScanTrigger_Manual;
                case ScanTriggerMode.Threshold:
                    return Resources.StringResources.ScanTrigger_Threshold;
                case ScanTriggerMode.Interval:
                    return Resources.StringResources.ScanTrigger_Interval;
                default:
                    // Adding a ScanTriggerMode member needs a matching case and resource string,
                    // or this throws.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Convert the SpotDeviceType to a localised string
        /// </summary>
        /// <param name="deviceType">the SpotDeviceType</param>
        /// <returns>the localised string</returns>
        public static string ToLocalisedString(this SpotDeviceType deviceType)
        {
            // Unlike the scan modes, these names are fixed text that is never localised.
            switch (deviceType)
            {
                case SpotDeviceType.ALEQS:
                    /// The string representation of the SpotDeviceType.ALEQS value (an enumerated value used by the ALEQS device). Must be exactly as is specified (ie. "ALEQS")
                    return "ALEQS";
                case SpotDeviceType.R210:
                    /// The string representation of the SpotDeviceType.R210 value (an enumerated value used by the R210 device). Must be exactly as is specified (ie. "R210")
                    return "R210";
                case SpotDeviceType.M210:
                    /// The string representation of the SpotDeviceType.M210 value (an enumerated value used by the M210 device). Must be exactly as is specified (ie. "M210")
                    return "M210";
                case SpotDeviceType.M_R160:
                    /// The string representation of the SpotDeviceType.M_R160 value (an enumerated value used by the 'M' plus 'R160' devices). Must be exactly as is specified (ie. "M/R160")
                    return "M/R160";
                case SpotDeviceType.M_R100:
                    /// The string representation of the SpotDeviceType.M_R100 value (an enumerated value used by the 'M' plus 'R100' devices). Must be exactly as is specified (ie. "M/R100")
                    return "M/R100";

                default:
                    // Throws for any SpotDeviceType value without a case, so a new member needs
                    // its exact text added here.
                    throw new NotImplementedException();
            }
        }
    }
}
