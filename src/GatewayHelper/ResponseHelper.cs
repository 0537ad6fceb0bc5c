using Newtonsoft.Json;
using System.Linq;

namespace GatewayHelper
{
    static class ResponseHelper
    {
        /// <summary>
        /// Build an error body from the given error type and description
        /// </summary>
        /// <returns>Constructed response message</returns>
        public static string ErrorResponse(ErrorType type, string description)
        {
            var body = new
            {
                type = type.ToString(),
                description = description
            };

            return JsonConvert.SerializeObject(body);
        }

        /// <summary>
        /// Member names are serialised as the wire value, so renaming one changes the API output.
        /// </summary>
        public enum ErrorType
        {
            invalid_format,
            access_token,
            otp,
            timeout,
            no_practice
        }
    }
}
