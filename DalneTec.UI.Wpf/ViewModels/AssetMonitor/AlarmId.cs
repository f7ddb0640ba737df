/*
 * Names an alarm group by AlarmType plus an optional index; -1, the default, means no index.
 */
namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class AlarmId
    {
        public AlarmId(AlarmType type, int index = -1)
        {
            Type = type;
            Index = index;
        }

        public AlarmType Type { get; }

        public int Index { get; }

        public bool Equals(AlarmId alarmId)
        {
            return Type == alarmId.Type && Index == alarmId.Index;
        }

        public override string ToString()
        {
            // The index is appended only when non-negative: (ROI, 2) gives "ROI2", while (Camera,
            // -1) gives "Camera".
            return $@"{Type}{(Index >= 0 ? Index.ToString() : "")}";
        }
    }
}
