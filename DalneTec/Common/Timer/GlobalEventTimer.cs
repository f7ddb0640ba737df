/*
 * Runs a single process-wide System.Threading.Timer, created with the static Instance, that calls
 * Tick every 50 ms. RegisterInterval adds an entry due one interval after registration. Tick picks
 * out the due entries and sets their next due times while holding the list lock, then runs their
 * callbacks after releasing it, logging any exception so one failing callback does not stop the
 * rest. Disposing an entry removes it under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DalneTec.Common.Timer;

/// <summary>
/// One process-wide timer that calls each registered callback every interval (rounded up to
/// its tick) on a thread-pool thread. Disposing the entry that RegisterInterval returns ends the
/// calls.
/// </summary>
public sealed class GlobalEventTimer
{
    private const int TickMs = 50;

    private readonly List<Entry> _entries = new List<Entry>();
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private readonly System.Threading.Timer _timer;

    private GlobalEventTimer()
    {
        _timer = new System.Threading.Timer(_ => Tick(), null, TickMs, TickMs);
    }

    public static GlobalEventTimer Instance { get; } = new GlobalEventTimer();

    public IDisposable RegisterInterval(int intervalMs, Action callback)
    {
        var entry = new Entry(this, intervalMs, callback, _clock.ElapsedMilliseconds + intervalMs);
        lock (_entries)
            _entries.Add(entry);
        return entry;
    }

    private void Tick()
    {
        Entry[] due;
        var now = _clock.ElapsedMilliseconds;
        lock (_entries)
        {
            due = _entries.FindAll(x => x.DueMs <= now).ToArray();
            // The next due time counts from this tick, not from the old due time, so lateness
            // carries over: a 120 ms interval registered at 0 is due at 120, runs on the tick near
            // 150, is next due near 270 and runs near 300.
            foreach (var entry in due)
                entry.DueMs = now + entry.IntervalMs;
        }

        // Callbacks run outside the lock, so one can register or dispose entries without blocking;
        // an entry disposed after being collected still runs once here.
        foreach (var entry in due)
        {
            try
            {
                entry.Callback();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(typeof(GlobalEventTimer), "Error in a global timer callback", ex, nameof(Tick));
            }
        }
    }

    private sealed class Entry(GlobalEventTimer owner, int intervalMs, Action callback, long dueMs) : IDisposable
    {
        public int IntervalMs { get; } = intervalMs;
        public Action Callback { get; } = callback;
        public long DueMs { get; set; } = dueMs;

        public void Dispose()
        {
            lock (owner._entries)
                owner._entries.Remove(this);
        }
    }
}
