/*
 * Declares two enums used for data export: single or multiple outputs, and CSV or XML file format.
 */
#region usings

using DalneTec.DALTATO.Common.EntityDataModel;
using System;

#endregion usings

namespace DalneTec.Tags
{
    public enum DataExportOutputStructure
    {
        Single,
        Multiple
    }

    public enum DataExportFileFormat
    {
        CSV,
        XML
    }
}
