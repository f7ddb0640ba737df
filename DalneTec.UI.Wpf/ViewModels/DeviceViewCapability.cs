using System;
using System.Collections.Generic;
using System.Linq;
using DalneTec.Common.DeviceInformation;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Determines device capabilities based on their device type and sub type to integrated views.
    /// This static class uses hash set type validation to get better performance.
    /// </summary>
    public static class DeviceViewCapability
    {
        #region Properties

        private static readonly HashSet<string> ThermalCameraDevices = new HashSet<string>()
        {
            "BelCamera",
            "EberCamera",
            "DanuCamera",
            "CameraSimulator",
            "PlaybackDevice"
        };

        private static readonly HashSet<string> ScannerDevices = new HashSet<string>()
        {
            "System5",
            "LMG"
        };

        private static readonly HashSet<string> ActuatorDevices = new HashSet<string>()
        {
            "Actuator"
        };

        private static readonly HashSet<string> SDSCameraDevices = new HashSet<string>()
        {
            "BelCamera",
            "DanuCamera",
            "CameraSimulator",
            "PlaybackDevice"
        };

        #endregion

        #region Methods

        /// <summary>
        /// Checks device capability against a specific view policy.
        /// Uses a switch over the DisplayView enum cases.
        /// </summary>
        public static bool SupportsView(DeviceInformation device, DisplayView viewType)
        {
            if (device == null)
            {
                return false;
            }

            switch (viewType)
            {
                case DisplayView.ThermalImage:
                // These three views share the thermal camera device type list.
                case DisplayView.VALVOBEX_Package:
                case DisplayView.Garsatec_Package:
                    return ThermalCameraDevices.Contains(device.Type);
                case DisplayView.Scanner:
                    return ScannerDevices.Contains(device.Type);
                case DisplayView.Actuator:
                    return ActuatorDevices.Contains(device.Type);
                case DisplayView.SmartTrigger:
                    // Smart trigger support depends only on the exact sub type string, not on the
                    // device type.
                    return device.SubType == "SPOT+";
                case DisplayView.SDS:
                    return IsSDSCompatible(device);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Filters device collection using LINQ Where clause with SupportsView lambda.
        /// </summary>
        public static IEnumerable<DeviceInformation> GetCompatibleDevices(
            IEnumerable<DeviceInformation> devices,
            DisplayView viewType)
        {
            // Filtering is deferred, so SupportsView runs each time the result is enumerated.
            return devices.Where(d => SupportsView(d, viewType));
        }

        /// <summary>
        /// Validates SDS capability using dual criteria:
        /// 1. Device type must be in SDSCameraDevices HashSet
        /// 2. Device.SubType must parse to valid SDSSupportedDevices enum
        /// </summary>
        private static bool IsSDSCompatible(DeviceInformation device)
        {
            if (!SDSCameraDevices.Contains(device.Type))
            {
                return false;
            }

            SDSSupportedDevices sdsEnum;
            return Enum.TryParse(device.SubType, out sdsEnum);
        }

        #endregion
    }
}
