/*
 * Declares a lookup that picks the client configuration from the incoming hostname.
 */
using WelleVia.DataObjects;

namespace WelleVia.Providers
{
    public interface IRenmeraClientConfigurationProvider
    {
        RenmeraClientConfiguration GetClientConfiguration(string incomingHostname);
    }
}
