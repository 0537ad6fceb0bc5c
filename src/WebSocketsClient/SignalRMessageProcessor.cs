/*
 * Turns request messages received over SignalR from the gateway into HTTP calls against a base
 * URL, and writes the HTTP status and body back into the supplied response object.
 * ProcessNormalMessage forwards a request as it is. ProcessAuthMessage first checks the form body
 * and the access_token header and asks the IApiUserAuthentication whether the key may use the app.
 * It then forwards the request as a POST and runs the OTP check. Both methods build the request
 * with SetMessageContent and then SetRequestHeaders, and both catch every exception, logging
 * headers with secret values masked. The auth method also returns an AuthResult telling the caller
 * whether to authorise, refuse, or send an SMS code.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GatewayHelper;
using Microsoft.Extensions.Logging;
using System.Web;
using WelleVia.Authentication;

namespace WelleVia.WebSocketsClient
{
    public class SignalRMessageProcessor : ISignalRMessageProcessor
    {
        private readonly ILogger<SignalRMessageProcessor> log;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Shared by every message this instance handles; ProcessAuthMessage calls SetUser on it
        /// before reading its access and OTP members.
        /// </summary>
        private readonly IApiUserAuthentication _apiAuth;

        public SignalRMessageProcessor( HttpClient httpClient, IApiUserAuthentication apiAuth, ILogger<SignalRMessageProcessor> log )
        {
            this.log = log;

            // A null client or auth service fails construction at once rather than at the first
            // message.
            _httpClient = httpClient ?? throw new ArgumentNullException( nameof( httpClient ) );
            _apiAuth = apiAuth ?? throw new ArgumentNullException( nameof( apiAuth ) );
        }

        /// <summary>
        /// Fills response in place rather than returning it. On any exception the error is only
        /// logged, so response keeps whatever Code and Data it had before the call.
        /// </summary>
        public async Task ProcessNormalMessage( SignalRRequestMessage message, string url, SignalRResponseMessage response )
        {
            try
            {
                log.LogDebug( "SignalR Message received, contents are; ID: {0}, Query: {1}", message.Id, message.Query );

                // The three parts are joined with no separator, so message.Url must start with its
                // own slash and message.Query with its own question mark when present.
                var httpRequest = new HttpRequestMessage
                {
                    RequestUri = new Uri( url + message.Url + message.Query )
                };

                log.LogDebug( "Setting HTTP request type to {0}", message.Method );

                // Matching is exact and case-sensitive, so DELETE, lowercase "post" or a null
                // method all become GET.
                switch( message.Method )
                {
                    case( "GET" ):
                        httpRequest.Method = HttpMethod.Get;
                        break;
                    case( "POST" ):
                        httpRequest.Method = HttpMethod.Post;
                        break;
                    case( "PUT" ):
                        httpRequest.Method = HttpMethod.Put;
                        break;
                    default:
                        httpRequest.Method = HttpMethod.Get;
                        break;
                }

                // Content goes first because Content-Type can only be set on the content;
                // SetRequestHeaders cannot add it to the request headers.
                SetMessageContent( message, httpRequest );
                SetRequestHeaders( message, httpRequest );

                // A non-success status does not throw; it is copied into response.Code like any
                // other status.
                var httpResponse = await _httpClient.SendAsync( httpRequest );

                response.Code = (int)httpResponse.StatusCode;
                response.Data = await httpResponse.Content.ReadAsStringAsync();
            }
            catch( Exception e )
            {
                // HeaderForLog masks secret header values before the headers reach the log.
                string headersForLog = string.Join( ";", message.Headers.Select( x => HeaderForLog( x ) ) ); // Extract header values to info
                log.LogError( e, "Exception occurred processing SignalR message from Gateway, ID: {0}, Method {1}, URL: {2}, Query {3}, Headers: {4}", message.Id, message.Method, message.Url, message.Query, headersForLog );
            }
        }

        /// <summary>
        /// Every branch returns an AuthResult. response.Code ends as 400 on every failure except a
        /// non-200 reply from the main API, whose own status and body are passed through.
        /// </summary>
        public async Task<AuthResult> ProcessAuthMessage( SignalRRequestMessage message, string url, SignalRResponseMessage response )
        {
            AuthResult result = new AuthResult();

            try
            {
                // Set up front so each early return below reports 400 without setting it again.
                response.Code = 400;

                log.LogDebug( "SignalR Authentication request received, ID: {0}", message.Id );

                var httpRequest = new HttpRequestMessage
                {
                    RequestUri = new Uri( url + message.Url + message.Query )
                };

                // ============================= START ==============================
                // 1) Convert body into AuthField object
                // 2) Check the fields are a valid authentication request
                // 3) If the body is valid, extract and validate Access_Token from header
                // 4) If it's valid, perform main API call on HTTP
                // 5) If successful, check OTP if needs be and return auth decision

                // Convert the Body of the message received from the Gateway application

                log.LogDebug( "Convert body to dictionary" );

                // The body is read as UTF-8 form data, for example
                // grant_type=password&username=u1&password=pw&otp_code=123456. A null body makes
                // GetString throw and ends in the catch block.
                NameValueCollection authFields =
                    HttpUtility.ParseQueryString( Encoding.UTF8.GetString( message.Body ) );

                // Validate correct body arguments are supplied
                if( !ValidateBody( authFields, out AuthFields fields ) )
                {
                    log.LogWarning( "Format for message body not valid for an auth request, received fields: {0}",
                        string.Join( ",", authFields.AllKeys ) );

                    response.Data = ResponseHelper.ErrorResponse( ResponseHelper.ErrorType.invalid_format,
                        "Invalid authorisation request message format" );

                    result.Status = AuthStatus.Error;

                    return result;
                }

                // Set before the token checks so that error results still name the user.
                result.User = fields.User;

                log.LogDebug( "Request body contains correct fields, need to get API key from header" );

                // The token comes from the message headers, not from the form body.
                if( !message.Headers.TryGetValue( "access_token", out string accessToken ) )
                {
                    log.LogWarning( "access_token field missing from header" );

                    response.Data = ResponseHelper.ErrorResponse( ResponseHelper.ErrorType.access_token,
                        "access_token field missing from header" );

                    result.Status = AuthStatus.Error;

                    return result;
                }

                string apiKey = RequestHelper.ApiKey( accessToken );

                // Practice stays at its default when the site ID text is not a whole number.
                if( int.TryParse( RequestHelper.SiteID( accessToken ), out int practiceNumber ))
                {
                    result.Practice = practiceNumber;
                }

                // Check API key is here + valid

                if( string.IsNullOrEmpty( apiKey ) )
                {
                    log.LogWarning( "access_token field invalid" );

                    response.Data = ResponseHelper.ErrorResponse( ResponseHelper.ErrorType.access_token,
                        "access_token field invalid" );

                    result.Status = AuthStatus.Error;

                    return result;
                }

                // Called before ApiAccess and every OTP call on _apiAuth in this method, passing
                // the user from the body and the key from the header.
                _apiAuth.SetUser( fields.User, apiKey );

                if( !_apiAuth.ApiAccess )
                {
                    log.LogWarning( "User: {0} with the supplied APIKey is not valid for App access", fields.User );

                    response.Data = ResponseHelper.ErrorResponse( ResponseHelper.ErrorType.access_token,
                        "access_token is not authorised for this user" );

                    result.Status = AuthStatus.Error;

                    return result;
                }

                log.LogDebug( "App instance is registered, check user is valid" );

                // Convert HTTP request to a POST message with supplied headers + content
                log.LogDebug( "Authorisation requests are always POST type, copying headers to new HTTP request" );

                // Whatever method the gateway sent is overridden here.
                httpRequest.Method = HttpMethod.Post;

                SetMessageContent( message, httpRequest );
                SetRequestHeaders( message, httpRequest );

                log.LogDebug( "Send authentication request to main API, url: {0}", httpRequest.RequestUri );

                var httpResponse = await _httpClient.SendAsync( httpRequest );

                response.Code = (int)httpResponse.StatusCode;
                response.Data = await httpResponse.Content.ReadAsStringAsync();

                // Any status other than exactly 200, including 201 or 204, counts as a failed
                // login, and the main API's body goes back to the gateway unchanged.
                if( response.Code != 200 )
                {

                    log.LogDebug( "Authorisation failed with main API call: {0}", httpResponse.ReasonPhrase );

                    result.Status = AuthStatus.UnauthorisedNoSMS;

                    return result;
                }

                // User and password are valid
                log.LogDebug( "User and password are valid, check if OTP is needed" );

                // Besides its return value, this may fill result.OtpCode and result.MobileNumber
                // for the caller to send by SMS.
                bool otpCheck = PerformOtpChecks( fields, apiKey, result );

                if( otpCheck )
                {
                    log.LogDebug( "OTP code is valid or not required, authorisation complete" );

                    result.Status = AuthStatus.Authorised;

                    return result;
                }

                log.LogDebug(
                    "Otp Code is invalid or not supplied when required, set WWW-Authenticate=OTP and return error" );

                // The 200 from the main API is replaced by 400 and an OTP error body, and this
                // header tells the client that a code is needed.
                response.Headers.Add( "WWW-Authenticate", "OTP" );

                response.Data = ResponseHelper.ErrorResponse( ResponseHelper.ErrorType.otp,
                    "OTP Required or invalid" );

                response.Code = 400;

                result.Status = AuthStatus.UnauthorisedSendSMS;

                return result;
            }
            catch( Exception e )
            {
                // Unlike ProcessNormalMessage, this catch also overwrites the response with a
                // generic 400 and message, so the gateway receives a definite error.
                string headersForLog = string.Join( ";", message.Headers.Select( x => HeaderForLog( x ) ) );
                log.LogError( e,
                    "Exception occurred processing SignalR message from Gateway, ID: {0}, Method {1}, Url: {2}, Query {3}, Headers: {4}",
                    message.Id, message.Method, message.Url, message.Query, headersForLog );

                result.Status = AuthStatus.Error;

                response.Code = 400;
                response.Data = "An unknown error occurred processing request.";

                return result;
            }
        }

        /// Validates that the Authentication request body contains at least
        /// a grant type, username, password keys with valid values
        private bool ValidateBody( NameValueCollection bodyFields, out AuthFields fields )
        {
            // HasKeys is false for an empty body and for text with no '=' such as "abc", whose
            // only entry has a null key.
            if( !bodyFields.HasKeys() )
            {
                fields = null;
                return false;
            }
         
            // Get joins repeated keys with commas, so username=a&username=b yields "a,b". otp_code
            // may be absent and is then left null.
            fields = new AuthFields
            {
                Grant = bodyFields.Get( "grant_type" ),
                User = bodyFields.Get("username"),
                Password = bodyFields.Get( "password" ),
                OtpCode = bodyFields.Get( "otp_code" )
            };

            // A grant, user or password that is only whitespace counts as missing; the grant value
            // is not compared with any expected type.
            return !string.IsNullOrWhiteSpace( fields.Grant ) && !string.IsNullOrWhiteSpace( fields.User ) &&
                   !string.IsNullOrWhiteSpace( fields.Password );
        }

        private bool PerformOtpChecks( AuthFields fields, string apiKey, AuthResult auth )
        {
            // A true result means the caller may authorise; false means a fresh code was generated
            // and stored on auth.
            if( !_apiAuth.OtpRequired )
            {
                log.LogDebug( "Api key is not required" );
                return true;
            }

            if( _apiAuth.ValidateOtpCode( fields.OtpCode ) )
            {
                log.LogDebug( "Api Key is Valid" );
                return true;
            }

            log.LogDebug( "OTP code is required but either invalid or missing, generate and send a new one" );

            // A missing or wrong code always produces a new one rather than reusing the old one.
            auth.OtpCode = _apiAuth.GenerateOtpCode();
            auth.MobileNumber = _apiAuth.UserMobilePhone;

            log.LogDebug( "Request gateway send SMS containing OTP code to mobile phone number: {0}",
                auth.MobileNumber );

            return false;
        }

        private void SetMessageContent( SignalRRequestMessage message, HttpRequestMessage request )
        {
            // With no body the request carries no content and no Content-Type, whatever the
            // headers say.
            if (message.Body != null)
            {
                request.Content = new ByteArrayContent(message.Body);
                if (message.Headers.ContainsKey("Content-Type"))
                {
                    // Parse throws on a malformed value, and the calling method's catch block
                    // handles it.
                    request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(message.Headers["Content-Type"]);
                }
                else
                {
                    request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                }
            }

        }

        private void SetRequestHeaders( SignalRRequestMessage message, HttpRequestMessage request )
        {
            // TryAddWithoutValidation rejects headers that belong on the content, such as
            // Content-Type, so they are only logged here; SetMessageContent has already applied
            // Content-Type.
            foreach (var header in message.Headers)
            {
                // Host is skipped so the HttpClient sets it from the request URI. The check is
                // case-sensitive, so a "host" key goes on to TryAddWithoutValidation.
                if (header.Key.Equals("Host") || !request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    log.LogDebug( "Invalid Header: {0} value: {1}", header.Key, header.Value );
                }
            }
        }

        private static string HeaderForLog( KeyValuePair<string, string> header )
        {
            // Keys are matched without regard to case, so an AUTHORIZATION header is logged as
            // AUTHORIZATION=***.
            bool secret = string.Equals( header.Key, "access_token", StringComparison.OrdinalIgnoreCase ) ||
                          string.Equals( header.Key, "Authorization", StringComparison.OrdinalIgnoreCase );

            return header.Key + "=" + ( secret ? "***" : header.Value );
        }

    }
}
