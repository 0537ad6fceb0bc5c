/*
 * Exposes the Port setting and whether HTTPS is on.
 */
namespace WelleVia.Configuration
{
    public interface IHTTPConfig
    {
        bool UseHttps { get; }
        int Port { get; }
    }
}
