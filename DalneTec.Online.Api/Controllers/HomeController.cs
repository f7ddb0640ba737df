/*
 * Lists the device information the broker reports, at route Home/GetDevices, returning the
 * broker's sequence unchanged for the framework to serialize.
 */
using System.Collections.Generic;
using DalneTec.Communication.Grpc;
using DalneTec.Online.Api.Models;
using Microsoft.AspNetCore.Mvc;

namespace DalneTec.Online.Api.Controllers
{
    public class HomeController : BaseController
    {
        [HttpGet]
        public IEnumerable<DeviceInformation> GetDevices()
        {
            return _broker.GetListDeviceInformation();
        }
    }
}
