/*
 * Runs a single-input, single-output ONNX segmentation model over a fixed-size, single-channel
 * image and passes the per-category scores to a derived class. The constructor decrypts the model
 * through ModelFileHandler and allocates pinned input and output buffers. InitializeSessionOptions
 * then creates the session, infers the tensor layout from the output shape and wraps both buffers
 * as OrtValues. Each RunInference call has the derived class fill the input buffer, runs the
 * session with those bindings and hands the output buffer back; a failure sets a flag that makes
 * the next run rebuild the session first.
 */
using System;
using Microsoft.ML.OnnxRuntime;
using System.Linq;
using DalneTec.Common;
using Onnx;

namespace DalneTec.Processors.Onnx;

internal abstract class UNetSegmenter : IDisposable
{
    /// <summary>
    /// Selects the tensor layout: Tensorflow means channels last (NHWC) and Pytorch means channels
    /// first (NCHW).
    /// </summary>
    public enum ModelEnvironment
    {
        Tensorflow,
        Pytorch
    }
    public ModelEnvironment Env { get; set; }
    
    /// <summary>
    /// Width times height floats for the single input channel, pinned so the OrtValue built over it
    /// keeps a fixed address.
    /// </summary>
    private readonly float[] _inputBuffer;
    
    /// <summary>
    /// Width times height times category-count floats, laid out as the detected Env dictates.
    /// </summary>
    private readonly float[] _outputTensorBuffer;
    
    private int[] _inputDimensions;
    private int[] _outputDimensions;
    
    private InferenceSession _inferenceSession;
    private OrtValue _ortValInputs;
    private OrtValue _ortValOutputs;
    
    private readonly string _inputLayerName;
    private readonly string _outputLayerName;
    private readonly byte[] _byteModel;
    private readonly ModelInferenceSession _modelInferenceSession = new ModelInferenceSession();

   private  int _numFail = 0;
   private  bool _modelInferenceFailed = false;
   /// <summary>
   /// Starts true so that disposing before a successful InitializeSessionOptions does nothing; it
   /// becomes false only once the session and both OrtValues exist.
   /// </summary>
   private  bool _resourcesDisposed = true;
   /// <summary>
   /// Index 0 is the image width and index 1 the height, as passed to PopulateInputBuffer and
   /// HandleModelOutput.
   /// </summary>
   private int[] _externalLayerDims = [0, 0];

   private int _categoryCount;
   private int _inputChannels;
   
    /// <summary>
    /// Fills the input tensor for one image; returning false skips inference and makes RunInference
    /// return false.
    /// </summary>
    protected abstract bool PopulateInputBuffer(Span<float> inputBuffer, int width, int height, object dataObject);

    /// <summary>
    /// Receives the raw scores for width times height pixels across the given number of categories,
    /// in the layout set by Env.
    /// </summary>
    protected abstract void HandleModelOutput(Span<float> outputBuffer, int width, int height, int categories, object dataObject);

    /// <summary>
    /// Rejects dimension arrays whose length is not 2 and any channel count other than 1, and does
    /// not create the session. For externalLayerDims [256, 128] and 3 categories, the input buffer
    /// holds 32,768 floats and the output buffer 98,304.
    /// </summary>
    protected UNetSegmenter(string modelFileName, string inputLayerName, string outputLayerName, 
        int[] externalLayerDims, int inputChannels, int outputCategoryCount)
    {
        var tmp = ModelFileHandler.DecryptModel(modelFileName);
        _byteModel = tmp;

        if (_byteModel == Array.Empty<byte>())
        {
            throw new Exception("No model loaded");
        }

        if (externalLayerDims.Length != 2)
        {
            throw new Exception("Invalid model layer size");
        }

        if (inputChannels != 1)
        {
            throw new Exception("Only single channel input layer supported");
        }

        _externalLayerDims = externalLayerDims;
        _categoryCount = outputCategoryCount;
        _inputChannels = inputChannels;
        _inputBuffer = GC.AllocateArray<float>(externalLayerDims[0] * externalLayerDims[1], pinned: true);
        _outputTensorBuffer =
            GC.AllocateArray<float>(externalLayerDims[0] * externalLayerDims[1] * outputCategoryCount, pinned: true);
        _inputLayerName = inputLayerName;
        _outputLayerName = outputLayerName;
        
    }

