/*
 * Passes numeric input through to the output only while a boolean gate tag is true, and holds the
 * last value accepted while it was open. The gate tag is named by the first process value tag
 * setting. The held value is published on every time tick, whether or not new input arrived.
 */
using DalneTec.Common;
using DalneTec.Common.Settings.ProcessControl;
using DalneTec.Tags;

namespace DalneTec.Processors.ProcessControl
{
    internal sealed class ProcessBlockGate : ProcessBlock
    {
        private double _workingValue;
        private TagId _gateTagId = null!;
        private bool _gateActive;

        public ProcessBlockGate(ProcessControlBlockSettings settings) : base(settings)
        {
        }

        private void GenerateGateTagId()
        {
            if (string.IsNullOrWhiteSpace(_settings.ProcessValueTagName1))
            {
                _gateTagId = null!;
            }
            else
            {
                _gateTagId = TagId.TagIdFromString(_settings.ProcessValueTagName1);
            }
        }

        internal override ProcessFunctionTypes BlockFunction => ProcessFunctionTypes.Gate;

        internal override void ProcessNewInputValue(double input)
        {
            // While the gate is closed, inputs are dropped and _workingValue keeps its last
            // open-gate value, or 0 before any value was taken.
            if (_gateActive)
            {
                _workingValue = input;
            }
        }

        internal override void ProcessTimeInterval(double msInterval)
        {
            UpdateOutput(_workingValue);
        }

        internal override void ProcessNewValue(Tag inputTag)
        {
            base.ProcessNewValue(inputTag);
            if (inputTag.Id == _gateTagId)
            {
                // Only bool tags switch the gate, and other types leave its state as it was.
                if (inputTag.DataType == typeof(bool))
                {
                    _gateActive = (bool)inputTag.GetUnconvertedValue();
                }
            }
        }

        internal override void SettingsChanged()
        {
            GenerateGateTagId();
        }
    }
}
