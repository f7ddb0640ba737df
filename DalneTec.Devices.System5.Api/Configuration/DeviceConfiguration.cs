/*
 * Holds a fixed description of the device API, with a category and version strings exposed as
 * read-only properties. The constructor sets the category to Instrument and the SDK version from
 * the running assembly.
 */
using System.Reflection;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api;

namespace DalneTec.Devices.System5.Api.Configuration
{
    /// <summary>
    /// Device configuration
    /// </summary>
    internal class DeviceConfiguration
    {
        /// <summary>
        /// Private variables
        /// </summary>
        private DeviceLevel1Enumerations.DeviceCategory _deviceCategory;
        private string _deviceType;
        private string _versionSDK, _versionDevice, _versionDeviceFirmware;

        /// <summary>
        /// public properties
        /// </summary>
        public DeviceLevel1Enumerations.DeviceCategory DeviceCategory { get { return _deviceCategory; } }
        public string VersionSDK { get { return _versionSDK; } }
        public string VersionDevice { get { return _versionDevice; } }
        public string VersionDeviceFirmware { get { return _versionDeviceFirmware; } }

        /// <summary>
        /// device configuration constructor
        /// </summary>
        public DeviceConfiguration()
        {
            // Every instance reports the Instrument category, whatever device it describes.
            _deviceCategory = DeviceLevel1Enumerations.DeviceCategory.Instrument;   
            _versionSDK = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
