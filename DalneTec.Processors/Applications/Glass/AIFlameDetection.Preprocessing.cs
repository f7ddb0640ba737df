using DalneTec.Common.Imaging;

namespace DalneTec.Processors.Applications.Glass
{
  internal partial class AIFlameDetection
  {
    /// <summary>
    /// Scales the frame to the model's 64 x 64 input by nearest pixel and maps each temperature
    /// from MinTempC..MaxTempC to ModelMinInputValue..ModelMaxInputValue, clamping outside it.
    /// </summary>
    private static void PreprocessFrame(ImageFrame imageFrame, Span<float> inputBuffer)
    {
      var width = imageFrame.MetaData.FrameWidth;
      var height = imageFrame.MetaData.FrameHeight;
      var deciKValues = imageFrame.FrameData.DeciKValues;
      for (var y = 0; y < ModelInputHeight; y++)
      {
        var row = y * height / ModelInputHeight * width;
        for (var x = 0; x < ModelInputWidth; x++)
        {
          var celsius = deciKValues[row + x * width / ModelInputWidth] / 10.0 - 273.15;
          var scaled = (float)((celsius - MinTempC) / (MaxTempC - MinTempC));
          inputBuffer[y * ModelInputWidth + x] = Math.Clamp(scaled, ModelMinInputValue, ModelMaxInputValue);
        }
      }
    }
  }
}
