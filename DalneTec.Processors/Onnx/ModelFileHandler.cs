/*
 * Finds encrypted model files with the .ipm extension, reads the JSON header of each into an
 * in-memory catalogue, and later decrypts a chosen file's model bytes. Each file starts with the
 * ASCII marker ipmX, a 4-byte header length, a 32-byte SHA-256 hash and a 16-byte salt, followed
 * by AES ciphertext that holds the JSON header and then the model. AllFilesInDirectory must run
 * first to fill the static AvailableModels dictionary, which GetModelNames and both
 * GetModelMetadata overloads read. DecryptModel instead reads a file directly from its path and
 * does not consult the catalogue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.InternalData;
using DalneTec.Common.Settings.Glass;

namespace DalneTec.Processors.Onnx;

public static class ModelFileHandler
{
    /// <summary>
    /// Size in bytes of a SHA-256 digest, also reused as the AES key length, so the derived keys
    /// are 256-bit.
    /// </summary>
    private const int HashResultLength = 32;
    /// <summary>
    /// Passed to InternalData.GetDataForId to obtain the password bytes from which both the AES key
    /// and the IV are derived.
    /// </summary>
    private const long decryptId = -8716281536795222549; 
    private const string ModelFolderName = @"models\";
    private const string ExtraModelFolderName = @"ExtraModels\";
    /// <summary>
    /// Catalogue keyed by the identifiers handed out through _modelIdentifier; every
    /// AllFilesInDirectory call rebuilds it from scratch, so an identifier only holds until the
    /// next scan.
    /// </summary>
    private static Dictionary<int, ModelMetadata> AvailableModels = new();
    /// <summary>
    /// Last identifier assigned; it is incremented before use, so the first catalogued model gets
    /// 1.
    /// </summary>
    private static int _modelIdentifier = 0;
    
    /// <summary>
    /// Rebuilds the catalogue from the application's models folder, which must exist or
    /// Directory.GetFiles throws, and from the optional ExtraModels folder under the settings
    /// folder. Built-in files are processed first, so when a repeat turns up in ExtraModels the
    /// built-in entry is the one kept. An exception from a file with a wrong marker ends the scan
    /// with only the earlier files catalogued.
    /// </summary>
    public static void AllFilesInDirectory()
    {
        var filePaths =
            Directory.GetFiles(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, ModelFolderName), "*.ipm");

        var extraFilePaths = Array.Empty<string>();
        var extraModelsFolder = Path.Combine(ServiceLocator.Current.GetInstance<SettingsBase>().SettingsFolder, ExtraModelFolderName); 
        if (Directory.Exists(extraModelsFolder))
        {
            extraFilePaths = Directory.GetFiles(extraModelsFolder,"*.ipm");
        }

        IEnumerable<string> finalPaths = filePaths.Concat(extraFilePaths);
        
        // Identifiers restart at 1 on each scan, so an identifier kept from an earlier scan may
        // now point at a different model or at none.
        _modelIdentifier = 0;
        AvailableModels.Clear();
        foreach (var filePath in finalPaths)
        {
            string fileName = Path.GetFileName(filePath);
            string path = filePath;
            Stopwatch stopwatch = Stopwatch.StartNew();
            DecryptModelFilesMetaData(path);
            long stopwatchElapsedTicks = stopwatch.ElapsedTicks;
            // Converts raw ticks to milliseconds: for example, 25,000 ticks at a Frequency of
            // 10,000,000 per second gives 2.5 ms.
            float milliseconds =
                (1000f * stopwatchElapsedTicks) /
                Stopwatch.Frequency;
        }
    }
    /// <summary>
    /// Validates one file's plain-text prefix and hash, then hands the stream, positioned at the
    /// ciphertext, to DecryptFromStreamMetaData. A wrong marker throws, while a hash mismatch or an
    /// impossible header length returns quietly and leaves that file out of the catalogue.
    /// </summary>
    private static void DecryptModelFilesMetaData(string fileName)
    {
        var metaIdentifier = "ipmX";
        var idBytes = Encoding.UTF8.GetBytes(metaIdentifier);
        using (var ms = new MemoryStream())
        {
            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // The whole file is copied into memory because the hash check needs every byte and
                // the hash field is overwritten in place further down.
                fileStream.CopyTo(ms);
                var byteArray = ms.GetBuffer();
            }

            // identifier
            ms.Position = 0;
            var identifier = new byte[idBytes.Length];
            ms.Read(identifier, 0, identifier.Length);
            if (metaIdentifier != Encoding.UTF8.GetString(identifier))
            {
                throw new Exception("Invalid file identifier");
            }

            // length of json header
            var minLength = new byte[4];
            ms.Read(minLength, 0, minLength.Length);
            // Length in bytes of the decrypted JSON header, read from bytes 4-7 in the machine's
            // byte order.
            var jsonLength = BitConverter.ToInt32(minLength, 0);

            // hash of file
            var hashFromFile = new byte[HashResultLength];
            ms.Read(hashFromFile, 0, hashFromFile.Length);
            var position = idBytes.Length + 4;
            // The stored hash was computed with its own 32-byte field filled with 1, 2, ..., 32,
            // so the field at offsets 8-39 is rewritten with that pattern before hashing. The read
            // above has already taken the original bytes, and the stream position stays at 40.
            for (var i = 0; i < HashResultLength; i++)
            {
                ms.GetBuffer()[i + position] = (byte)(i + 1);
            }

            // Only ms.Length bytes are hashed because GetBuffer can return an array longer than
            // the data it holds.
            var hashOfFile = HashAlgorithmOnFile(ms.GetBuffer(), (int)ms.Length);
            var hashMatch = hashOfFile.SequenceEqual(hashFromFile);
            // A negative header length, or one larger than the whole file, cannot be valid, so the
            // file is skipped without an error.
            if (!hashMatch || jsonLength < 0 || jsonLength > ms.Length)
            {
                return;
            }

            // read salt
            var tmpArray = new byte[16];
            // Bytes 40-55 hold the salt. After this read the stream sits at offset 56, where the
            // ciphertext begins, which DecryptFromStreamMetaData relies on.
            ms.Read(tmpArray, 0, tmpArray.Length);
            DecryptFromStreamMetaData(fileName, ms, tmpArray, jsonLength);
        }
    }

    /// <summary>
    /// Decrypts only the first jsonLength bytes of plaintext, which is enough for the JSON header,
    /// without reading the model body. The header is then added to the catalogue unless an
    /// equivalent entry already exists.
    /// </summary>
    private static void DecryptFromStreamMetaData(string fileName, Stream readStream, byte[] salt, int jsonLength)
    {
        var modelMetadata = new ModelMetadata();
        var safelySecuredPassword = InternalData.GetDataForId(decryptId);
        var key = Encoding.UTF8.GetString(safelySecuredPassword);
        using var aes = Aes.Create();
        // Key and IV come from the same password and salt but use different hash functions and
        // iteration counts: PBKDF2 with SHA-384 over 9000 rounds gives a 32-byte key, and SHA-256
        // over 10000 rounds gives a 16-byte IV. Both must stay in step with DecryptFromStream.
        var keyBytes = new Rfc2898DeriveBytes(key, salt, 9000, HashAlgorithmName.SHA384)
            .GetBytes(HashResultLength);
        var ivBytes = new Rfc2898DeriveBytes(key, salt, 10000, HashAlgorithmName.SHA256)
            .GetBytes(16);
        // Aes.Create defaults to CBC mode with PKCS7 padding, so the ciphertext is decrypted in
        // that mode.
        var decryptor = aes.CreateDecryptor(keyBytes, ivBytes);

        using var cs = new CryptoStream(readStream, decryptor, CryptoStreamMode.Read);

        var readBufferMetaData = new byte[jsonLength];
        // ReadExactly throws EndOfStreamException if the plaintext is shorter than jsonLength.
        cs.ReadExactly(readBufferMetaData, 0, jsonLength);
        string jsonStringMetaData = Encoding.UTF8.GetString(readBufferMetaData);
        EncryptAIModels.ModelHeader header = JsonSerializer.Deserialize<EncryptAIModels.ModelHeader>(jsonStringMetaData);
        
        Enum.GetName(typeof(BaseModelType), header.BaseModel);
        Enum.GetName(typeof(ModelType), header.ModelType);
        
        modelMetadata.FileName = fileName;
        modelMetadata.AIModelHeader = header;
        
        // Looks for an existing entry with the same model name; only the first such entry is
        // compared.
        var firstOrDefault = AvailableModels.FirstOrDefault(kvp => kvp.Value.AIModelHeader.ModelName == header.ModelName);
        bool versionUpdate = false;
        if (firstOrDefault.Value != null)
        {
            bool oldVersionParse =
                float.TryParse(firstOrDefault.Value.AIModelHeader.ModelVersion, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out var oldVersion);
          
            bool newVersionParse = 
                float.TryParse(header.ModelVersion, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out var newVersion);
            
            // A file counts as a repeat only when both versions parse as numbers less than 0.0002
            // apart and the type and part number also match. For example, "1.2" and "1.20" both
            // parse to 1.2, so the new file is dropped. "1.2" against "1.3", or a non-numeric
            // version such as "beta", gives a new entry instead.
            if (oldVersionParse && newVersionParse && MathF.Abs(oldVersion-newVersion) < 0.0002 && 
                modelMetadata.AIModelHeader.ModelType == firstOrDefault.Value.AIModelHeader.ModelType &&
                modelMetadata.AIModelHeader.ModelPartNumber == firstOrDefault.Value.AIModelHeader.ModelPartNumber)
            {
                versionUpdate = true;
            }
        }
        // Entries that are not repeats get the next identifier; Dictionary.Add cannot collide
        // because identifiers only grow within a scan.
        if (!versionUpdate)
        {
            _modelIdentifier++;
            AvailableModels.Add(_modelIdentifier, modelMetadata);
        }
    }
    /// <summary>
    /// Returns display strings, keyed by catalogue identifier, for catalogued models whose base
    /// model equals applicationType and whose type is in supportedModelTypes. A model with part
    /// number 12, name Edge and version 1.0 appears as "12 Edge (1.0)", which is the form
    /// GetModelMetadata(string) parses back.
    /// </summary>
    public static Dictionary<int, string> GetModelNames(BaseModelType applicationType, List<ModelType> supportedModelTypes)
    {
        Dictionary<int, string> modelNames = [];
        foreach (KeyValuePair<int, ModelMetadata> kvp in AvailableModels)
        {
            ModelMetadata modelMetadata = kvp.Value;
            string modelName;
            var modelEnum = (ModelType)modelMetadata.AIModelHeader.ModelType;
            if (((BaseModelType)modelMetadata.AIModelHeader.BaseModel).Equals(applicationType) && supportedModelTypes.Contains(modelEnum))
            {
                 
                modelName =
                    $"{modelMetadata.AIModelHeader.ModelPartNumber} {modelMetadata.AIModelHeader.ModelName} ({modelMetadata.AIModelHeader.ModelVersion})";
                modelNames.Add(kvp.Key, modelName);
            }
        }

        return modelNames;
    }

    /// <summary>
    /// Looks up by catalogue identifier; the dictionary indexer throws KeyNotFoundException for an
    /// identifier absent from the current scan.
    /// </summary>
    public static ModelMetadata GetModelMetadata(int modelIdentifier)
    {
        var tmpModel = AvailableModels[modelIdentifier]; 
        tmpModel ??= null;   
        return tmpModel!;
    }

    /// <summary>
    /// Reverses the format built by GetModelNames. It splits on spaces and reads the first part as
    /// an unsigned part number, the second as the name and the third as the version with its
    /// parentheses trimmed. All three must match, so only single-word names can be found. When
    /// nothing matches, it returns false together with a new, empty ModelMetadata rather than null.
    /// </summary>
    public static (bool modelFound, ModelMetadata model ) GetModelMetadata(string modelName)
    {
        ModelMetadata tmpModel = new ModelMetadata();
        var modelFound = false;

        var nameParts = modelName.Split(' ');
        if (nameParts.Length > 2)
        {
            // A first part that is not a valid uint makes every comparison fail instead of
            // throwing.
            var parseOk = uint.TryParse(nameParts[0], out var modelNumber);
            var name = nameParts[1];
            var version = nameParts[2].Trim(new[] { '(', ')' });

            foreach (var kvp in AvailableModels)
            {
                var modelMetadataName = kvp.Value.AIModelHeader.ModelName;
                var modelMetadataVersion = kvp.Value.AIModelHeader.ModelVersion;
                var modelMetadataModelNumber = kvp.Value.AIModelHeader.ModelPartNumber;
                
                // string.Equals here is ordinal and case-sensitive.
                var modelNameComparison = modelMetadataName.Equals(name);
                var modelVersionComparison = modelMetadataVersion.Equals(version);
                var modelNumberComparison = parseOk && modelMetadataModelNumber.Equals(modelNumber);

                if (modelNameComparison && modelVersionComparison && modelNumberComparison)
                {
                    var index = kvp.Key;
                    tmpModel = AvailableModels[index];
                    return (true, tmpModel);
                }
            }
        }

        return (modelFound, tmpModel);
    }

    /// <summary>
    /// Resolves a file name against the application's models folder only, so files in ExtraModels
    /// are not reached this way.
    /// </summary>
    public static string GetModelFileWithDefaultPath(string modelFileName)
    {
        return Path.Combine(
            Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, ModelFolderName),
            modelFileName);
    }
    /// <summary>
    /// Reads and validates the file the same way as DecryptModelFilesMetaData, then returns the
    /// decrypted model bytes. A wrong marker throws. A hash mismatch, a bad header length or an
    /// out-of-range ModelSize returns an empty array, which callers must check for.
    /// </summary>
    public static byte[] DecryptModel(string fileName)
    {
        var modelIdentifier = "ipmX";
        var idBytes = Encoding.UTF8.GetBytes(modelIdentifier);
        using var ms = new MemoryStream();
        {
            using var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            fileStream.CopyTo(ms);
            var byteArray = ms.GetBuffer();
        }

        // identifier
        ms.Position = 0;
        var identifier = new byte[idBytes.Length];
        ms.Read(identifier, 0, identifier.Length);
        if (modelIdentifier != Encoding.UTF8.GetString(identifier))
        {
            throw new Exception("Invalid file identifier");
        }

        // length of json header
        var minLength = new byte[4];
        ms.Read(minLength, 0, minLength.Length);
        var jsonLength = BitConverter.ToInt32(minLength, 0);

        // hash of file
        var hashFromFile = new byte[HashResultLength];
        ms.Read(hashFromFile, 0, hashFromFile.Length);
        var position = idBytes.Length + 4;
        for (var i = 0; i < HashResultLength; i++)
        {
            // Same placeholder pattern as in DecryptModelFilesMetaData; the two readers must stay
            // in step.
            ms.GetBuffer()[i + position] = (byte)(i + 1);
        }

        var hashOfFile = HashAlgorithmOnFile(ms.GetBuffer(),(int)ms.Length);
        var hashMatch = hashOfFile.SequenceEqual(hashFromFile);
        if (!hashMatch)
        {
            return [];
        }

        if (jsonLength < 0 || jsonLength > ms.Length)
        {
            return [];
        }

        // read salt
        var tmpArray = new byte[16];
        ms.Read(tmpArray, 0, tmpArray.Length);
        return DecryptFromStream(ms, tmpArray, jsonLength).model;
    }

    /// <summary>
    /// Decrypts everything after the salt into memory, then splits the plaintext into jsonLength
    /// bytes of JSON header followed by header.ModelSize bytes of model. Any bytes after the model
    /// are ignored.
    /// </summary>
    private static (EncryptAIModels.ModelHeader header, byte[] model) DecryptFromStream(Stream readStream,
        byte[] salt, int jsonLength)
    {
        var safelySecuredPassword = InternalData.GetDataForId(decryptId);
        var key = Encoding.UTF8.GetString(safelySecuredPassword);

        using var aes = Aes.Create();
        var keyBytes = new Rfc2898DeriveBytes(key, salt, 9000, HashAlgorithmName.SHA384)
            .GetBytes(HashResultLength);
        var ivBytes = new Rfc2898DeriveBytes(key, salt, 10000, HashAlgorithmName.SHA256)
            .GetBytes(16);
        var decryptor = aes.CreateDecryptor(keyBytes, ivBytes);

        using var cs = new CryptoStream(readStream, decryptor, CryptoStreamMode.Read);
        using var finalWriteStream = new MemoryStream();
        // The full plaintext is buffered so its remaining length can be checked against ModelSize
        // before the model array is allocated.
        cs.CopyTo(finalWriteStream);
        finalWriteStream.Position = 0;

        var readBufferMetaData = new byte[jsonLength];
        finalWriteStream.Read(readBufferMetaData, 0, readBufferMetaData.Length);

        byte[] readBuffer;
        var jsonStringMetaData = Encoding.UTF8.GetString(readBufferMetaData);

        var header = JsonSerializer.Deserialize<EncryptAIModels.ModelHeader>(jsonStringMetaData)!;

        var remainingLength = finalWriteStream.Length - finalWriteStream.Position;
        // ModelSize comes from the header inside the file, so it is bounded by what remains. For
        // example, with 1,000,000 bytes left, a ModelSize of 1,200,000 gives an empty model.
        if (header.ModelSize < 0 || header.ModelSize > remainingLength)
        {
            return (header, []);
        }

        readBuffer = new byte[header.ModelSize];
        finalWriteStream.Read(readBuffer, 0, readBuffer.Length);
        return (header, readBuffer);
    }

    /// <summary>
    /// SHA-256 over the first size bytes of the array.
    /// </summary>
    private static byte[] HashAlgorithmOnFile(byte[] file, int size)
    {
        using var sha256 = SHA256.Create();
        return sha256.ComputeHash(file, 0, size);
    }
}
