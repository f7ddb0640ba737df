using System;
using System.Runtime.InteropServices;
using DalneTec.Common.Timer;

namespace DalneTec.Common
{
    /// <summary>
    /// The Windows multimedia timer (winmm): raises Tick every Period milliseconds, or once in
    /// one-shot mode, with a precision of Resolution milliseconds. Tick is raised on a thread of
    /// the timer. Where winmm does not exist (not Windows), a thread-pool timer raises Tick.
    /// </summary>
    public sealed class MultiMediaTimer : IDisposable
    {
        private delegate void TimeProc(int id, int msg, IntPtr user, IntPtr param1, IntPtr param2);

        [DllImport("winmm.dll")]
        private static extern int timeGetDevCaps(ref TimerCaps caps, int sizeOfTimerCaps);

        [DllImport("winmm.dll")]
        private static extern int timeSetEvent(int delay, int resolution, TimeProc proc, IntPtr user, int mode);

        [DllImport("winmm.dll")]
        private static extern int timeKillEvent(int id);

        private readonly TimeProc _timeProc;
        private int _timerId;
        private System.Threading.Timer _poolTimer;

        public MultiMediaTimer()
        {
            // Kept in a field so the delegate lives as long as the native timer calls it.
            _timeProc = (id, msg, user, param1, param2) => Tick?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Tick;

        public TimerMode Mode { get; set; } = TimerMode.Periodic;

        public int Period { get; set; } = 1;

        public int Resolution { get; set; } = 1;

        public bool IsRunning => _timerId != 0 || _poolTimer != null;

        public void Start()
        {
            if (IsRunning)
                return;

            if (!OperatingSystem.IsWindows())
            {
                _poolTimer = new System.Threading.Timer(_ => Tick?.Invoke(this, EventArgs.Empty), null, Period,
                    Mode == TimerMode.Periodic ? Period : System.Threading.Timeout.Infinite);
                return;
            }

            var caps = new TimerCaps();
            timeGetDevCaps(ref caps, Marshal.SizeOf(caps));
            var period = Math.Clamp(Period, caps.periodMin, caps.periodMax);
            _timerId = timeSetEvent(period, Resolution, _timeProc, IntPtr.Zero, (int)Mode);
            if (_timerId == 0)
                throw new InvalidOperationException("The multimedia timer could not be started.");
        }

        public void Stop()
        {
            if (!IsRunning)
                return;

            if (_poolTimer != null)
            {
                _poolTimer.Dispose();
                _poolTimer = null;
                return;
            }

            timeKillEvent(_timerId);
            _timerId = 0;
        }

        public void Dispose() => Stop();
    }
}
