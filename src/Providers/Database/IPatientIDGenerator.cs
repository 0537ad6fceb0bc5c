/*
 * Declares a single call that gets the next patient identifier from a generator.
 */
namespace WelleVia.Providers.Database
{
    public interface IPatientIDGenerator
    {
        int GetNextPatientIDFromGenerator();
    }
}
