/*
 * Plain property bag of descriptive model metadata, with no logic of its own.
 */
namespace EncryptAIModels
{
    public class ModelHeader
    {
        public string ModelName { get; set; }

        public string ModelVersion { get; set; }

        public long ModelSize { get; set; }

        public int ModelType { get; set; }

        public int BaseModel { get; set; }

        public uint ModelPartNumber { get; set; }
    }
}
