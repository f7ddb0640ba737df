/*
 * Provides SpotPro's settings store, keeping each named setting as an XML file in a SpotPro folder
 * under the solution root. It also supplies the product code and the defaults for devices, data
 * logging, data management, the supported device list and the trial device count. Read returns
 * null when a file is missing or cannot be parsed. Write ignores null input and swallows any
 * failure.
 */
using DalneTec.Common;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common.Settings;
using DalneTec.UI.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace SpotPro
{
    class Settings : SettingsBase
    {
        private string _settingsFolder;
        /// <summary>
        /// Only true loads registry settings at construction; App passes false and the Bootstrapper
        /// passes true.
        /// </summary>
        public Settings(bool canLoadRegistry)
        {
            _solutionName = "SpotPro";
            // Sets the static solution name on SolutionConfig, which is shared across the process.
            SolutionConfig.SolutionName = _solutionName;
            _settingsFolder = Path.Combine(DalneTec.Common.Constant.Constants.SolutionRootPath, _solutionName);
            if (canLoadRegistry)
            {
                LoadRegistrySettings();
            }
        }

        public override ProductCode ProductCode
        {
            get
            {
                return ProductCode.SpotPro_1;
            }
        }

        protected override string Read(string path)
        {
            // For a path such as "Display", this reads <settings folder>\Display.xml.
            if (File.Exists(Path.Combine(_settingsFolder, path + ".xml")))
            {
                try
                {
                    // Loading and then calling ToString returns the XML as reformatted text; a
                    // file that fails to parse is treated like a missing one.
                    return XDocument.Load(Path.Combine(_settingsFolder, path + ".xml")).ToString();
                }
                catch (Exception)
                {
                    return null;
                }

            }
            return null;
        }

        protected override void Write(string path, string value)
        {
            if (value != null && path != null)
            {
                try
                {
                    // The folder is created on the first write.
                    if (!Directory.Exists(_settingsFolder))
                    {
                        Directory.CreateDirectory(_settingsFolder);
                    }

                    // Parse throws on text that is not XML, and the empty catch then means nothing
                    // is written.
                    XDocument doc = XDocument.Parse(value);
                    doc.Save(Path.Combine(_settingsFolder, path + ".xml"));
                }
                catch (Exception)
                {
                }
            }
        }

        protected override DalneTec.Common.Settings.DeviceSettings DefaultDeviceSettings()
        {
            return new DalneTec.Common.Settings.DeviceSettings();
        }

        protected override DataLogSettings DefaultLogSettings()
        {
            return new DataLogSettings(true, 100, 100, "C:\\Land\\SpotPro\\Data",90,"Archive",false, 200,"C:\\Land\\SpotPro\\Archive",false);
        }

        protected override IEnumerable<string> DefaultSupportedDevices()
        {
            return new List<string> { "SPOT", "Actuator", "LMG" };
        }


        protected override int DefaultNumberOfDevicesOnTrialMode()
        {
            // SetupManager also falls back to four devices when it cannot read a license.
            return 4;
        }

        protected override DataManagementSettings DefaultDataManagementSettings()
        {
            return new DataManagementSettings(DalneTec.DALTATO.Common.DBType.SQLLite.ToString(), true, DalneTec.Common.Constant.Constants.SolutionRootPath + _solutionName, "C:\\Land\\SpotPro\\Data", "", "", false, false);
            
        }
    }

}
