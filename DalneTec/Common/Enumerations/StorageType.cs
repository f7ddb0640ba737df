/*
 * Storage back ends: XML, CSV or TSV files, or SQL Server.
 */
namespace DalneTec.Common.Enumerations;

public enum StorageType
{
    Xml,
    Csv,
    Tsv,
    SQLServer
}
