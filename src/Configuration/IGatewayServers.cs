/*
 * Exposes the gateway server names as a list.
 */
using System.Collections.Generic;

namespace WelleVia.Configuration
{
    public interface IGatewayServers
    {
        List<string> GatewayServers { get; }
    }
}
