/*
 * Extracts the site ID and API key from an access token made of colon-separated parts: the header
 * constant, the site ID, the key, and an optional fourth part. Both methods split the token the
 * same way. They return an empty string when the token is null or empty, the header differs, or
 * the part count is not 3 or 4. The message classes below carry requests and responses relayed
 * over SignalR.
 */
using System;
using System.Linq;

namespace GatewayHelper
{
    /// <summary>
    /// Routines to handle common operations on the Request object.  This is used over IP (token) or over SignalR (string only)
    /// </summary>
    public static class RequestHelper
    {
        /// <summary>
        /// This must match the token's first part exactly, including case.
        /// </summary>
        private const string CTokenHeader = "ZED";

        public static string SiteID(string accessToken)
        {
            string siteID = "";
            if (!string.IsNullOrEmpty(accessToken))
            {
                string[] tokenParts = accessToken.Split(':');
                if (tokenParts.FirstOrDefault() == CTokenHeader)
                {
                    if (tokenParts.Count() == 3 || tokenParts.Count() == 4) // with or without timestamp
                    {
                        // The site part is parsed as an integer and written back out, so
                        // "ZED:007:key" gives "7" and a non-numeric part gives an empty string.
                        if (int.TryParse(tokenParts[1], out int siteIDint))
                        {
                            siteID = siteIDint.ToString();
                        }
                    }
                }
            }

            return siteID;
        }

        public static string ApiKey(string accessToken)
        {
            string apiKey = "";
            if (!string.IsNullOrEmpty(accessToken))
            {
                string[] tokenParts = accessToken.Split(':');
                if (tokenParts.FirstOrDefault() == CTokenHeader)
                {
                    if (tokenParts.Count() == 3 || tokenParts.Count() == 4) // with or without timestamp
                    {
                        // The key is returned as written. A key that contains a colon adds parts,
                        // so the token is rejected; for example "ZED:12:a:b:c" has five parts and
                        // yields "".
                        apiKey = tokenParts[2];
                    }
                }
            }

            return apiKey;        
        }
    }

    public class SignalRRequestMessage
    {
        public string Method { get; set; }
        public string Url { get; set; }
        public string Query { get; set; }
        public string Id { get; set; }
        public System.Collections.Generic.Dictionary<string, string> Headers { get; set; }
        public byte[] Body { get; set; }
    }


    public class SignalRResponseMessage
    {
        public string Id { get; set; }
        public string Data { get; set; }
        
        public int Code { get; set; }
        
        public System.Collections.Generic.Dictionary<string, string> Headers { get; set; }

        /// <summary>
        /// Headers starts empty so callers can add entries without checking for null.
        /// </summary>
        public SignalRResponseMessage()
        {
            this.Headers = new System.Collections.Generic.Dictionary<string, string>();
        }
    }
}
