using System.Text;
using DalneTec.Common.Settings.Glass;
using DalneTec.Processors.Onnx;
using Onnx;
using Xunit;

namespace DalneTec.Processors.Tests;

/// <summary>
/// Reading a model's header or body takes the password from InternalData, whose static constructor names
/// WPF's Application (its fatal path), so in this host every decrypting step fails with 'PresentationFramework':
/// the listing and decryption, and with them ImageClassifier/UNetSegmenter/YoloOnnxEngine construction, are
/// followed through the code. What runs before the password: the folder scan, the identifier and hash checks,
/// and the session that loads a model's bytes (a Flatten model written here as protobuf).
/// </summary>
public class OnnxTests
{
    private class ModelSettings : TestSettings
    {
        public ModelSettings(string folder) => _solutionName = folder;
    }

    [Fact]
    public void ScanSkipsAFileWithAWrongHashAndStopsAtAWrongIdentifier()
    {
        var extra = Directory.CreateTempSubdirectory().FullName;
        TestLocator.Set(new ModelSettings(extra));
        var models = Path.Combine(Path.GetDirectoryName(typeof(ModelFileHandler).Assembly.Location)!, @"models\");
        Directory.CreateDirectory(models);
        var tampered = Path.Combine(models, "tampered.ipm");
        File.WriteAllBytes(tampered, [.. "ipmX"u8, .. new byte[60]]);

        ModelFileHandler.AllFilesInDirectory();
        Assert.Empty(ModelFileHandler.GetModelNames(BaseModelType.GlassFlameClassification, [ModelType.Classification]));
        Assert.Empty(ModelFileHandler.DecryptModel(tampered));

        Directory.CreateDirectory(Path.Combine(extra, @"ExtraModels\"));
        File.WriteAllBytes(Path.Combine(extra, @"ExtraModels\", "bad.ipm"), new byte[64]);
        Assert.Equal("Invalid file identifier", Assert.Throws<Exception>(ModelFileHandler.AllFilesInDirectory).Message);
        File.Delete(tampered);
    }

    [Fact]
    public void SessionLoadsAModelOnTheCpuWhenDirectMlIsMissing()
    {
        var model = Pb((1, 8L), (8, Pb((2, 13L))), (7, Pb((1, Pb((1, "input"), (2, "output"), (4, "Flatten"))), (2, "g"),
            (11, Value("input", 1, 3, 1, 1)), (12, Value("output", 1, 3)))));
        using var session = new ModelInferenceSession();

        Assert.Equal([1, 3, 1, 1], session.InitializeModel(model).InputMetadata["input"].Dimensions);
    }

    private static byte[] Value(string name, params long[] dims) =>
        Pb((1, name), (2, Pb((1, Pb((1, 1L), (2, Pb(dims.Select(d => (1, (object)Pb((1, d)))).ToArray())))))));

    /// <summary>Protobuf fields: long as varint, string and bytes length-delimited.</summary>
    private static byte[] Pb(params (int Field, object Value)[] fields)
    {
        var output = new List<byte>();
        void Varint(ulong v) { for (; v >= 0x80; v >>= 7) output.Add((byte)(v | 0x80)); output.Add((byte)v); }
        foreach (var (field, value) in fields)
        {
            var bytes = value is string s ? Encoding.UTF8.GetBytes(s) : value as byte[];
            Varint((ulong)(field << 3 | (bytes == null ? 0 : 2)));
            if (bytes == null) { Varint((ulong)(long)value); continue; }
            Varint((ulong)bytes.Length);
            output.AddRange(bytes);
        }
        return output.ToArray();
    }
}
