/*
 * Exposes read-only camera queries over GET. Each action passes its route or query values straight
 * to the broker and returns the result as the body. Routes take the form
 * Cameras/{action}/{cameraName}, except Get, which reads cameraName, x and y from the query
 * string.
 */
using DalneTec.Online.Api.Models;
using Microsoft.AspNetCore.Mvc;

namespace DalneTec.Online.Api.Controllers
{
    public class CamerasController : BaseController
    {
        /// <summary>
        /// No range check is done here; x and y reach the broker unchanged.
        /// </summary>
        [HttpGet]
        public double Get(string cameraName, int x, int y)
        {
            return _broker.GetTemperatureAt(cameraName, x, y);
        }

        [HttpGet("{cameraName}")]
        public DeviceInformation GetDevice(string cameraName)
        {
            return _broker.GetDeviceInformation(cameraName);
        }

        [HttpGet("{cameraName}")]
        public RoiSettings GetRoiSettings(string cameraName)
        {
            return _broker.GetRoiSettings(cameraName);
        }

        [HttpGet("{cameraName}")]
        public PaletteInformation GetPalette(string cameraName)
        {
            return _broker.GetPaletteSettings(cameraName);
        }

        [HttpGet("{cameraName}")]
        public RotationAndFlipInformation GetRotationAndFlipInformation(string cameraName)
        {
            return _broker.GetRotationAndFlipInformation(cameraName);
        }
    }
}
