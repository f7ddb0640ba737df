/*
 * Finds data-logger and recording-database plugins through MEF and hands out instances by a
 * database type key. Run must be called first: it builds a directory catalog, composes this object
 * so that the two ImportMany collections are filled, and writes any composition error to the
 * console instead of throwing. The getters then search those collections by the DBType metadata.
 * Logger lookups map XML, CSV and TSV to one "FileLogger" key, while recording lookups use the key
 * as given. Because the imports are Lazy, a plugin object is created only when its Value is first
 * read.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.IO;

namespace DalneTec.Tags
{
    /// <summary>
    /// Shared creation policy means MEF gives every importer of IDatabasePluginHost the same host
    /// object, so Run composes one set of plugins for all of them.
    /// </summary>
    [Export(typeof(IDatabasePluginHost))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DatabasePluginHost : IDatabasePluginHost
    {
        /// <summary>
        /// Filled by ComposeParts in Run and empty or unset before it. Each entry carries
        /// IDatabaseOperation metadata whose DBType the lookups compare against.
        /// </summary>
        [ImportMany]
        IEnumerable<Lazy<IDataLogger, IDatabaseOperation>> Dataloggingoperations { get; set; }
        [ImportMany]
        IEnumerable<Lazy<IRecordingDB, IDatabaseOperation>> Recordingoperations { get; set; }

        /// <summary>
        /// Kept so the catalog and composed parts stay alive after Run returns.
        /// </summary>
        private CompositionContainer _container;

        public void Run()
        {
            // Loads plugins only from assemblies beside this one whose names match
            // DalneTec.DataLoggers.*.dll.
            var catalog = new DirectoryCatalog(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DalneTec.DataLoggers.*.dll");
            _container = new CompositionContainer(catalog);
            try
            {
                _container.ComposeParts(this);
            }
            catch (CompositionException compositionException)
            {
                Console.WriteLine(compositionException.ToString());
            }
        }

        public IDataLogger GetLoggingInstance(string DBType)
        {
            IDataLogger loggerObject = null;

            // Takes the first plugin whose metadata matches. A Lazy caches its Value, so later
            // calls that hit the same entry return the same logger object.
            var service = Dataloggingoperations.FirstOrDefault(x => x.Metadata.DBType == GetFileLoggerType(DBType));
            if (service != null)
                loggerObject = service.Value;

            return loggerObject;

        }

        public IDataLogger GetLoggingInstance(string DBType, DataLogSettings dataLogSettings)
        {
            IDataLogger loggerObject = null;

            var service = Dataloggingoperations.FirstOrDefault(x => x.Metadata.DBType == GetFileLoggerType(DBType));
            if (service != null)
                loggerObject = service.Value;

            // The logger is initialized with the given settings on every call, including when the
            // cached instance is returned again.
            loggerObject.Initialize(dataLogSettings);

            return loggerObject;
        }

        public IDataLogger GetLoggingInstance(string DBType, LogSettings logSettings)
        {
            IDataLogger loggerObject = null;

            var service = Dataloggingoperations.FirstOrDefault(x => x.Metadata.DBType == GetFileLoggerType(DBType));
            if (service != null)
                loggerObject = service.Value;

            loggerObject.Initialize(logSettings);

            return loggerObject;
        }

        public IRecordingDB GetRecordingInstance(string DBType)
        {
            IRecordingDB recordingObject = null;

            // No file-type mapping here, so "CSV" only matches a recording plugin whose DBType is
            // literally "CSV".
            var service = Recordingoperations.FirstOrDefault(x => x.Metadata.DBType == DBType);
            if (service != null)
                recordingObject = service.Value;

            return recordingObject;
        }

        /// <summary>
        /// Case-sensitive: "XML" becomes "FileLogger", but "xml" or any other key passes through
        /// unchanged.
        /// </summary>
        private string GetFileLoggerType(string type)
        {
            switch (type)
            {
                case "XML":
                    return "FileLogger";
                case "CSV":
                    return "FileLogger";
                case "TSV":
                    return "FileLogger";
                default:
                    return type;
            }
        }
    }
}
