using System;
using System.IO;
using System.Linq;

using Onnx;
using EncryptAIModels;

using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using DalneTec.Common;

#pragma warning disable CS8618, CS8625, CS8604

namespace DalneTec.Processors.Onnx
{
    /// <summary>
    /// Base for classifiers that run an ONNX model decrypted from file; subclasses fill the input
    /// tensor from their own image data.
    /// </summary>
    internal abstract class ImageClassifier : IDisposable
    {
        #region Private Members
        private readonly string _inputLayerName;
        private readonly string _outputLayerName;
        private InferenceSession? _inferenceSession;
        private int _inputWidth;
        private int _inputHeight;
        private int _inputChan;
        private int _numCats;
        private OrtValue _ortValInputs;
        private OrtValue _ortValOutputs;

        private float[] _inputTensorBuffer;
        private float[] _outputTensorBuffer;
        private readonly ModelInferenceSession _modelInferenceSession = new ModelInferenceSession();
        private readonly byte[] _byteModel;
        private bool _resourcesDisposed = true;

        // Initialise the AI model

        protected ImageClassifier(string modelFileName, string inputLayerName, string outputLayerName)
        {
            _inputLayerName = inputLayerName;
            _outputLayerName = outputLayerName;

            // Load encrypted model file into the buffer

            _byteModel = ModelFileHandler.DecryptModel(modelFileName);
            // Stops construction if decryption gives no model bytes, so later calls always have a
            // model to load.
            if (_byteModel == null || _byteModel == Array.Empty<byte>() || _byteModel.Length == 0)
            {
                ErrorLogService.Error(this.GetType(), "Error while decrypting the flame classifier model", ".ctor");
                throw new System.Exception("No flame model loaded");
            }
        }
        #endregion Private Members

        #region Public Methods
        /// <summary>
        /// Perform AI Initialization using the user given AI Model File Loaction and Model layer names.
        /// </summary>
        public void Initialize()
        {
            // Failures are logged and not thrown, so after a failed call the classifier stays
            // uninitialised and inference returns -1.
            try
            {
                // Dispose the resources if it was already initialized
                if (_inferenceSession != null)
                {
                    DisposeResources();
                }

                // Create inference session with options

                _inferenceSession = _modelInferenceSession.InitializeModel(_byteModel);
                if (_inferenceSession == null)
                {
                    ErrorLogService.Error(this.GetType(), $"In ImageClassifier, Initialize method," +
                        $"  inferenceSession is null =  {_inferenceSession == null}", nameof(Initialize));
                    return;
                }

                // Get input dimensions and allocate AI inputs buffer

                int[] inputDim = _inferenceSession.InputMetadata[_inputLayerName].Dimensions;
                // Input dimensions are read as NCHW: channels, height, width.
                _inputWidth = inputDim[3];
                _inputHeight = inputDim[2];
                _inputChan = inputDim[1]; // Input channels

                // Get output dimensions and allocate AI output buffer

                int[] outputDim = _inferenceSession.OutputMetadata[_outputLayerName].Dimensions;
                // The batch is fixed at 1, so the buffers hold exactly one image and one result
                // set.
                inputDim[0] = 1;  // Batch size
                outputDim[0] = 1;

                _numCats = outputDim[1]; // Number of output neurons

                // Allocate buffer for input tensor
                _inputTensorBuffer = GC.AllocateArray<float>(_inputWidth * _inputHeight * _inputChan, true);

                // Allocate buffer for output tensor
                _outputTensorBuffer = GC.AllocateArray<float>(_numCats, true);

                // Create input tensor references from the memory
                _ortValInputs = OrtValue.CreateTensorValueFromMemory(OrtMemoryInfo.DefaultInstance,
                    _inputTensorBuffer.AsMemory(), IntArrayExtensions.ToLongArray(inputDim));

                // Create output tensor references from the memory
                _ortValOutputs = OrtValue.CreateTensorValueFromMemory(OrtMemoryInfo.DefaultInstance,
                    _outputTensorBuffer.AsMemory(), IntArrayExtensions.ToLongArray(outputDim));

                // Set only after every resource exists, so a partial failure leaves nothing marked
                // as needing release.
                _resourcesDisposed = false;

                ErrorLogService.Info(this.GetType(), "INFORMATION: ImageClassifier model initialization successful.", nameof(Initialize));
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(this.GetType(),
                    "Error while initializing AI flame processor from ImageClassifier file", ex, nameof(Initialize));
            }
        }

