using FirebirdSql.Data.FirebirdClient;
using System.Collections.Generic;

namespace WelleVia.DataObjects
{
    // Collection of roles
    public class UserRoles : List<UserRole>
    {
    }
}
