/*
 * Exposes the NLog log level together with the session name.
 */
namespace WelleVia.Configuration
{
    public interface ILoggingConfiguration
    {
        NLog.LogLevel LogLevel { get; }
        string Session { get; }
    }
}
