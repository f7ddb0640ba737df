/*
 * Pairs a camera name with its connection or alarm state, and defines the Prism event through
 * which that status is published.
 */
using Prism.Events;

namespace DalneTec.Processors.Applications.AssetMonitor.Alarms
{
    public class CameraAlarmStatus
    {
        /// <summary>
        /// Backed by int with explicit values, so each state keeps a fixed number when cast.
        /// </summary>
        public enum Status : int
        {
            Connected = 0,
            Alarm = 1,
            Disconnected = 2,
        }

        public CameraAlarmStatus(string name, Status state)
        {
            Name = name;
            State = state;
        }

        public string Name { get; }

        public Status State { get; }

        public override string ToString()
        {
            return $"{Name}, {State}";
        }
    }

    public class CameraStatusEvent : PubSubEvent<CameraAlarmStatus>
    {
    }
}
