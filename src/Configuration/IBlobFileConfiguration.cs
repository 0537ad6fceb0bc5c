/*
 * Exposes only the BlobsPath setting.
 */
namespace WelleVia.Configuration
{
    public interface IBlobFileConfiguration
    {
        string BlobsPath { get; }
    }
}
