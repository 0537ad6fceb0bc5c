using NLog;
using System;
using Renmera.Encryption;
using WelleVia.Providers.Database;


namespace WelleVia.Authentication
{
    /// <summary>
    /// User Authentication provides a class that can verify the important data about the renmera
    /// end user, such as password hashes and whether they are permitted to use the api
    /// </summary>

    public class UserAuthentication : IUserAuthentication
    {
        /// <summary>
        /// Both dependencies are required, and the constructor throws ArgumentNullException if
        /// either is null.
        /// </summary>
        private readonly IAuthQuery authQuery;
        private readonly IPassword _crypto;

        //Work method to determine whether a user has access rights to use the api,
        //this is a specially built function, so it is defined by its specific id number
        //in the Renmera Database
        const int _allAccessFunctionID = 1215;

        public UserAuthentication(IAuthQuery authQuery, IPassword hashFunction)
        {
            this.authQuery = authQuery ?? throw new System.ArgumentNullException(nameof(authQuery));
            _crypto = hashFunction ?? throw new System.ArgumentNullException(nameof(hashFunction));
        }

        public bool IsPasswordValid(string userName, string password)
        {
            var pwordHash = authQuery.GetPasswordHash(userName);
            //supply a default hash for non existing user name, so the same time is used in either case
            //so that attackers cannot determine if it is a valid user name or not

            if (pwordHash == null)
            {
                // The dummy hash keeps an unknown user name taking about as long as a wrong
                // password.
                log.Debug("Username not found, will run a hash anyway so it takes longer");
                _crypto.HashPassword("this is a random string");
                return false;
            }
           

            // If verification throws, for example on a malformed stored hash, the result is a
            // plain refusal rather than an error.
            try
            {
                return _crypto.VerifyPassword(pwordHash, password);
            }

            catch (Exception x)
            {
                log.Error("Password verification failure, with error: {0}", x.Message);
             
                return false;
            }
        }

        /// <summary>
        /// Full access depends only on holding function 1215, with nothing else checked.
        /// </summary>
        public bool DoesUserHaveFullAccess(string userName)
        {
            return authQuery.DoesUserHaveFunction(userName, _allAccessFunctionID);
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }
}
