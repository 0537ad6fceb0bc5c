/*
 * Picks which of two databases, Superplus or Clinplus, a raw-table call targets.
 */
namespace WelleVia.Providers.RawTables
{
    public enum UseDB
    {
        Superplus,
        Clinplus
    }
}
