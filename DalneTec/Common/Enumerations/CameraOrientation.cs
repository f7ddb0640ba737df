/*
 * Four camera orientation values, numbered zero to three in declared order.
 */
namespace DalneTec.Common.Enumerations;

public enum CameraOrientation
{
    Front = 0,
    Side = 1,
    Back = 2,
    Text = 3
}
