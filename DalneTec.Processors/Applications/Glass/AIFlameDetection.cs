/*
 * Classifies the flame direction in an image frame with an ONNX model through the ImageClassifier
 * base, which is built from the model file and the fixed input and output tensor names.
 * FlameDetection initialises the model on first use, then checks that the frame size and the
 * DeciKValues array agree. It then runs inference under a lock and maps the predicted class index
 * onto GlassFlameDirection. PopulateInputBuffer is the override through which the base receives
 * input; it expects the data object to be an ImageFrame and hands it to PreprocessFrame to fill
 * the input span.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Processors.Onnx;
using OpenCvSharp;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace DalneTec.Processors.Applications.Glass
{
  internal partial class AIFlameDetection : ImageClassifier
  {
    /// <summary>
    /// Model geometry: one 64x64 single-channel image per run and three output classes, whose
    /// indices are cast straight to GlassFlameDirection at the end of FlameDetection.
    /// </summary>
    private const int NumCategories = 3;
    private const int ModelInputWidth = 64;
    private const int ModelInputHeight = 64;
    private const int NumChannels = 1;
    private const int NumImages = 1;
    private const float ModelMinInputValue = 0.0f;
    private const float ModelMaxInputValue = 1.0f;
    private const int MinTempC = 1400;
    private const int MaxTempC = 1700;
    /// <summary>
    /// Passed to the base constructor to select the model's input and output tensors by name.
    /// </summary>
    private const string ModelInputName = "input";
    private const string ModelOutputName = "output";

    /// <summary>
    /// Set before Initialize is called and cleared only when RunInference returns -1, so the next
    /// FlameDetection call initialises the model afresh.
    /// </summary>
    private bool _modelInitialised;
    /// <summary>
    /// Serialises RunInference so two frames never use the classifier at the same time.
    /// </summary>
    private readonly object _frameLock = new object();

    public AIFlameDetection(string ModelFileName) : base(ModelFileName, ModelInputName, ModelOutputName)
    {
      
    }


    #region Public methods

    /// <summary>
    /// Implements a flame direction detection algorithm using
    /// an AI model.
    /// </summary>
    /// <param name="imageFrame"></param>
    /// <returns>flameDirection</returns>
    public (bool, GlassFlameDirection) FlameDetection(ImageFrame imageFrame)
    {
      if (!_modelInitialised)
      {
        _modelInitialised = true;
         
        Initialize();
      }

      var frameWidth = imageFrame.MetaData.FrameWidth;
      var frameHeight = imageFrame.MetaData.FrameHeight;

      // A zero dimension means there is nothing to classify, so the call reports failure with
      // direction None without touching the model.
      if (frameWidth == 0 || frameHeight == 0)
      {
        ErrorLogService.Error(GetType(), $"Inside FlameDetection, framewidth and frameheight is 0, ImageFrame.MetaData.FrameWidth is 0.", "FlameDetection");
        return (false, GlassFlameDirection.None);
      }

      // Each pixel needs exactly one DeciKValues entry; for example, a 320x240 frame must carry
      // 76,800 values or it is rejected before inference.
      if (imageFrame.FrameData.DeciKValues.Length != (frameHeight * frameWidth))
      {
        ErrorLogService.Error(GetType(), "Inside FlameDetection, imageFrame.FrameData.DeciKValues.Length != FrameHeight * FrameWidth", "FlameDetection");
        return (false, GlassFlameDirection.None);
      }
      
      Stopwatch clock = Stopwatch.StartNew();

      // Perform AI flame detection
      int prediction;
      lock (_frameLock)
      {
        prediction = RunInference(imageFrame);
      }
      
      // -1 marks a failed inference; clearing the flag forces Initialize on the next frame, while
      // the negative value still returns failure below.
      if (prediction == -1)
      {
        _modelInitialised = false;
        
      }
      long timeTaken = clock.ElapsedTicks;
      _ = 1000f * timeTaken / Stopwatch.Frequency;

      ErrorLogService.Info(GetType(), $"Predicted class : {prediction} before  ", "FlameDetection");
      // A negative failure value is reported as unsuccessful; a class above 2 is forced to 0 so the
      // cast always yields a defined direction.
      if (prediction < 0)
        return (false, GlassFlameDirection.None);
      if (prediction > 2)
        prediction = 0;
      ErrorLogService.Info(GetType(), $"Predicted class : {prediction} after  ", "FlameDetection");
      // Map the model prediction to flame direction
      return (true, (GlassFlameDirection)prediction);
    }
    #endregion Public methods

    /// <summary>
    /// Populates the input buffer from the preprocessed image frame.
    /// </summary>
    protected override bool PopulateInputBuffer(Span<float> inputBuffer, int width, int height, int numChan, object dataObject)
    {
      // The base passes the payload as object; anything other than an ImageFrame makes the buffer
      // fill fail with false.
      ImageFrame ? imageFrame = dataObject as ImageFrame;
      if (imageFrame is null)
      {
        ErrorLogService.Error(GetType(), "ImageFrame is null, in PopulateInputBuffer()","PopulateInputBuffer");
        return false;
      }
      ErrorLogService.Info(GetType(), $"INFORMATION: In PopulateInputBuffer method - {width} , {height}, {numChan} , and image frame not null", "PopulateInputBuffer");

      // Preprocess image and copy to buffer
      PreprocessFrame(imageFrame, inputBuffer);

      ErrorLogService.Info(GetType(), "Input buffer is populated, and frame preprocessed.", "PopulateInputBuffer");

      return true;
    }
  }
}