    /// <summary>
    /// Builds NCHW shapes for Pytorch and NHWC shapes for Tensorflow, both with batch size 1 and
    /// height before width. For width 256, height 128 and 3 categories under Pytorch, the output
    /// shape is [1, 3, 128, 256].
    /// </summary>
    private void InitialiseOutputDimensions()
    {
        if (Env == ModelEnvironment.Pytorch)
        {
            _inputDimensions = [1, _inputChannels, _externalLayerDims[1], _externalLayerDims[0]];
            _outputDimensions = [1, _categoryCount, _externalLayerDims[1], _externalLayerDims[0]]; 
        }
        else
        {
            if (Env == ModelEnvironment.Tensorflow)
            {
                _inputDimensions = [1,  _externalLayerDims[1], _externalLayerDims[0], _inputChannels]; 
                _outputDimensions = [1, _externalLayerDims[1], _externalLayerDims[0], _categoryCount]; 
            }
            
        }
    }
    /// <summary>
    /// Must run before the first RunInference call, since RunInference only calls it after a
    /// failure. Any previous session is disposed first. If session creation returns null, the error
    /// is logged and the method returns, so RunInference then returns false. Any exception sets
    /// _modelInferenceFailed instead of propagating.
    /// </summary>
    protected void  InitializeSessionOptions()
    {
        try
        {
            if (_inferenceSession != null)
            {
                DisposeResources(); 
            }
            _inferenceSession = _modelInferenceSession.InitializeModel(_byteModel);
            if (_inferenceSession == null)
            {
                ErrorLogService.Error(GetType(), $"In UNetSegmenter, InitializeSessionOptions method,  " +
                                                                    $" inferenceSession is null =  { _inferenceSession == null}", nameof(InitializeSessionOptions));    
                return;
            }
            var outputMetaData = _inferenceSession.OutputMetadata;
            if (outputMetaData.Count > 0)
            {
                var pair = outputMetaData.FirstOrDefault();
                var key = pair.Key;
                var tmp = pair.Value;
                var dimensions = tmp.Dimensions;
                // The layout is inferred from where the category count sits in the first output's
                // shape: the last index means Tensorflow and index 1 means Pytorch. The Pytorch
                // check runs second, so it wins when both match; if neither matches, Env keeps its
                // current value.
                if (dimensions[3] == _categoryCount)
                {
                    Env = ModelEnvironment.Tensorflow;
                }
                
                if (dimensions[1] == _categoryCount)
                {
                    Env = ModelEnvironment.Pytorch;
                }
            }
            
            InitialiseOutputDimensions();
            // The tensors wrap the pinned buffers, so PopulateInputBuffer writes and
            // HandleModelOutput reads go through these same arrays.
            _ortValInputs = OrtValue.CreateTensorValueFromMemory(OrtMemoryInfo.DefaultInstance,
                _inputBuffer.AsMemory(), _inputDimensions.ToLongArray()); 

            _ortValOutputs = OrtValue.CreateTensorValueFromMemory(OrtMemoryInfo.DefaultInstance,
                _outputTensorBuffer.AsMemory(), _outputDimensions.ToLongArray());
            
            _resourcesDisposed = false;
        }
        catch (Exception ex)
        {
            _modelInferenceFailed = true;
        }
    }
    
    /// <summary>
    /// Returns true only when the input was prepared, the session ran and HandleModelOutput was
    /// called; every other path returns false. A failed earlier run triggers a session rebuild here
    /// before the input is filled.
    /// </summary>
    protected bool RunInference(object dataObject)
    {
        if (_modelInferenceFailed)
        {
            InitializeSessionOptions();
        }
        if (!PopulateInputBuffer(_inputBuffer.AsSpan(), _externalLayerDims[0], _externalLayerDims[1], dataObject)) 
            return false;     
        if (_inferenceSession == null)
        {
            return false; 
        }
        try
        {
            // A fresh binding and run options are created for each call and disposed after it;
            // results land in _outputTensorBuffer through the bound OrtValue.
            using (var iobind = _inferenceSession.CreateIoBinding())                 
            using (var runOptions = new RunOptions())
            {
                iobind.BindInput(_inputLayerName, _ortValInputs);
                iobind.BindOutput(_outputLayerName, _ortValOutputs);

                // Run the inference
                _inferenceSession.RunWithBinding(runOptions, iobind);
            }
        }
        catch (AccessViolationException ex)
        {
           
            // Both catch paths mark the session for rebuilding on the next call and skip
            // HandleModelOutput.
            _modelInferenceFailed = true;
            return false;
        }
        catch (Exception e){

            _modelInferenceFailed = true;
            return false;
        }

        HandleModelOutput(_outputTensorBuffer.AsSpan(), _externalLayerDims[0], _externalLayerDims[1], 
            _categoryCount, dataObject); 
        return true;
    }

    /// <summary>
    /// Releases resources once per successful initialisation because of the _resourcesDisposed
    /// guard; any later call returns early.
    /// </summary>
    private void DisposeResources()
    {
        if (_resourcesDisposed)
        {
            return;
        }
        _modelInferenceSession?.Dispose();
        _inferenceSession?.Dispose();
        _ortValInputs?.Dispose();
        _ortValOutputs?.Dispose();
        _resourcesDisposed = true;
    }
    
    public void Dispose()
    {
        DisposeResources(); 
    }
}
