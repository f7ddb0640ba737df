namespace DalneTec.DALTATO.Common.Recording
{
    /// <summary>
    /// Structure that stores min, max and count data collected over the recording or
    /// file playback session. This is used to calculate stats when a group of
    /// <see cref="FrameInfo"/> is saved. <see cref="FileRecordingData"/>
    /// </summary>
    public struct FileRecordingData
    {
        /// <summary>
        /// sets the frame data.
        /// </summary>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        public void SetFrameData(float min, float max)
        {
            // The first frame sets Min and Max directly. Comparing it against the default 0 would
            // keep Min at 0 when every reading is positive.
            if (Count == 0)
            {
                Min = min;
                Max = max;
            }
            else
            {
                if (min < Min)
                {
                    Min = min;
                }
                if (max > Max)
                {
                    Max = max;
                }
            }

            Count++;
        }

        /// <summary>
        /// Resets the frame data.
        /// </summary>
        public void ResetFrameData()
        {
            // Min and Max read 0 until the next frame arrives. Count 0 makes that frame overwrite
            // them.
            Min = 0;
            Max = 0;
            Count = 0;
        }

        public float Min { get; private set; }
        public float Max { get; private set; }
        public ulong Count { get; private set; }
    }
}
