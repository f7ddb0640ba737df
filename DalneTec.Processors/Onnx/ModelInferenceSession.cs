/*
 * Creates an ONNX Runtime inference session from an in-memory model and keeps it, so it is
 * released on Dispose. The public overload retries creation up to four times, using DirectML for
 * the first three tries and the CPU provider for the last one. It returns null if every try fails.
 */
using System;
using System.Threading;
using Microsoft.ML.OnnxRuntime;
using EncryptAIModels;
using DalneTec.Common;

namespace Onnx
{
    public class ModelInferenceSession : IDisposable
    {
        private InferenceSession _inferenceSession;

        #region Public Functions

        //Function read ONNX AI model
        public InferenceSession InitializeModel(byte[] byteModel)
        {
            try
            {
                // Tries 0 to 2 use DirectML and try 3 uses the CPU; each failure is logged and
                // followed by a 50 ms pause.
                for (int i = 0; i < 4; i++)
                {
                    try
                    {
                        var cpuLoad = (i == 3);
                        // The null-coalescing throw sends a missing session into the same
                        // log-and-retry path as an exception.
                        var session = InitializeModel(byteModel, cpuLoad)
                                      ?? throw new Exception();
                        return session;
                    }
                    catch (Exception e)
                    {
                        ErrorLogService.Error(GetType(), "Error while initialising AI model", e, "InitializeModel");
                    }
                    Thread.Sleep(50);
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        //Function create new InferenceSession with data from AI model
        private InferenceSession InitializeModel(byte[] byteModel, bool cpuMode = false)
        {
            try
            {
                // Null and zero-length models are rejected before any session options are built.
                if (byteModel == Array.Empty<byte>() || byteModel == null || byteModel.Length == 0)
                {
                    throw new Exception("No model loaded...");
                }
                // The options are disposed once the session has been created, because the session
                // does not need them kept alive.
                using (var sessionOptions = new SessionOptions
                {
                    ExecutionMode = ExecutionMode.ORT_PARALLEL,
                    GraphOptimizationLevel = GraphOptimizationLevel.ORT_DISABLE_ALL // can use : ORT_DISABLE_ALL or ORT_ENABLE_BASIC, ORT_ENABLE_ALL
                })
                {
                    if (cpuMode == false)
                        sessionOptions.AppendExecutionProvider_DML();
                    else
                        sessionOptions.AppendExecutionProvider_CPU();
                    // Only one session is kept, so the previous one is released before it is
                    // replaced.
                    _inferenceSession?.Dispose();
                    _inferenceSession = new InferenceSession(byteModel, sessionOptions);
                    return _inferenceSession;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _inferenceSession?.Dispose();
        }
        #endregion

    }
}
