/*
 * Scan data sources: real time, real-time product, or database.
 */
namespace DalneTec.Common.Enumerations;

public enum ScanDataSource
{
    RealTime,
    RealTimeProduct,
    Database
}