        /// <summary>
        /// Runs AI Inference using the given input frame
        /// </summary>
        /// <param name="dataObject">Passed in object to represent the image frame data</param>
        /// <returns>Frame Class Identifier</returns>
        [System.Security.SecurityCritical]
        protected int RunInference(object dataObject)
        {
            // Returns -1 for every failure, which callers must tell apart from a valid class
            // index.
            if (_inferenceSession == null)
            {
                ErrorLogService.Error(this.GetType(), "Image processor not initalised, InferenceSession",
                    nameof(RunInference));
                return -1;
            }

            if (!PopulateInputBuffer(_inputTensorBuffer.AsSpan(), _inputWidth, _inputHeight, _inputChan, dataObject))
            {
                ErrorLogService.Error(this.GetType(), "PopulateInputBuffer() returns null, in ImageClassifier. ImageFrame is null.",
                    nameof(RunInference));
                return -1;
            }

            if (_inputTensorBuffer == null || _inputTensorBuffer.Length == 0)
            {
                ErrorLogService.Error(this.GetType(), "Image processor not initialised, Buffer",
                    nameof(RunInference));
                return -1;
            }

            if (_inputWidth <= 0 || _inputHeight <= 0 || _inputChan <= 0)
            {
                ErrorLogService.Error(this.GetType(), "Image processor not inialised, Dimensions",
                    nameof(RunInference));
                return -1;
            }

            try
            {
                using OrtIoBinding ioBinding = _inferenceSession.CreateIoBinding();
                ioBinding.BindInput(_inputLayerName, _ortValInputs);
                ioBinding.BindOutput(_outputLayerName, _ortValOutputs);
                // Running with bindings writes the results straight into the output buffer.
                using RunOptions runOptions = new RunOptions() { LogVerbosityLevel = 4 };
                _inferenceSession.RunWithBinding(runOptions, ioBinding);

                ErrorLogService.Info(this.GetType(), "Information : Flame model inference completed.",
                    nameof(RunInference));
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(this.GetType(), "Image processor model binding failed", ex,
                    nameof(RunInference));
                return -1;
            }

            // Show the result
            int classIndex = Array.IndexOf(_outputTensorBuffer, _outputTensorBuffer.Max());
            ErrorLogService.Info(this.GetType(), $"INFORMATION: ImageClassifier , Flame processor model execution completed successfully and " +
                $"predicted Flame Class is {classIndex}", nameof(RunInference));

            return classIndex;
        }

        /// <summary>
        /// Dispose the resources that are created by this instance.
        /// </summary>
        private void DisposeResources()
        {
            // This flag also stops release from running twice when Initialize and Dispose both
            // call it.
            if (_resourcesDisposed)  // Return if no resources to free
            {
                return;
            }
            _modelInferenceSession?.Dispose();
            _inferenceSession?.Dispose();

            // Release the OrtValue wrappers too
            _ortValInputs?.Dispose();
            _ortValOutputs?.Dispose();

            _resourcesDisposed = true;
        }

        /// <summary>
        /// This method to be implemented by derived class to appropriately fill the buffer as per implementation.
        /// </summary>
        protected abstract bool PopulateInputBuffer(Span<float> inputBuffer, int width, int height, int inputChannels, object dataObject);


        /// <summary>
        /// Statisfy <see cref="IDisposable.Dispose"/>
        /// </summary>
        public void Dispose()
        {
            // Releases native inference resources; without it they stay held after the classifier
            // is dropped.
            DisposeResources();
        }
        #endregion Public Methods
    }
}
#pragma warning restore
