/*
 * Gives derived API controllers controller/action attribute routing and a broker field taken from
 * GetBrokerInstance.
 */
using Microsoft.AspNetCore.Mvc;

namespace DalneTec.Online.Api.Controllers
{
    [ApiController]
    [Route("[controller]/[action]")]
    public abstract class BaseController : ControllerBase
    {
        protected Broker _broker = Broker.GetBrokerInstance();
    }
}
