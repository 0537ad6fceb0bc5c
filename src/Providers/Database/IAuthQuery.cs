namespace WelleVia.Providers.Database
{
    /// <summary>
    /// Credential and permission lookups that back login checks.
    /// </summary>
    public interface IAuthQuery
    {
        /// <summary>
        /// Gets the password hash.
        /// </summary>
        /// <returns>The password hash.</returns>
        /// <param name="userName">User name.</param>
        string GetPasswordHash(string userName);

        /// <summary>
        /// Gets the API key for the server.
        /// </summary>
        /// <returns>The API key.</returns>
        string GetApiKey();

        /// <summary>
        /// Gets the ID for the server database.
        /// </summary>
        /// <returns>The database identifier.</returns>
        int GetDatabaseId();

        /// <summary>
        /// Does the user have the specified function assigned (directly or by role).
        /// </summary>
        /// <returns><c>true</c>, if user has function, <c>false</c> otherwise.</returns>
        /// <param name="userName">Username (not the AUSEPlus user code).</param>
        /// <param name="functionID">Function ID</param>
        bool DoesUserHaveFunction(string userName, int functionID);

    }
}
