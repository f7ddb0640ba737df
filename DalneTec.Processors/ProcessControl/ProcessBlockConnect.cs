/*
 * Forwards boolean values from the block's input tag to two places: a receiver tag named by the
 * first process value tag setting, through UpdateNewOutputTag, and the block's own output. Numeric
 * inputs and time ticks are ignored, so this block acts only when a matching bool tag arrives.
 */
using DalneTec.Common;
using DalneTec.Common.Settings.ProcessControl;
using DalneTec.Tags;

namespace DalneTec.Processors.ProcessControl
{
    internal class ProcessBlockConnect : ProcessBlock
    {
        private TagId _receiverTagId = null!;
        private bool? _currentValue;

        public ProcessBlockConnect(ProcessControlBlockSettings settings) : base(settings)
        {
        }

        internal override ProcessFunctionTypes BlockFunction => ProcessFunctionTypes.Connect;

        internal override void ProcessNewInputValue(double input)
        {
        }

        internal override void ProcessTimeInterval(double msInterval)
        {
        }

        internal override void ProcessNewValue(Tag inputTag)
        {
            // Every tag update is offered to every block, so tags other than this block's input
            // are skipped here.
            if (_inputTagId != inputTag.Id)
            {
                return;
            }

            // Without an output tag nothing is forwarded, even when the input tag matches.
            if (_outputTag == null)
            {
                return;
            }

            // Tags of any other data type are dropped, and _currentValue keeps the last bool seen.
            if (inputTag.DataType == typeof(bool))
            {
                _currentValue = inputTag.GetValue<bool>();
                UpdateNewOutputTag(_receiverTagId, _currentValue);
                UpdateOutput(_currentValue);
            }
        }

        internal override void SettingsChanged()
        {
            GenerateTransformTagIds();
        }

        private void GenerateTransformTagIds()
        {
            // A blank or whitespace setting clears the receiver id instead of parsing it.
            if (string.IsNullOrWhiteSpace(_settings.ProcessValueTagName1))
            {
                _receiverTagId = null!;
            }
            else
            {
                _receiverTagId = TagId.TagIdFromString(_settings.ProcessValueTagName1);
            }
        }

    }
}
