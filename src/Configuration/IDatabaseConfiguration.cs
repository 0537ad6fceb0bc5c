/*
 * Exposes only the two database connection strings.
 */
namespace WelleVia.Configuration
{
    public interface IDatabaseConfiguration
    {
        string SuperplusConnectionString { get; }
        string ClinplusConnectionString { get; }
    }
}
