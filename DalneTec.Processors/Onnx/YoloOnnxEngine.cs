/*
 * Runs segmentation inference on image frames with an ONNX Runtime session and turns the two
 * outputs into scored boxes and a binary mask map. The constructor loads the model bytes and
 * builds the session, sizing fixed input and output buffers from the model's metadata.
 * ProcessFrame drives each frame: it resamples and normalises the frame into the planar input
 * buffer, then runs the session with those buffers bound so the outputs land straight in the
 * output arrays. Boxes are then read, sorted and pruned from output 0, and the mask is built by
 * combining output 0's mask coefficients with output 1's channels. Any failure sets a flag, and
 * the next call rebuilds the session.
 */
using DalneTec.Common;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Onnx;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace DalneTec.Processors.Onnx;

internal class YoloOnnxEngine : IDisposable
{
    /// <summary>
    /// Index is the estimate column in output 0 that the box came from. GetSegmentation uses it to
    /// read that estimate's mask coefficients. Bounds are in model-input pixels.
    /// </summary>
    public class BoundingBox
    {
        public double Confidence { get; set; }
        public Rectangle Bounds { get; set; }
        public int Index { get; set; }
        public int Category { get; set; }
    }

    internal class PerformanceMetrics
    {
        public float ResampleInputTime { get; set; }
        public float ModelRunTime { get; set; }
        public float GetBoundingBoxTime { get; set; }
        public float GetSegMapTime { get; set; }
    }
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }

    internal YoloModelInformation ModelInformation { get; set; }

    private InferenceSession _yoloSession;

    public System.Collections.Generic.List<BoundingBox> BoundingBoxes { get; } = new System.Collections.Generic.List<BoundingBox>();

    /// <summary>
    /// Planar input of three equal planes, each width times height, filled by PrepareInput and
    /// bound as the model input.
    /// </summary>
    protected float[] _inputArray;
    /// <summary>
    /// Both output arrays are allocated once from the output shapes and written in place by each
    /// run through the IO binding.
    /// </summary>
    protected float[] _output0TensorMap;
    protected float[] _output1TensorMap;
    /// <summary>
    /// Holds one byte per pixel of the output-1 mask map. GetSegmentation zeroes it every frame and
    /// then sets 1 wherever any box's mask passes the threshold.
    /// </summary>
    public byte[] _segmentMap;


    private readonly ModelInferenceSession ModelInferenceSession = new();
    private readonly byte[] _byteModel;
    /// <summary>
    /// Starts true so that Dispose before a successful initialisation does nothing. It becomes
    /// false once a session has been created.
    /// </summary>
    private bool _resourcesDisposed = true;
    /// <summary>
    /// Set by any failure in initialisation or inference. The next ProcessFrame or RunInference
    /// then rebuilds the session before it tries again.
    /// </summary>
    private bool _modelInferenceFailed = false;

    /// <summary>
    /// Used both as the number of warm-up runs and as the number of inference attempts per frame.
    /// </summary>
    private const int MaxNumInferenceTry = 5;

    protected YoloOnnxEngine(string modelFileName)
    {
        // An empty or null model throws here, so the object is never constructed without model
        // bytes.
        _byteModel = ModelFileHandler.DecryptModel(modelFileName);

        if (_byteModel == Array.Empty<byte>() || _byteModel == null || _byteModel.Length == 0)
        {
            throw new Exception("No model Loaded!!! ");
        }

        InitializeSessionOptions();
    }

    public void Dispose()
    {
        DisposeResources();
    }

    private void DisposeResources()
    {
        if (_resourcesDisposed)
            return;

        ModelInferenceSession.Dispose();
        _yoloSession.Dispose();
        _resourcesDisposed = true;
    }

    protected void InitializeSessionOptions()
    {
        try
        {
            // On a rebuild, the old session is released before a new one is created from the same
            // model bytes.
            if (_yoloSession != null)
                DisposeResources();

            _yoloSession = ModelInferenceSession.InitializeModel(_byteModel);

            if (_yoloSession == null)
            {
                ErrorLogService.Error(GetType(), $"In YoloOnnxEngine, InitializeSessionOptions method," +
                    $"  inferenceSession is null =  {_yoloSession == null}", nameof(InitializeSessionOptions));
                _modelInferenceFailed = true;
                return;
            }

            _resourcesDisposed = false;
            ModelInformation = new YoloModelInformation(_yoloSession);

            // Create input array
            _inputArray = new float[ModelInformation.InputDimensions.Item1 * ModelInformation.InputDimensions.Item2 * ModelInformation.InputDimensions.Item3];

            // PrepareInput writes exactly three planes, so the model must take three channels.
            if (ModelInformation.InputDimensions.Item3 != 3)
                throw new Exception("Expected 3 input channels");

            // Warm up model for dynamic models
            if (ModelInformation.IsDynamic)
            {
                // Dynamic models are warmed up with five runs on a 1x3x2048x2048 zero tensor
                // before real frames arrive. The stopwatch's time is not kept.
                var inputTensorNetWork = new DenseTensor<float>(new[] { 1, 3, 2048, 2048 });
                var tensorImage = NamedOnnxValue.CreateFromTensor(ModelInformation.InputName, inputTensorNetWork);
                for (int i = 0; i < MaxNumInferenceTry; ++i)
                {
                    var firstStepTime = new Stopwatch();
                    firstStepTime.Start();
                    _yoloSession.Run(new[] { tensorImage });
                    firstStepTime.Stop();
                }
            }

            // Create output arrays
            var outputShape = _yoloSession.OutputMetadata[_yoloSession.OutputNames[0]].Dimensions;
            var output1Shape = _yoloSession.OutputMetadata[_yoloSession.OutputNames[1]].Dimensions;
            // Each output buffer's length is the product of its output dimensions. For example, a
            // 1x4x6 output gets 24 floats.
            _output0TensorMap = new float[outputShape.Aggregate((a, b) => a * b)];
            _output1TensorMap = new float[output1Shape.Aggregate((a, b) => a * b)];

            _modelInferenceFailed = false;
        }
        catch (Exception)
        {
            _modelInferenceFailed = true;
        }

    }


    protected void ProcessFrame(DalneTec.Common.Imaging.ImageFrame inputFrame, int normaliseRangeMin, int normalizeRangeMax, float iou, float confidence, float segmentModelConfidence, int[] categoryFilter = null)
    {
        // A failed initialisation is retried before the input is sized from the model
        // information; while it still fails, the frame is skipped.
        if (_modelInferenceFailed)
        {
            InitializeSessionOptions();
            if (_modelInferenceFailed)
                return;
        }

        var performanceMetrics = new PerformanceMetrics();
        var stopWatch = Stopwatch.StartNew();

        // PRE-PROCESS CODE
        PrepareInput(inputFrame, normaliseRangeMin, normalizeRangeMax);
        stopWatch.Stop();
        // Ticks times 1000 divided by Stopwatch.Frequency converts the elapsed ticks to
        // milliseconds.
        performanceMetrics.ResampleInputTime = 1000f * stopWatch.ElapsedTicks / Stopwatch.Frequency;

        // MODEL RUN CODE
        stopWatch.Restart();
        // Up to five attempts, 50 ms apart. A failed RunInference rebuilds the session at the
        // start of the next attempt.
        for (int i = 0; i < MaxNumInferenceTry; ++i)
        {
            if (RunInference()) break;
            Thread.Sleep(50);
        }
        stopWatch.Stop();
        performanceMetrics.ModelRunTime = 1000f * stopWatch.ElapsedTicks / Stopwatch.Frequency;

        // POST-PROCESS CODE
        stopWatch.Restart();

        // These tensors wrap the same arrays the binding wrote into, so reading them does not copy
        // the model output.
        var output0Tensor = new DenseTensor<float>(_output0TensorMap.AsMemory(), _yoloSession.OutputMetadata[_yoloSession.OutputNames[0]].Dimensions);
        var output1Tensor = new DenseTensor<float>(_output1TensorMap.AsMemory(), _yoloSession.OutputMetadata[_yoloSession.OutputNames[1]].Dimensions);
        var categories = Array.Empty<int>();

        // With no filter, every category from 0 to OutputCategories - 1 is scored. The order of
        // this array decides which category wins when one estimate passes for several.
        if (categoryFilter == null || categoryFilter.Length == 0)
        {
            categories = new int[ModelInformation.OutputCategories];
            for (var i = 0; i < categories.Length; i++)
            {
                categories[i] = i;
            }
        }
        else
        {
            // Filter entries outside 0 to OutputCategories - 1 are dropped, so they can never
            // index past the category rows of output 0.
            categories = categoryFilter.Where((i) => i > -1 && i < ModelInformation.OutputCategories).ToArray() ?? new int[1];
        }

        GetBoundingBoxes(output0Tensor, BoundingBoxes, categories, confidence, iou);
        stopWatch.Stop();
        performanceMetrics.GetBoundingBoxTime = 1000f * stopWatch.ElapsedTicks / Stopwatch.Frequency;

        stopWatch.Restart();
        GetSegmentation(output0Tensor, output1Tensor, segmentModelConfidence);
        stopWatch.Stop();
        performanceMetrics.GetSegMapTime = 1000f * stopWatch.ElapsedTicks / Stopwatch.Frequency;
    }

    private void PrepareInput(DalneTec.Common.Imaging.ImageFrame inputFrame, int normMin, int normMax)
    {
        // The first two items of InputDimensions are used as width and height, and the third was
        // checked to be the channel count.
        int inputWidth = ModelInformation.InputDimensions.Item1;
        int inputHeight = ModelInformation.InputDimensions.Item2;
        int imgWidth = inputFrame.MetaData.FrameWidth;
        int imgHeight = inputFrame.MetaData.FrameHeight;

        // Normalisation based on auto-range
        float normRange = normMax - normMin;
        // Maps normMin..normMax onto 0..1. For example, with normMin 2000 and normMax 4000, a
        // pixel of 3000 becomes 0.5.
        float normFactor = 1.0f / normRange;

        float wScale = (float)imgWidth / inputWidth;
        float hScale = (float)imgHeight / inputHeight;

        var denseFrame = inputFrame.FrameData.DeciKValues.AsSpan();
        var inputArray = _inputArray.AsSpan();

        int stride = inputWidth * inputHeight;
        Span<float> r = inputArray.Slice(0, stride);
        Span<float> g = inputArray.Slice(stride, stride);
        Span<float> b = inputArray.Slice(stride * 2, stride);

        for (int y = 0; y < inputHeight; ++y)
        {
            // Nearest-neighbour resampling: each input pixel takes the frame pixel at the
            // truncated scaled position. With a 640-pixel-wide frame and a 320 input, wScale is 2,
            // so x = 10 reads column 20.
            var rowOffset = (int)(hScale * y) * imgWidth;
            var yOffset = y * inputWidth;

            for (int x = 0; x < inputWidth; ++x)
            {
                var colOffset = (int)(wScale * x);
                var inputValue = (float)((int)denseFrame[rowOffset + colOffset]);
                inputValue = normFactor * ((inputValue - normMin) + 0);

                // The single-channel frame value is copied into all three planes, so the model
                // sees a grey image.
                r[yOffset + x] = inputValue;
                g[yOffset + x] = inputValue;
                b[yOffset + x] = inputValue;
            }
        }
    }

    protected bool RunInference()
    {
        // A failed earlier run is followed by a rebuild here. If the rebuild also fails, the run
        // below throws and the flag is set again.
        if (_modelInferenceFailed)
        {
            InitializeSessionOptions();
        }

        if (_yoloSession == null)
        {
            return false;
        }

        try
        {
            var outputShape = _yoloSession.OutputMetadata[_yoloSession.OutputNames[0]].Dimensions;
            var output1Shape = _yoloSession.OutputMetadata[_yoloSession.OutputNames[1]].Dimensions;
            // Inference
            using (var bindingSession = _yoloSession.CreateIoBinding())
            {
                // Bind the named variable and its memory

                var mem = _inputArray.AsMemory();

                // These OrtValues wrap the managed arrays directly. The model reads _inputArray
                // and writes both output maps in place, and the wrappers are disposed after the
                // run.
                using var inputOrt = OrtValue.CreateTensorValueFromMemory(
                    OrtMemoryInfo.DefaultInstance,
                    mem, ModelInformation.InputDimensionsArray.ToLongArray());

                using var output0Ort = OrtValue.CreateTensorValueFromMemory(
                    OrtMemoryInfo.DefaultInstance,
                    _output0TensorMap.AsMemory(), outputShape.ToLongArray());
                using var output1Ort = OrtValue.CreateTensorValueFromMemory(
                    OrtMemoryInfo.DefaultInstance,
                    _output1TensorMap.AsMemory(), output1Shape.ToLongArray());

                bindingSession.BindInput(ModelInformation.InputName, inputOrt);
                bindingSession.BindOutput(_yoloSession.OutputNames[0], output0Ort);
                bindingSession.BindOutput(_yoloSession.OutputNames[1], output1Ort);


                using var runOptions = new RunOptions();
                // The run fills _output0TensorMap and _output1TensorMap, which ProcessFrame then
                // reads.
                _yoloSession.RunWithBinding(runOptions, bindingSession);
            }
        }
        catch (Exception)
        {
            // A failed run marks the session for rebuilding, and the false return lets
            // ProcessFrame's loop try again.
            _modelInferenceFailed = true;
            return false;
        }

        return true;
    }


    protected void GetBoundingBoxes(DenseTensor<float> output0Tensor, System.Collections.Generic.List<BoundingBox> foundBoxList, int[] categoryIndexes, float confidence = 0.25f, float iouThreshold = 0.45f)
    {
        var outputRectangles = foundBoxList;
        outputRectangles.Clear();

        var inferenceSession = _yoloSession;
        float scale = 1f;
        var output0Shape = inferenceSession.OutputMetadata[_yoloSession.OutputNames[0]].Dimensions;
        // Output 0 is read as batch by rows by estimates: rows 0-3 hold the box, the next
        // OutputCategories rows hold class scores, and the rows after those hold mask
        // coefficients.
        var totalEstimates = output0Shape[2];

        var numberOfCategories = categoryIndexes.Length;
        var inputWidth = ModelInformation.InputDimensions.Item1;
        var inputHeight = ModelInformation.InputDimensions.Item2;

        var output0 = output0Tensor;
        var batch = 0;
        var outputMapSpan = _output0TensorMap.AsSpan();

        for (var estimate = 0; estimate < totalEstimates; ++estimate)
        {
            for (int category = 0; category < numberOfCategories; ++category)
            {
                var categoryIndex = categoryIndexes[category];

                // Score row is categoryIndex + 4 in the flattened map. With 100 estimates,
                // category 2 and estimate 7, the index is 7 + 6 * 100 = 607.
                var confidenceValue = outputMapSpan[estimate + ((categoryIndex + 4) * totalEstimates)];

                if (confidenceValue < confidence)
                    continue;

                var xCenter = output0[batch, 0, estimate];
                var yCenter = output0[batch, 1, estimate];
                var width = output0[batch, 2, estimate];
                var height = output0[batch, 3, estimate];
                // The centre and size are converted to a top-left corner. For example, centre 50
                // with width 20 gives x0 = 40 and w = 20.
                var x0 = (int)((xCenter - width / 2) * scale);
                var y0 = (int)((yCenter - height / 2) * scale);
                var w = (int)(width * scale);
                var h = (int)(height * scale);

                // The far edge is clamped before x0 and y0 are, so a box that starts off the image
                // keeps its real far edge and loses only the part outside.
                var x1 = Math.Clamp(x0 + w, 0, inputWidth);
                var y1 = Math.Clamp(y0 + h, 0, inputHeight);
                x0 = Math.Clamp(x0, 0, inputWidth);
                y0 = Math.Clamp(y0, 0, inputHeight);

                outputRectangles.Add(new BoundingBox
                {
                    Confidence = confidenceValue,
                    Index = estimate,
                    Bounds = new Rectangle
                    {
                        X = x0,
                        Y = y0,
                        Width = x1 - x0,
                        Height = y1 - y0,
                    },
                    Category = categoryIndex,

                });

                // Each estimate gives at most one box, for the first listed category that passes
                // the threshold, not necessarily the one with the highest score.
                break;
            }
        }

        // Rank classes
        outputRectangles.Sort((a,b)=> b.Confidence.CompareTo(a.Confidence));


        // Prune redundant boxes
        PruneRectangles(outputRectangles, iouThreshold);
    }


    private void GetSegmentation(Tensor<float> output0, Tensor<float> output1, float segmentationThreshold = 0.8f)
    {
        var inferenceSession = _yoloSession;

        // Mask coefficients start after the four box rows and all class rows, whatever category
        // filter was used.
        var output0StartIdx = ModelInformation.OutputCategories + 4;
        var output1Shape = inferenceSession.OutputMetadata[_yoloSession.OutputNames[1]].Dimensions;

        // Output 1 is read as batch by channels by map height by map width.
        var numMaskChannels = output1Shape[1];
        var mapHeight = output1Shape[2];
        var mapWidth = output1Shape[3];

        var outputBoundingBoxes = BoundingBoxes;
        var inputWidth = ModelInformation.InputDimensions.Item1;

        var output0MapSpan = _output0TensorMap.AsSpan();
        var totalEstimates = inferenceSession.OutputMetadata[_yoloSession.OutputNames[0]].Dimensions[2];
        var segmentsMapSpan = _segmentMap.AsSpan();

        segmentsMapSpan.Clear();
        var maskValues = new float[numMaskChannels].AsSpan();
        foreach (var box in outputBoundingBoxes)
        {
            var index = box.Index;

            for (int channel = 0; channel < numMaskChannels; ++channel)
            {
                // This gathers the box's estimate column across the coefficient rows, one value
                // per mask channel.
                maskValues[channel] = output0MapSpan[index + ((output0StartIdx + channel) * totalEstimates)];
            }

            var x = box.Bounds.X;
            var y = box.Bounds.Y;

            var width = box.Bounds.Width;
            var height = box.Bounds.Height;

            // Need to scale down the boxes to the map size
            var scale = (float)mapWidth / (float)inputWidth;

            // Box coordinates are scaled from input pixels to mask-map pixels by the width ratio
            // alone. With a 640 input and a 160 map the scale is 0.25, so x = 100 becomes 25.
            var x0 = Math.Clamp((int)(x * scale), 0, mapWidth);
            var y0 = Math.Clamp((int)(y * scale), 0, mapHeight);

            var w = (int)(width * scale);
            var h = (int)(height * scale);

            var mask = _output1TensorMap.AsSpan();
            var mapStride = mapHeight * mapWidth;

            // Inference to show mask segments
            for (int j = y0; j < y0 + h; ++j)
            {
                for (int i = x0; i < x0 + w; ++i)
                {
                    float value = 0;
                    // mapValueIdx is the pixel's offset in one channel plane. Stepping by
                    // mapStride moves to the same pixel in the next channel.
                    var mapValueIdx = i + (j * mapWidth);
                    int maskIdx = mapValueIdx;

                    for (int channel = 0; channel < numMaskChannels; ++channel)
                    {
                        // The mask value is the dot product of this box's coefficients with the
                        // channel values at the pixel.
                        value += mask[maskIdx] * maskValues[channel];
                        maskIdx += mapStride;
                    }

                    // The sigmoid turns the dot product into a 0-1 score before the threshold
                    // test. A sum of 0 gives 0.5.
                    var sigmoidF = 1f / (1 + MathF.Exp(-value));

                    if (sigmoidF > segmentationThreshold)
                    {
                        // Update output segmentation map
                        segmentsMapSpan[mapValueIdx] = 1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Greedy suppression that ignores categories. The list is sorted by descending confidence, so
    /// each kept box removes every later box whose IoU with it is above the threshold.
    /// </summary>
    private void PruneRectangles(System.Collections.Generic.List<BoundingBox> boxes, float threshold)
    {
        for (int i = 0; i < boxes.Count; i++)
        {
            var rec1 = boxes[i].Bounds;
            for (int j = i + 1; j < boxes.Count; j++)
            {
                var rec2 = boxes[j].Bounds;
                int intersectionArea = CalculateIntersectionArea(rec1, rec2);
                int unionArea = CalculateUnionArea(rec1, rec2, intersectionArea);
                float iou = CalculateIoU(intersectionArea, unionArea);

                if (iou > threshold)
                {
                    // erase redundant boxes
                    boxes.RemoveAt(j);
                    // After RemoveAt, the next box has moved into index j, so j is stepped back to
                    // test it as well.
                    j--;
                }
            }
        }

    }

    private int CalculateIntersectionArea(Rectangle rect1, Rectangle rect2)
    {
        // Overlap on each axis is the nearer far edge minus the farther near edge, floored at 0,
        // so boxes that do not touch give 0.
        int xLeft = Math.Max(0, Math.Min(rect1.X + rect1.Width, rect2.X + rect2.Width) - Math.Max(rect1.X, rect2.X));
        int yTop = Math.Max(0, Math.Min(rect1.Y + rect1.Height, rect2.Y + rect2.Height) - Math.Max(rect1.Y, rect2.Y));
        return xLeft * yTop;
    }

    private int CalculateUnionArea(Rectangle rect1, Rectangle rect2, int intersectionArea)
    {
        int area1 = rect1.Width * rect1.Height;
        int area2 = rect2.Width * rect2.Height;
        return area1 + area2 - intersectionArea;
    }

    private float CalculateIoU(int intersectionArea, int unionArea)
    {
        // For two 10x10 boxes offset by 5 in x, the intersection is 50 and the union 150, giving
        // 0.33. If both boxes have zero area, 0/0 is NaN, which fails the threshold test, so
        // neither is removed.
        return (float)(intersectionArea) / unionArea;
    }



}
