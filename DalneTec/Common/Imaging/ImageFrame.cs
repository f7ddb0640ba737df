using System;
using System.Collections.Generic;
using System.Threading;

namespace DalneTec.Common.Imaging
{
    /// <summary>
    /// One thermal image: its pixel buffers, its metadata and the readings taken with it. Readers
    /// lock the buffers while they use them; a camera refills only a frame that nobody has locked.
    /// </summary>
    public class ImageFrame : IDisposable
    {
        private static int _lastLockId;
        private readonly HashSet<int> _locks = new HashSet<int>();
        private DateTime _lastLockTime = DateTime.UtcNow;

        public ImageFrame()
        {
        }

        public ImageFrame(int length)
        {
            FrameData = new FrameData(length, false);
        }

        /// <summary>
        /// A copy with its own metadata and pixel buffers.
        /// </summary>
        public ImageFrame(ImageFrame other)
        {
            MetaData = new FrameMetaData(other.MetaData);
            FrameData = other.FrameData == null ? null : new FrameData(other.FrameData);
            AmbientC = other.AmbientC;
            ThermocoupleTempC = other.ThermocoupleTempC;
            ThermocoupleStatus = other.ThermocoupleStatus;
            FrameRate = other.FrameRate;
            IsRelativeValues = other.IsRelativeValues;
            Offset = other.Offset;
            AmbientAlarm = other.AmbientAlarm;
            RoiMetaData = other.RoiMetaData;
        }

        public FrameMetaData MetaData { get; set; } = new FrameMetaData();

        public FrameData FrameData { get; set; }

        public float AmbientC { get; set; }

        public float ThermocoupleTempC { get; set; }

        public int ThermocoupleStatus { get; set; }

        public double FrameRate { get; set; }

        /// <summary>
        /// True when the deci-Kelvin values are differences shifted by Offset, as in a calculated image.
        /// </summary>
        public bool IsRelativeValues { get; set; }

        public int Offset { get; set; }

        public bool IsOffset => IsRelativeValues;

        public Alarm AmbientAlarm { get; set; }

        /// <summary>
        /// Copies of the readings of each region of interest, in the order of the configuration.
        /// </summary>
        public RoiMetaData[] RoiMetaData { get; set; }

        public int BufferSize => FrameData?.Length ?? 0;

        /// <summary>
        /// Dispose releases the frame's data, so a frame without data has been disposed.
        /// </summary>
        public bool IsDisposed => FrameData == null;

        public bool IsAvailable
        {
            get { lock (_locks) return _locks.Count == 0; }
        }

        /// <summary>
        /// Locks the buffers for a reader; the id returned (always positive) releases the lock.
        /// </summary>
        public int LockBuffers()
        {
            lock (_locks)
            {
                var lockId = Interlocked.Increment(ref _lastLockId);
                _locks.Add(lockId);
                _lastLockTime = DateTime.UtcNow;
                return lockId;
            }
        }

        /// <summary>
        /// Locks the buffers only if nobody holds a lock; -1 when somebody does.
        /// </summary>
        public int LockIfFree()
        {
            lock (_locks)
                return _locks.Count == 0 ? LockBuffers() : -1;
        }

        public void ReleaseLock(int lockId)
        {
            lock (_locks)
                _locks.Remove(lockId);
        }

        public double GetSecondsSinceLastLock() => (DateTime.UtcNow - _lastLockTime).TotalSeconds;

        /// <summary>
        /// The pixel's temperature in tenths of a kelvin.
        /// </summary>
        public ushort GetDeciKAtLocation(int x, int y) => FrameData.DeciKValues[y * MetaData.FrameWidth + x];

        /// <summary>
        /// Drops the pixel buffers.
        /// </summary>
        public void Dispose()
        {
            FrameData = null;
            RoiMetaData = null;
        }
    }
}
