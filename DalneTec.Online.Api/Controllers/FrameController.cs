/*
 * Returns a named camera's frame as a string, and its metadata, from the broker at
 * Frame/GetFrame/{cameraName} and Frame/GetFrameMetaData/{cameraName}.
 */
using DalneTec.Communication.Grpc;
using DalneTec.Online.Api.Models;
using Microsoft.AspNetCore.Mvc;

namespace DalneTec.Online.Api.Controllers
{
    public class FrameController : BaseController
    {
        [HttpGet("{cameraName}")]
        public string GetFrame(string cameraName)
        {
            return _broker.GetFrame(cameraName);
        }

        [HttpGet("{cameraName}")]
        public FrameMetaDataInformation GetFrameMetaData(string cameraName)
        {
            return _broker.GetFrameMetaData(cameraName);
        }
    }
}
