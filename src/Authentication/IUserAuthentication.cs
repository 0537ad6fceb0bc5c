/*
 * Checks a user's password and whether that user has full access.
 */
namespace WelleVia.Authentication
{
    public interface IUserAuthentication
    {
        bool IsPasswordValid(string userName, string password);
        bool DoesUserHaveFullAccess(string userName);
    }
}
