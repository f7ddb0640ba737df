using System;
using System.IO;
using static DalneTec.Processors.Applications.SlagDetection.SlagStreamDataFormat;

namespace DalneTec.Processors.Applications.SlagDetection
{
  /// <summary>
  /// Accumulates fixed-size slag blocks, one per frame, in one in-memory stream so the whole
  /// sequence can be taken as a single byte array.
  /// </summary>
  public class SlagStreamWriteHelper
  {
    private MemoryStream _stream;
    /// <summary>
    /// The writer wraps the same stream but Write bypasses it and writes to the stream directly.
    /// </summary>
    private BinaryWriter _binaryWriter;

    // StreamDataBlockSize is based on the size of the SlagStreamLayout struct.
    public static int StreamDataBlockSize => SlagStreamDataFormat.StreamDataBlockSize;

    public SlagStreamWriteHelper()
    {
      _stream = new MemoryStream();
      _binaryWriter = new BinaryWriter(_stream);
    }
    
    
    /// <summary>
    /// Writes detection outputs for a single frame of data into a Memory Stream. 
    /// </summary>
    public void Write(SlagResults slagResults, long timeTick, double detectionAreaX, double detectionAreaY, int detectionAreaWidth)
    {
      // Create a byte array that matches the size of the SlagStreamLayout struct
      byte[] buffer = new byte[SlagStreamDataFormat.StreamDataBlockSize];

      // Cast the byte array to a SlagStreamLayout struct with zero allocations
      ref SlagStreamDataFormat.SlagStreamLayout slagStreamLayout = ref System.Runtime.InteropServices.MemoryMarshal.AsRef<SlagStreamDataFormat.SlagStreamLayout>(buffer.AsSpan());

      // Populate the fields of the SlagStreamLayout struct
      slagStreamLayout.SteelPercent = slagResults.SteelPercentage;
      // Each field lands at its layout offset inside the buffer, so the byte order within a block
      // follows SlagStreamLayout, not the order of these assignments.
      slagStreamLayout.SlagPercent = slagResults.SlagPercentage;
      slagStreamLayout.TotalSlagPercent = slagResults.TotalSlagPercentage;
      slagStreamLayout.TotalSteelPercent = slagResults.TotalSteelPercentage;
      slagStreamLayout.AlarmStatus = slagResults.AlarmStatus;
      slagStreamLayout.WarningStatus = slagResults.WarningStatus;
      slagStreamLayout.TapRunTime = slagResults.TapRunTime;
      slagStreamLayout.TapTimeRemain = slagResults.TapRemainingTime;
      slagStreamLayout.TapInProgress = slagResults.IsTapInProgress;
      slagStreamLayout.DetectAreaX = detectionAreaX;
      slagStreamLayout.DetectAreaY = detectionAreaY;
      slagStreamLayout.DetectAreaWidth = detectionAreaWidth;
      slagStreamLayout.TimeTick = timeTick;

      // Write the byte array to the memory stream
      _stream.Write(buffer, 0, buffer.Length);
    }

    /// <summary>
    /// Returns the result as byte array
    /// </summary>
    public byte[] GetStreamArray()
    {
      // The constructor always sets the stream, so this only returns null if the field is cleared
      // elsewhere. ToArray copies every block written so far, e.g. three frames give 3 *
      // StreamDataBlockSize bytes.
      if (_stream != null)
      {
        return _stream.ToArray();
      }
      return null;
    }
  }
}
