/*
 * Options for data export: the file format, and single or multiple output structure.
 */
using System;

namespace DalneTec.Processors
{
    public enum DataExportFileFormat
    {
        CSV,
        XML,
        TXT
    }

    public enum DataExportOutputStructure
    {
        Single,
        Multiple
    }
}
