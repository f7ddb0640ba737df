/*
 * Abstract Device subtype that adds no members of its own.
 */
using DalneTec.Devices.Api.Level1;

namespace DalneTec.Devices.Api.Level2;

public abstract class ScannerBase : Device
{

}
