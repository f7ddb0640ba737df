/*
 * Pairs frame data held as a string with its metadata; the constructor creates the metadata
 * object, so that property starts out non-null.
 */
using DalneTec.Communication.Grpc;

namespace DalneTec.Online.Api.Models
{
    public class FrameInformation
    {
        public FrameInformation()
        {
            this.FrameMetaDataInformation = new FrameMetaDataInformation();
        }
        public string LiveFrameData { get; set; }
        public FrameMetaDataInformation FrameMetaDataInformation { get; set; }
    }
}
