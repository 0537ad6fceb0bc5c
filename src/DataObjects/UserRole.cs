namespace WelleVia.DataObjects
{
    /// <summary>
    /// One role held by a user; UserRoles is a list of these.
    /// </summary>
    public class UserRole
    {
    }
}
