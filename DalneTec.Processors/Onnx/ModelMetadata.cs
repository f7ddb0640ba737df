/*
 * Holds a model file name together with its optional AIModelHeader as settable properties.
 */
using System.Security.Cryptography;
using System.Text.Json;

using EncryptAIModels;
using DalneTec.Common;

namespace DalneTec.Processors.Onnx
{
    public class ModelMetadata
    {

        public string? FileName { get; set; }

        public ModelHeader? AIModelHeader { get; set; }
    }


}
