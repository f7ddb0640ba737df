/*
 * Settings bag for a data export, consumed by DefaultFileExporter; Tags starts as an empty list,
 * so it is not null unless a caller sets it to null.
 */
using DalneTec.Common.Logging;
using System.Collections.Generic;
using System;
using DalneTec.Common.Enumerations;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Common;

namespace DalneTec.Processors
{
    public class DataExportConfiguration
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string ExportPath { get; set; }

        public DataExportFileFormat FileFormat { get; set; }

        public char Delimiter { get; set; }

        public DataExportOutputStructure OutputStructure { get; set; }

        public List<TagId> Tags { get; set; } = new List<TagId>();
    }
}
