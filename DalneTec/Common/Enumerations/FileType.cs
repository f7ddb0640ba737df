/*
 * Text file formats: XML, comma-separated and tab-separated.
 */
namespace DalneTec.Common.Enumerations;

public enum FileType
{
    XML,
    CSV,
    TSV
}
