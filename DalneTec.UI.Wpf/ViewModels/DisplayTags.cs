using DalneTec.Tags;
using System.Collections.Concurrent;

namespace DalneTec.UI.Wpf.ViewModels
{
    // wrapper to hold data cleanly and source out format in objects that need to transmit and display data
    public class DisplayTags : ConcurrentQueue<DisplayTag>
    {
        /// <summary>
        /// Elapsed milliseconds of the last kept sample, used by the manager to throttle incoming
        /// samples.
        /// </summary>
        public long LastLogTimestamp { get; set; }
        // helper method to check Tag Type and appropriate convert to display
        public void Enqueue(Tag tag)
        {
            // A collection tag becomes one display entry per timed value instead of a single
            // entry.
            if (tag.DataType == typeof(TimedDoubleCollection))
            {
                var timedValues = tag.GetValue<TimedDoubleCollection>().Values;
                foreach (var timedValue in timedValues)
                {
                    base.Enqueue(new DisplayTag(timedValue));
                }
            }
            else
            {
                base.Enqueue(new DisplayTag(tag));
            }
        }
    }
}
