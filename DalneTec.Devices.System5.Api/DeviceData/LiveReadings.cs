/*
 * Holds one set of System5 measurements as an immutable value: six timed readings of temperature
 * and emissivity, plus a signal percentage. Every value is set once in the constructor and has
 * only a getter. The signal percentage is a plain double and carries no time, unlike the other
 * six.
 */
using DalneTec.Tags;

namespace DalneTec.Devices.System5.Api.DeviceData
{
    /// <summary>
    /// The measured values of a System5 taken in one read, each stamped with the time of that read.
    /// </summary>
    public class LiveReadings
    {
        public LiveReadings(TimedDouble temperature, TimedDouble ambientTemperature, TimedDouble d1Temperature,
            TimedDouble d2Temperature, TimedDouble emissivity1Out, TimedDouble emissivity2Out, double signalPercentage)
        {
            Temperature = temperature;
            AmbientTemperature = ambientTemperature;
            D1Temperature = d1Temperature;
            D2Temperature = d2Temperature;
            Emissivity1Out = emissivity1Out;
            Emissivity2Out = emissivity2Out;
            SignalPercentage = signalPercentage;
        }

        public TimedDouble Temperature { get; }

        public TimedDouble AmbientTemperature { get; }

        public TimedDouble D1Temperature { get; }

        public TimedDouble D2Temperature { get; }

        public TimedDouble Emissivity1Out { get; }

        public TimedDouble Emissivity2Out { get; }

        public double SignalPercentage { get; }
    }
}
