/*
 * Declares lookups for a user's unread intramail count and for one message by its identifier.
 */
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    public interface IIntramailQuery
    {
        int GetUnreadIntramailCount (string userName);
        Intramail GetIntramailMessage(int messageId);
    }
}
