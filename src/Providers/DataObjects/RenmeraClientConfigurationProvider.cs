using System;
using WelleVia.Configuration;
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public class RenmeraClientConfigurationProvider : IRenmeraClientConfigurationProvider
    {
        private readonly IClientConfiguration clientConfiguration;

        public RenmeraClientConfigurationProvider(IClientConfiguration clientConfiguration)
        {
            this.clientConfiguration = clientConfiguration;
        }

        RenmeraClientConfiguration IRenmeraClientConfigurationProvider.GetClientConfiguration(string incomingHostname)
        {
            // incoming hostname could be FQDN
            incomingHostname = incomingHostname.ToLowerInvariant();
            // Both paths are lowercased before matching, so a path stored as "LOCALHOST:..." still
            // matches the lowercase search strings; the returned paths stay lowercase.
            string superplus = clientConfiguration.SuperplusDbPath.ToLowerInvariant();
            string clinplus = clientConfiguration.ClinplusDbPath.ToLowerInvariant();

            // Only a loopback name at the very start of a path is replaced. For example,
            // "localhost:c:/data/sp.fdb" with host "srv1" becomes "srv1:c:/data/sp.fdb".
            superplus = ReplaceLocalHost(superplus, incomingHostname);
            clinplus = ReplaceLocalHost(clinplus, incomingHostname);

            return new RenmeraClientConfiguration()
            {
                SuperplusPath = superplus,
                ClinplusPath = clinplus,
                DatabaseUsername = clientConfiguration.DatabaseUser,
                DatabasePassword = clientConfiguration.DatabasePassword,
                ClinicalServiceUrl = "http://" + incomingHostname + ":" + clientConfiguration.ClinicalServicePort,
                CrsAppServerUrl = "http://" + incomingHostname + ":" + clientConfiguration.CrsServicePort,
                HiServiceUrl = "http://" + incomingHostname + ":" + clientConfiguration.HiServicePort
            };
        }

        private string ReplaceLocalHost(string input, string hostnameToUse)
        {
            input = ReplaceFromStart(input, "127.0.0.1", hostnameToUse);
            return ReplaceFromStart(input, "localhost", hostnameToUse);
        }

        private string ReplaceFromStart(string text, string search, string replace)
        {
            var pos = text.IndexOf(search);
            // A result of -1 (not found) and a match further into the text both fall here, so
            // "db/localhost" comes back unchanged.
            if (pos != 0)
            {
                return text;
            }
            return replace + text.Substring(pos + search.Length);
        }
    }
}
