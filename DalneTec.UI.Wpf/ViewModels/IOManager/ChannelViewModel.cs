/*
 * Represents one digital or analogue input or output channel for display, with an optional IOPair
 * that links it to a tag. Refresh copies the pair's external value into DigitalValue or
 * AnalogueValue. Update writes the channel's own value back into the pair, or zeroes the channel
 * when it has no pair. AnalogueInMinimum and AnalogueInMaximum expose the bounds of the analogue
 * range the channel was built with.
 */
using DalneTec.Devices.Api.IO;
using DalneTec.Devices.IOModules.Information;
using DalneTec.UI.Wpf.Resources;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class ChannelViewModel : BindableBase
    {
        #region Variables
        private bool _digitalValue;
        private double _analogueValue;
        /// <summary>
        /// Default range with both ends at 0. It is used unless the second constructor supplies a
        /// range.
        /// </summary>
        private readonly AnalogueRange _analogueInRange = new AnalogueRange(0, 0, StringResources.String474);
        private IOPair _pair;
        #endregion

        #region Constructor
        public ChannelViewModel(
            DataType type,
            Direction direction,
            int start,
            int index,
            int actualIndex,
            bool isAvailable)
        {
            Type = type;
            Direction = direction;
            Start = start;
            Index = index;
            ActualIndex = actualIndex;
            // Built from two resource strings, chosen by type and by direction, followed by
            // actualIndex. For example, a digital input with actualIndex 3 ends in "3".
            Name = (type == DataType.Digital ? StringResources.String509 : StringResources.String510) +
                (direction == Direction.Input ? StringResources.String507 : StringResources.String508) +
                actualIndex.ToString();
            IsAvailable = isAvailable;
        }

        public ChannelViewModel(
            DataType type,
            AnalogueRange analogueInRange,
            Direction direction,
            int start,
            int index,
            int actualIndex,
            bool isAvailable)
            : this(type, direction, start, index, actualIndex, isAvailable)
        {
            // Runs after the chained constructor, so it replaces the default range. If null is
            // passed here, the minimum and maximum fall back to 0.0 and 10.0.
            _analogueInRange = analogueInRange;
        }
        #endregion

        #region Properties
        public IOPair Pair
        {
            get { return _pair; }
            set
            {
                // IsPaired is derived from Pair, so it is announced together with it.
                _pair = value;
                RaisePropertyChanged(nameof(Pair));
                RaisePropertyChanged(nameof(IsPaired));
            }
        }

        public bool IsPaired
        {
            get { return Pair != null; }
        }

        public bool IsAvailable { get; }

        public string Tag
        {
            // Returns an empty string when the channel is unpaired.
            get { return Pair?.TagId.ToString() ?? ""; }
        }

        public DataType Type { get; }

        public Direction Direction { get; }

        public int Start { get; }

        public int Index { get; }

        public int ActualIndex { get; }

        public string ActualIndexLabel
        {
            // A negative index is shown as "X". For example, -1 displays "X" and 0 displays "0".
            get { return ActualIndex < 0 ? "X" : ActualIndex.ToString(); }
        }

        public string Name { get; }

        public bool DigitalValue
        {
            get { return _digitalValue; }
            set
            {
                _digitalValue = value;
                RaisePropertyChanged(nameof(DigitalValue));
            }
        }

        public double AnalogueValue
        {
            get { return _analogueValue; }
            set
            {
                _analogueValue = value;
                RaisePropertyChanged(nameof(AnalogueValue));
            }
        }

        public double AnalogueInMinimum
        {
            get { return _analogueInRange?.Minimum ?? 0.0; }
        }

        public double AnalogueInMaximum
        {
            get { return _analogueInRange?.Maximum ?? 10.0; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the value from the pair. With no pair, the value resets to 0.0 or false. Types
        /// other than Analogue and Digital leave both values as they are.
        /// </summary>
        public void Refresh()
        {
            switch (Type)
            {
                case DataType.Analogue:
                    AnalogueValue = Pair?.AnalogueExternalValue ?? 0.0;
                    break;
                case DataType.Digital:
                    DigitalValue = Pair?.DigitalExternalValue ?? false;
                    break;
            }
        }

        /// <summary>
        /// The opposite direction to Refresh: it pushes the channel's value into the pair. An
        /// unpaired channel is reset to false and 0.0.
        /// </summary>
        public void Update()
        {
            if (Pair != null)
            {
                switch (Type)
                {
                    case DataType.Analogue:
                        Pair.AnalogueExternalValue = AnalogueValue;
                        break;
                    case DataType.Digital:
                        Pair.DigitalExternalValue = DigitalValue;
                        break;
                }
            }
            else
            {
                DigitalValue = false;
                AnalogueValue = 0.0;
            }
        }
        #endregion
    }
}
