/*
 * Declares a user's unread intramail count and fetching one message by id.
 */
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public interface IIntramailProvider
    {
        IntramailUnread GetUnreadCount(string userName);
        Intramail GetMessage(int id);
    }
}
