using DalneTec.Common;
using DalneTec.Common.Enumerations;
using System;
using System.IO;

namespace DalneTec.Processors.Applications.Glass
{
  /// <summary>
  /// Class creating filename for logging frames
  /// </summary>
  public static class CreateFilenameForLoggingBatchFrame
  {
    /// <summary>
    /// Method that creates filename for logging frame
    /// <b>For compatibility with Navigator Glass folder structure,
    /// timestamp is placed at the time of new frame active position detection
    /// instead of logging</b>
    /// </summary>
    /// <returns></returns>
    public static string GenerateRecordingFileName(string recordingPath, string extension, GlassFlameDirection flameDirection, char view, int reversalCount)
    {
      string newRecordingFileName;
      string basePath = recordingPath;
      string baseFileName;
      DateTime now = DateTime.Now;

      // The local time to the second gives, for example, "2024-03-05-14-07-09", so two calls
      // within the same second share this base.
      baseFileName = Path.Combine(basePath, now.ToString("yyyy-MM-dd-HH-mm-ss"));

      // first letter of the flame direction
      char dirLetter = flameDirection.ToString()[0];

      // Example: view 'T', direction Left and reversal 4 give "...-14-07-09-TL-4.png".
      newRecordingFileName = $"{baseFileName}-{view}{dirLetter}-{reversalCount}.{extension}"; 

      // Check if exists and add index if needed
      try
      {
        int count = 0;

        // Collision names drop the view and direction letters, giving "...-14-07-09(1)_4.png" and
        // upward until a free name is found.
        while (File.Exists(newRecordingFileName))
        {
          newRecordingFileName = $"{baseFileName}({++count})_{reversalCount}.{extension}";
        }
      }
      catch (Exception e)
      {
        // If the file check fails, the name built so far is still returned.
        ErrorLogService.Error(typeof(Helper), "Error creating new recording file name", e, "GenerateRecordingFileName");
      }

      return newRecordingFileName;
    }
  }
}
