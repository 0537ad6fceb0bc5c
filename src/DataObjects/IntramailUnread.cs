/*
 * Wraps an unread message count in its own object.
 */
namespace WelleVia.DataObjects
{
    public class IntramailUnread
    {
		public int Count { get; set; }
	}
}
