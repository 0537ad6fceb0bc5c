/*
 * Returns the client configuration chosen by the host name the request was sent to, and the action
 * returns the object directly rather than wrapping it in a result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using WelleVia.DataObjects;
using WelleVia.Providers;
using WelleVia.Providers.DataObjects;

namespace WelleVia.Controllers.Renmera
{
    [Authorize]
    [Route("api/v1/[controller]")]
    public class RenmeraClientConfigurationController : Controller
    {
        private readonly IRenmeraClientConfigurationProvider configurationProvider;

        public RenmeraClientConfigurationController(IRenmeraClientConfigurationProvider configurationProvider)
        {
            this.configurationProvider = configurationProvider;
        }

        [HttpGet]
        public RenmeraClientConfiguration Get()
        {
            // Request.Host.Host is the host name without any port, so requests to different ports
            // on the same host resolve with the same key.
            return configurationProvider.GetClientConfiguration(HttpContext.Request.Host.Host);
        }
    }
}
