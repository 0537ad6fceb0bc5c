/*
 * Exposes the database paths, the credentials and the three service ports, but not the connection
 * strings built from them.
 */
namespace WelleVia.Configuration
{
    public interface IClientConfiguration
    {
        string SuperplusDbPath { get; }
        string ClinplusDbPath { get; }
        string DatabaseUser { get; }
        string DatabasePassword { get; }
        int ClinicalServicePort { get; }
        int CrsServicePort { get; }
        int HiServicePort { get; }
    }
}
