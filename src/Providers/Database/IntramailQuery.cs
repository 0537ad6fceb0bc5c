/*
 * Counts a user's unread internal mail and loads one message, turning the "Y" flags on each row
 * into booleans.
 */
using System;
using System.Linq;
using EF6Model.Superplus;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    /// <summary>
    /// Internal practice mail; flags are stored as "Y"/"N".
    /// </summary>
    public class IntramailQuery : IIntramailQuery
    {
        private readonly SuperplusDB superplus;

        public IntramailQuery(SuperplusDB superplus)
        {
            this.superplus = superplus ?? throw new ArgumentNullException(nameof(superplus));
        }

        /// <summary>
        /// Messages to the user, matched upper-cased, that are neither read nor deleted.
        /// </summary>
        public int GetUnreadIntramailCount(string userName)
        {
            // Upper-casing both sides makes the match ignore case, e.g. "abc" matches a RECIPIENT
            // of "ABC"; a null userName throws here.
            userName = userName.ToUpper();
            // Any IS_READ or IS_DELETED value other than "Y", such as "N", counts as not set.
            return superplus.INTRAMAIL.Count(m => m.RECIPIENT.ToUpper() == userName && m.IS_READ != "Y" && m.IS_DELETED != "Y");
        }

        /// <summary>
        /// Returns null when no row has the id; each flag is true only for "Y", so "N" or any other
        /// value reads as false.
        /// </summary>
        public Intramail GetIntramailMessage(int messageId)
        {
            return superplus.INTRAMAIL.Where(m => m.INTRAMAIL_ID == messageId)
                .Select(m => new Intramail
                {
                    Id = m.INTRAMAIL_ID,
                    Message = m.MESSAGE,
                    Sender = m.SENDER,
                    Recipient = m.RECIPIENT,
                    Subject = m.SUBJECT,
                    CreationTime = m.CREATION_TIME,
                    Read = m.IS_READ == "Y",
                    LinkedPatientId = m.LINKED_PATIENT_ID,
                    InPatientHistory = m.IN_PATIENT_HISTORY == "Y",
                    Deleted = m.IS_DELETED == "Y"
                })
                .SingleOrDefault();
        }
    }
}
