/*
 * Log storage types: files as 0 or a database as 1.
 */
namespace DalneTec.Common.Enumerations;

public enum LogStorageType
{
    FileStorage,
    DatabaseStorage
}
