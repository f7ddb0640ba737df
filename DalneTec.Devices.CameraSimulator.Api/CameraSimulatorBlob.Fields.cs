namespace DalneTec.Devices.CameraSimulator.Api
{
    public partial class CameraSimulatorBlob
    {
        /// <summary>
        /// Copies the camera type and calibration labels into the blob's character fields, null
        /// terminated and cut to fit, the reverse of PopulateFieldsFromStruct.
        /// </summary>
        private unsafe void PopulateStructFromFields()
        {
            fixed (char* p = _blobData.CameraType) CopyText(_cameraType, new Span<char>(p, 16));
            fixed (char* p = _blobData.CalLabel1) CopyText(_calLabel1, new Span<char>(p, 128));
            fixed (char* p = _blobData.CalLabel2) CopyText(_calLabel2, new Span<char>(p, 128));
        }

        private static void CopyText(string text, Span<char> target)
        {
            target.Clear();
            text ??= string.Empty;
            text.AsSpan(0, Math.Min(text.Length, target.Length - 1)).CopyTo(target);
        }
    }
}
