/*
 * Estimates the dominant level of a noisy input from a histogram of the last 64 accepted samples
 * in 20-unit buckets, taking a count-weighted mean of the peak bucket and its two neighbours. Each
 * accepted input replaces the oldest ring-buffer slot and updates the histogram, then
 * CalculateOutput smooths the estimate with a 32-slot moving average and publishes it rounded to
 * one decimal. A single lock guards all state, and time ticks do nothing.
 */
using System;
using System.Security.Cryptography;

using DalneTec.Common;
using DalneTec.Common.Settings.ProcessControl;
using DalneTec.Tags;

namespace DalneTec.Processors.ProcessControl
{
    internal sealed class ProcessBlockMeltmaster : ProcessBlock
    {
        #region Constructors
        public ProcessBlockMeltmaster(ProcessControlBlockSettings settings) : base(settings)
        {
        }
        #endregion Constructors

        #region Properties
        internal override ProcessFunctionTypes BlockFunction => ProcessFunctionTypes.MeltMaster;
        #endregion Properties

        #region Private Members
        private const int InputBufferLength = 64;
        private const int BktSizeK = 20;
        /// <summary>
        /// Bucket i starts at i*20-260, so the 314 buckets span -260 up to 6020.
        /// </summary>
        private const double BktOffsetK = -260;
        private const int BktCount = 314;
        private const int OutputFilterSize = 32;
        private const int FilterThreshold = 10;

        private int _inputBfrWriteIndex;

        private readonly int[] _inputBuffer = new Int32[InputBufferLength];
        private readonly int[] _histBuckets = new Int32[BktCount];
        private int _bktMin = BktCount;

        private int _outputFilterWriteIndex;
        private readonly double[] _outputFilterBuffer = new double[OutputFilterSize];
        private int _outputFilterCount;

        private int _bktMax;

        private double _outputFilterAcc;
        private readonly object _lock = new();

        private double _lastOutputValue;
        #endregion Private Members

        #region Internal Methods
        internal override void ProcessNewInputValue(double input)
        {
            lock (_lock)
            {
                // Non-finite input is dropped before any state changes. The shift grows with the
                // write index, e.g. index 32 adds 10, so an input of 0 lands in bucket
                // (0+10+260)/20 = 13.
                if (!double.IsFinite(input)) { return; }

                //work out the start of the output follow error due to delay in the processing
                double startPosition = BktSizeK * (_inputBfrWriteIndex / (double)InputBufferLength);

                //Work out what bucket this new value goes in
                int newBkt = (int)((input + startPosition - BktOffsetK) / BktSizeK);

                //if it is out of range return
                if (newBkt < 0 || newBkt >= BktCount) { return; }

                //get the old value
                int oldBkt = _inputBuffer[_inputBfrWriteIndex];

                //overwrite the bucket
                _inputBuffer[_inputBfrWriteIndex] = newBkt;

                //update the hist
                _histBuckets[newBkt] += 1;
                // Until 64 values have been written, the overwritten slot still holds 0, and the
                // guard keeps bucket 0 from going below zero.
                if (_histBuckets[oldBkt] > 0) { _histBuckets[oldBkt] -= 1; }

                //increment the input buffer
                _inputBfrWriteIndex++;
                if (_inputBfrWriteIndex == InputBufferLength) { _inputBfrWriteIndex = 0; }

                //recalculate min and max
                if (newBkt < _bktMin)
                {
                    // The search range only ever widens. It is clamped to 1..312 so that reading
                    // peakPosition-1 and peakPosition+1 stays inside the 314-entry array.
                    _bktMin = newBkt;
                    if (_bktMin < 1) { _bktMin = 1; }
                }

                if (newBkt > _bktMax)
                {
                    _bktMax = newBkt;
                    if (_bktMax >= BktCount - 1) { _bktMax = BktCount - 2; }
                }

                CalculateOutput();
            }
        }

        /// <summary>
        /// Called while ProcessNewInputValue already holds _lock, and Monitor locks are reentrant,
        /// so this second lock does not block.
        /// </summary>
        private void CalculateOutput()
        {
            lock (_lock)
            {
                // tempHist is the same array, not a snapshot.
                int[] tempHist = _histBuckets;
                int peakValue = 0;
                int peakPosition = -1;

                //Get the max
                for (int i = _bktMin; i <= _bktMax; i++)
                {
                    int val = tempHist[i];
                    // A strict comparison keeps the lowest bucket when counts tie. Empty
                    // histograms leave peakPosition at -1.
                    if (val > peakValue)
                    {
                        peakValue = val;
                        peakPosition = i;
                    }
                }

                //if we didn't find it, set NaN and return
                if (peakPosition == -1)
                {
                    // The moving-average buffer is left untouched when no peak exists.
                    UpdateOutput(double.NaN);
                    return;
                }

                // This is the lower edge of the peak bucket, e.g. bucket 13 gives 13*20-260 = 0.
                double peakOffset = (peakPosition * BktSizeK) + BktOffsetK;

                //position to use if data for both sides of it is available
                double lowBucketPos = peakOffset - BktSizeK;
                int numLow = tempHist[peakPosition - 1];
                double highBktPos = peakOffset + BktSizeK;
                int numHigh = tempHist[peakPosition + 1];

                // Neighbour counts of 2 and 4 around a peak of 10 give (-20*2 + 0*10 + 20*4)/16 =
                // 2.5. totalCount is never zero because peakValue is at least 1.
                int totalCount = numLow + numHigh + peakValue;

                double result = (lowBucketPos * numLow) + (highBktPos * numHigh) + (peakOffset * peakValue);
                result /= totalCount;

                // The slot about to be overwritten leaves the running sum. Slots start at 0, so
                // the sum stays correct while the buffer fills.
                _outputFilterAcc -= _outputFilterBuffer[_outputFilterWriteIndex];
                // A peak with 10 or fewer hits is too weak, so the previous filtered output is
                // repeated instead once one exists.
                if (peakValue <= FilterThreshold && _outputFilterCount > 0)
                {
                    result = _lastOutputValue;
                }

                _outputFilterBuffer[_outputFilterWriteIndex] = result;
                _outputFilterAcc += result;

                _outputFilterWriteIndex++;
                if (_outputFilterWriteIndex == OutputFilterSize) { _outputFilterWriteIndex = 0; }

                _outputFilterCount++;
                // The divisor caps at 32, so early outputs average only the results so far, e.g.
                // after 3 calls the sum of 3 results is divided by 3.
                if (_outputFilterCount > OutputFilterSize) { _outputFilterCount = OutputFilterSize; }

                result = _outputFilterAcc / _outputFilterCount;

                // The unrounded smoothed value is kept, and it is what a weak peak repeats.
                _lastOutputValue = result;
                UpdateOutput(Math.Round(result, 1));
            }
        }

        internal override void ProcessTimeInterval(double msInterval)
        {
        }
        #endregion Internal Methods
    }
}
