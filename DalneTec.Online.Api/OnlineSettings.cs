/*
 * Lazily loads communication settings from an XML file under the common application data folder
 * and caches them in a static field. Read returns the document as text, or null when the file is
 * missing or unreadable. The getter parses that text and falls back to new default settings when
 * parsing yields null.
 */
using System;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using DalneTec.Common;
using DalneTec.Common.Settings;
using System.Xml.Linq;

namespace DalneTec.Online.Api
{
    public class OnlineSettings
    {
        private const string CommunicationSettingsKey = "CommunicationSettings";

        private static CommunicationSettings _communicationSettings;

        public static CommunicationSettings CommunicationSettings
        {
            get
            {
                // Once a value is stored it is never reloaded, so later edits to the file take
                // effect only in a new process.
                if (_communicationSettings == null)
                {
                    _communicationSettings = CommunicationSettings.FromString(Read(CommunicationSettingsKey)) ??
                                      new CommunicationSettings();
                }

                return _communicationSettings;
            }
        }

        static string _solutionRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                          "DalneTec");

        /// <summary>
        /// Static initializers run in textual order, so this field must stay below
        /// _solutionRootPath, which it builds on.
        /// </summary>
        static string _configPath = Path.Combine(_solutionRootPath, "ImageProV2");

        private static string Read(string path)
        {
            string data;          
            // The file name is the key plus .xml; for example, CommunicationSettings is read from
            // CommunicationSettings.xml in the config folder.
            if (File.Exists(Path.Combine(_configPath, path + ".xml")))
            {
                try
                {
                    data = XDocument.Load(Path.Combine(_configPath, path + ".xml")).ToString();
                }
                catch (Exception ex)
                {
                    // A load or parse failure is logged and gives null, the same result as a
                    // missing file.
                    ErrorLogService.Error(typeof(OnlineSettings), "Error when reading from xml " + ex.Message);
                    data = null;
                }
            }
            else
            {
                return null;
            }

            return data;
        }
    }
}
