/*
 * A pair of minimum and maximum timer periods, with fields kept in declared order by the
 * sequential layout for native interop.
 */
using System.Runtime.InteropServices;

namespace DalneTec.Common.Timer;

[StructLayout(LayoutKind.Sequential)]
public struct TimerCaps
{
    public int periodMin;
    public int periodMax;
};
