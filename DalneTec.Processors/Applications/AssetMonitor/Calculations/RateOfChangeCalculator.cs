/*
 * Keeps a sliding time window of timestamped values and refits a straight line over that window
 * after each addition. The fit's gradient is exposed as the rate of change in value units per
 * second. All work happens inside AddValue under a lock, so concurrent callers take turns on the
 * shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalneTec.Tags;

namespace DalneTec.Processors.Applications.AssetMonitor.Calculations
{
    public class RateOfChangeCalculator
    {
        private readonly List<TimedDouble> _temperatures = new List<TimedDouble>();
        private object _lock = new object();
        private readonly TimeSpan _interval;

        public double RateOfChange { get; private set; } = Double.NaN;

        public RateOfChangeCalculator(TimeSpan interval)
        {
            _interval = interval;
        }

        public void AddValue(TimedDouble temperature)
        {
            lock (_lock)
            {
                _temperatures.Add(temperature);

                // The window is anchored at the value just added. Samples older than its timestamp
                // minus the interval are dropped, so with a 60 s interval a value at time t keeps
                // the samples from t - 60 s onward.
                var start = temperature.TimeStamp - _interval;
                _temperatures.RemoveAll(t => t.TimeStamp < start);

                // RateOfChange keeps its previous value, NaN at first, until the window holds at
                // least two samples.
                if (_temperatures.Count < 2)
                {
                    return;
                }

                // x is seconds since the window start. If every sample shares one timestamp, the
                // fit returns an infinite gradient, and that becomes RateOfChange.
                var fit = LinearFit.Fit(_temperatures.Select(t => (t.TimeStamp - start).TotalSeconds).ToArray(),
                                        _temperatures.Select(t => t.Value).ToArray());

                RateOfChange = fit.Gradient;
            }
        }
    }
}
