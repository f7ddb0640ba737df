/*
 * Timer modes: OneShot as 0 and Periodic as 1.
 */
namespace DalneTec.Common.Timer;

public enum TimerMode
{
    OneShot,
    Periodic
}
