using DalneTec.Modbus;

namespace DalneTec.Devices.System5.Api.DeviceData
{
    /// <summary>
    /// The alarm states of a System5, one bit each of its alarm register: bit 0 high target, 1 low
    /// target, 2 high ambient, 3 low ambient, 4 low signal, 5 and 6 alarm outputs 1 and 2 active,
    /// 7 and 8 alarm outputs 1 and 2 set as high alarms.
    /// </summary>
    public class AlarmFlags
    {
        public AlarmFlags(short flags)
        {
            IsHighTarget = TypeHelper.ReadBit(flags, 0);
            IsLowTarget = TypeHelper.ReadBit(flags, 1);
            IsHighAmbient = TypeHelper.ReadBit(flags, 2);
            IsLowAmbient = TypeHelper.ReadBit(flags, 3);
            IsLowSignal = TypeHelper.ReadBit(flags, 4);
            IsAlarm1 = TypeHelper.ReadBit(flags, 5);
            IsAlarm2 = TypeHelper.ReadBit(flags, 6);
            IsAlarm1High = TypeHelper.ReadBit(flags, 7);
            IsAlarm2High = TypeHelper.ReadBit(flags, 8);
        }

        public bool IsHighTarget { get; }

        public bool IsLowTarget { get; }

        public bool IsHighAmbient { get; }

        public bool IsLowAmbient { get; }

        public bool IsLowSignal { get; }

        public bool IsAlarm1 { get; }

        public bool IsAlarm2 { get; }

        public bool IsAlarm1High { get; }

        public bool IsAlarm2High { get; }
    }
}
