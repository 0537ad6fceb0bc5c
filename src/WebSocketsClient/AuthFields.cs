/*
 * Holds the credential values that ValidateBody reads from a parsed auth request body.
 */
using System.Dynamic;

namespace WelleVia.WebSocketsClient
{
    internal class AuthFields
    {
        public string Grant { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string OtpCode { get; set; }
    }
}
