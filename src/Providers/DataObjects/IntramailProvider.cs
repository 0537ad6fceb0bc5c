/*
 * Thin wrapper over the intramail query: it wraps a user's unread count in an IntramailUnread
 * object and fetches a single message by id unchanged.
 */
using System;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;

namespace WelleVia.Providers.DataObjects
{
    public class IntramailProvider : IIntramailProvider
    {
        private readonly IIntramailQuery intramailQuery;

        public IntramailProvider(IIntramailQuery intramailQuery)
        {
            // A missing query fails at construction rather than on first use.
            this.intramailQuery = intramailQuery ?? throw new ArgumentNullException(nameof(intramailQuery));
        }

        public IntramailUnread GetUnreadCount(string userName)
        {
            return new IntramailUnread { Count = intramailQuery.GetUnreadIntramailCount(userName) };
        }

        public Intramail GetMessage(int id)
        {
            return intramailQuery.GetIntramailMessage(id);
        }
    }
}
